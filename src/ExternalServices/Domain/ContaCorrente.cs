/*
 * Holds one ledger entry for a customer document: debit, credit, balance and pending amounts, plus
 * the document's identity and customer data. The full constructor fills these from an
 * IdentDocumento and derives Documento from it. Both constructors start ListaPen empty, so pending
 * lines can be added without a null check.
 */
using Faturacao.DBASE.Models.Documentos;
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ContaCorrente
    {
        public double Credito { get; set; }
        public double Debito { get; set; }
        /// <summary>
        /// Saldo is stored as given; no code here computes it from Debito and Credito.
        /// </summary>
        public double Saldo { get; set; }
        public string Documento { get; set; }
        public System.Nullable<System.DateTime> DataDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public string IdDoc { get; set; }
        /// <summary>
        /// Neither constructor sets Pendente, so it stays 0 unless assigned.
        /// </summary>
        public double Pendente { get; set; }
        public string NifCliente { get; set; }
        public string NomeCliente { get; set; }
        public string Obs { get; set; }
        public System.Nullable<System.DateTime> DataModificacao { get; set; }
        public string CodEntidade { get; set; }
        public Faturacao.DBASE.Models.Documentos.IdentDocumento IdentDoc { get; set; }
        public System.Collections.Generic.List<Faturacao.ExternalServices.Domain.LinhaPendentes> ListaPen { get; set; }
        public bool Incobravel { get; set; }
        /// <summary>
        /// The document's id: IdDoc, or the id of IdentDoc when the line was built from a stored document.
        /// </summary>
        public string Id { get { return !string.IsNullOrEmpty(IdDoc) ? IdDoc : IdentDoc?.IDdoc; } }

        /// <summary>
        /// Every value except ListaPen stays at its default, so IdentDoc is null and Id returns
        /// null until IdDoc or IdentDoc is set.
        /// </summary>
        public ContaCorrente()
        {
            ListaPen = new List<LinhaPendentes>();
        }

        /// <summary>
        /// IdDoc, TipoDoc, Serie, Numero, Obs, Pendente and Incobravel keep their defaults, so Id
        /// falls through to IdentDoc.IDdoc.
        /// </summary>
        public ContaCorrente(IdentDocumento IdentDoc,
            DateTime? DataDoc, double Debito, double Credito, string CodEntidade,
            string NifCliente, string NomeCliente, double Saldo, DateTime? DataModificacao)
        {
            this.IdentDoc = IdentDoc;
            this.DataDoc = DataDoc;
            this.Credito = Credito;
            this.Debito = Debito;
            this.CodEntidade = CodEntidade;
            this.NifCliente = NifCliente;
            this.NomeCliente = NomeCliente;
            this.Saldo = Saldo;
            this.DataModificacao = DataModificacao;
            // IdentDoc must not be null here, or this call throws NullReferenceException before
            // ListaPen is created.
            this.Documento = IdentDoc.GetNomeDoc();
            ListaPen = new List<LinhaPendentes>();
        }
    }
}
