/*
 * Plain data holders for front-office use: a customer current-account summary line, and a sales
 * document paired with its agenda lines. Neither type computes anything, and values are stored
 * exactly as passed.
 */
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Faturacao.ExternalServices.Domain
{
    public class LinhaPrincipalContaCorrente
    {
        public decimal Credito { get; set; }
        public decimal Debito { get; set; }
        public decimal Saldo { get; set; }
        public string NifCliente { get; set; }
        public string NomeCliente { get; set; }

        public LinhaPrincipalContaCorrente()
        {

        }
        /// <summary>
        /// Saldo is stored as given and is not derived from Credito and Debito here, so callers
        /// must keep the three consistent.
        /// </summary>
        public LinhaPrincipalContaCorrente(decimal credito, decimal debito, decimal saldo, string nifCliente, string nomeCliente)
        {
            this.Credito = credito;
            this.Debito = debito;
            this.Saldo = saldo;
            this.NifCliente = nifCliente;
            this.NomeCliente = nomeCliente;
        }
    }

    public class DocumentoLinhaAgenda
    {
        public DocumentoDeVenda Doc { get; set; }
        public List<LinhaAgenda> LinhasAg { get; set; }
        public DocumentoLinhaAgenda(DocumentoDeVenda doc, List<LinhaAgenda> linhas)
        {
            this.Doc = doc;
            this.LinhasAg = linhas;
        }
    }
}
