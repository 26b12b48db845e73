/*
 * Holds one row of a current-account statement with decimal amounts. ToLinhaContaCorrente turns
 * such a row into a ContaCorrente row and adds the client name and NIF, which the row itself does
 * not carry.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class LinhaContaCorrente
    {
        public decimal Credito { get; set; }
        public decimal Debito { get; set; }
        public decimal Saldo { get; set; }
        public string Documento { get; set; }
        public DateTime DataDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public string IdDoc { get; set; }
        /// <summary>
        /// Pendente is a double, while the other amounts in this class are decimal.
        /// </summary>
        public double Pendente { get; set; }
        public bool Incobravel { get; set; }

        public LinhaContaCorrente()
        {

        }

        /// <summary>
        /// incobravel defaults to false, so callers that omit it build lines not marked as
        /// uncollectible.
        /// </summary>
        public LinhaContaCorrente(decimal credito, decimal debito, decimal saldo, string documento, DateTime dataDoc, string tipoDoc, string serie, int numero, string idDoc, double pendente, bool incobravel=false)
        {
            this.Credito = credito;
            this.Debito = debito;
            this.Saldo = saldo;
            this.Documento = documento;
            this.DataDoc = dataDoc;
            this.TipoDoc = tipoDoc;
            this.Serie = serie;
            this.Numero = numero;
            this.IdDoc = idDoc;
            this.Pendente = pendente;
            this.Incobravel = incobravel;
        }

        /// <summary>
        /// Converte uma linha de Conta Corrente para o formato usado no serviço de faturação
        /// </summary>
        /// <param name="Linha">Linha de Conta Corrente</param>
        /// <param name="Nome">Nome do cliente</param>
        /// <param name="NIF">NIF do Cliente</param>
        public static ContaCorrente ToLinhaContaCorrente(LinhaContaCorrente Linha, string Nome, string NIF)
        {
            // Credito, Debito and Saldo are cast from decimal to double, so values with more
            // significant digits than a double holds are rounded. Pendente and Incobravel are not
            // copied. A null Linha throws NullReferenceException.
            var cc = new ContaCorrente()
            {
                Documento = Linha.Documento,
                DataDoc = Linha.DataDoc,
                Credito = (double)Linha.Credito,
                Debito = (double)Linha.Debito,
                IdDoc = Linha.IdDoc,
                NifCliente = NIF,
                Numero = Linha.Numero,
                Saldo = (double)Linha.Saldo,
                Serie = Linha.Serie,
                TipoDoc = Linha.TipoDoc,
                NomeCliente = Nome
            };
            return cc;
        }
    }
}
