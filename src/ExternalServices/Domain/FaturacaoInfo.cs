/*
 * Carries payment data between the billing code and external services: penalty bands (Multa) and
 * payment modes (ModosPagamento). A nested SIGE type holds an external payment-mode format.
 * SIGE.ToModosPagamento and ModosPagamento.ToSige convert between the two shapes. A SIGE record's
 * numeric Id travels as the string CodMov and IdExterno and comes back through IdExterno, while
 * its Codigo is not carried over.
 */
using Faturacao.Helpers;
using PdfSharp.Pdf;
using ServiceStack;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Faturacao.ExternalServices.Domain
{
    public class Multa
    {
        public int Id { get; set; }
        public int DiaDe { get; set; } //Desde: 0
        public int DiaAte { get; set; } //Até 9999
        public bool ByMontante { get; set; } //Não=Por dias, Sim=Por montante
        public decimal Taxa { get; set; } //Percentagem
        public decimal Montante { get; set; }  //Se tem Taxa 0% Montante
    }
    /// <summary>
    /// Modos de pagamentos
    /// </summary>
    public class ModosPagamento
    {
        public string CodMov { get; set; }
        public string Desc { get; set; }
        public string DocTesouraria { get; set; }
        public string IdExterno { get; set; } //Use to save extra info from API

        public int Tipo { get; set; } //Use to save extra info from API Different to 0

        public string Natureza { get; set; } //Use to save extra info from API Different to 0

        /// <summary>
        /// Sets CodMov, Desc and DocTesouraria to empty strings so callers can compare or
        /// concatenate them without null checks; IdExterno and Natureza stay null and Tipo stays 0.
        /// </summary>
        public ModosPagamento()
        {
            CodMov = "";
            Desc = "";
            DocTesouraria = "";
        }

        /// <summary>
        /// ModosPagamento
        /// </summary>
        /// <param name="CodigoMovimento"></param>
        /// <param name="Descricao"></param>
        public ModosPagamento(string CodigoMovimento, string Descricao, string DocTesouraria)
        {
            CodMov = CodigoMovimento;
            Desc = Descricao;
            this.DocTesouraria = DocTesouraria;
        }

        /// <summary>
        /// SIGE
        /// </summary>
        public class SIGE
        {
            /// <summary>
            /// These numbers are stored as int in SIGE.Tipo and passed to ToSige, so the explicit
            /// values must stay stable if members are added.
            /// </summary>
            public enum ModoPagamentoTipos
            {
                Numerario = 0,
                Cheque = 1,
                MB = 2,
                Outro = 3,
                TPA = 4,
                DebitoDirectoMensal = 5,
                DebitoDirectoTrimestral = 6,
                TransferenciaBancaria = 7,
                Voucher = 8,
                Ticket = 9,
                Senha = 10,
                MBWay = 11,
                Cashlogy = 12
            }

            public long Id { get; set; }
            public string Nome { get; set; }
            public int Tipo { get; set; }
            public string Codigo { get; set; }
            public SIGE()
            {
            }
            public SIGE(long id, string nome, int tipo, string codigo)
            {
                Id = id;
                Nome = nome;
                Tipo = tipo;
                Codigo = codigo;
            }
            /// <summary>
            /// ToModosPagamento
            /// </summary>
            /// <returns></returns>
            public ModosPagamento ToModosPagamento(string idExterno)
            {
                return new ModosPagamento(this.Id.ToString(), this.Nome, "")
                {
                    IdExterno = idExterno,
                    Tipo = this.Tipo
                };
            }
            /// <summary>
            /// A null list yields an empty list rather than null. Each entry uses its own Id text
            /// as IdExterno, so ToSige can later read the id back from it.
            /// </summary>
            public static List<ModosPagamento> ToModosPagamento(List<SIGE> lst)
            {
                List<ModosPagamento> res = new List<ModosPagamento>();
                if (lst == null) return res;
                foreach (var d in lst)
                {
                    res.Add(d.ToModosPagamento(d.Id.ToString()));
                }
                return res;
            }
        }

        /// <summary>
        /// ToSige
        /// </summary>
        /// <param name="tipo"></param>
        /// <returns></returns>
        public SIGE ToSige(SIGE.ModoPagamentoTipos tipo)
        {
            return new SIGE(Utils.TryLong(this.IdExterno), this.Desc, (int)tipo, this.CodMov);
        }
    }
}
