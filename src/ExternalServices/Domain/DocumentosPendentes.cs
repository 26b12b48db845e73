/*
 * Holds one pending document as shown in current accounts: identifiers, amounts, dates, customer
 * and company data, two flags and an optional list of pending lines. It only stores data. The
 * parameterless constructor leaves every field at its default (null strings, zero numbers, false
 * flags, default DateTime). The full constructor fills the main fields and derives a few others
 * from them. Neither constructor sets LinhasPendentes, so it stays null until a caller assigns it.
 */
using System;
using System.Collections.Generic;


namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Documentos pendentes como em contas correntes
    /// </summary>
    public class DocumentosPendentes
    {
        private string _idDoc;

        public string IdDoc
        {
            get { return _idDoc; }
            set { _idDoc = value; }
        }
        private string _documento;

        public string Documento
        {
            get { return _documento; }
            set { _documento = value; }
        }

        private double _total;

        public double Total
        {
            get { return _total; }
            set { _total = value; }
        }
        
        private double _pendente;

        public double Pendente
        {
            get { return _pendente; }
            set { _pendente = value; }
        }
        
        private DateTime _dataDoc;

        public DateTime DataDoc
        {
            get { return _dataDoc; }
            set { _dataDoc = value; }
        }

        private DateTime _dataVenc;

        public DateTime DataVenc
        {
            get { return _dataVenc; }
            set { _dataVenc = value; }
        }

        /// <summary>
        /// Text copy of the document date, filled only by the full constructor; it is not
        /// recomputed when DataDoc changes later, so the two can drift apart.
        /// </summary>
        private string _dataDocStr;

        public string DataDocStr
        {
            get { return _dataDocStr; }
            set { _dataDocStr = value; }
        }

        private string _dataVencStr;

        public string DataVencStr
        {
            get { return _dataVencStr; }
            set { _dataVencStr = value; }
        }

        private string _nif;

        public string Nif
        {
            get { return _nif; }
            set { _nif = value; }
        }

        private string _tipoDoc;

        public string TipoDoc
        {
            get { return _tipoDoc; }
            set { _tipoDoc = value; }
        }

        private string _serie;

        public string Serie
        {
            get { return _serie; }
            set { _serie = value; }
        }

        private int _numero;

        public int Numero
        {
            get { return _numero; }
            set { _numero = value; }
        }

        /// <summary>
        /// Set by the full constructor to the pending amount, but stored in its own field, so later
        /// changes to Pendente or ValorAPagar do not affect the other.
        /// </summary>
        private double _valorAPagar;

        public double ValorAPagar
        {
            get { return _valorAPagar; }
            set { _valorAPagar = value; }
        }

        private string _nomeCliente;

        public string NomeCliente
        {
            get { return _nomeCliente; }
            set { _nomeCliente = value; }
        }

        private string _modoPag;

        public string ModoPag
        {
            get { return _modoPag; }
            set { _modoPag = value; }
        }

        private string _nomeEmpresa;

        public string NomeEmpresa
        {
            get { return _nomeEmpresa; }
            set { _nomeEmpresa = value; }
        }

        private string _codEntidade;

        public string CodEntidade
        {
            get { return _codEntidade; }
            set { _codEntidade = value; }
        }

        private string _niffaturacao;

        public string NIFFaturacao
        {
            get { return _niffaturacao; }
            set { _niffaturacao = value; }
        }

        private bool _temMultaPendente;

        public bool TemMultaPendente
        {
            get { return _temMultaPendente; }
            set { _temMultaPendente = value; }
        }

        private bool _incobravel;

        public bool Incobravel
        {
            get { return _incobravel; }
            set { _incobravel = value; }
        }
        
        private string _numProcesso;

        public string NumProcesso
        {
            get { return _numProcesso; }
            set { _numProcesso = value; }
        }
        List<LinhaPendentes> _linhasPendentes;

        public List<LinhaPendentes> LinhasPendentes
        {
            get { return _linhasPendentes; }
            set { _linhasPendentes = value; }
        }

        public DocumentosPendentes()
        {

        }

        /// <summary>
        /// The parameter names match the property names, so the body uses this. to reach the
        /// properties. The order of the thirteen parameters matters: most are strings (Nif,
        /// TipoDoc, Serie, NomeCliente and others), so swapping two of them still compiles.
        /// </summary>
        public DocumentosPendentes(string Id, DateTime DataDoc, string Documento, double Total, double Pendente,string Nif,int Numero,string TipoDoc,string Serie,string NomeCliente,string ModoPag,string CodEntidade,string NIFFaturacao)
        {
            IdDoc = Id;
            this.DataDoc = DataDoc;
            this.Documento = Documento;
            this.Total = Total;
            this.Pendente = Pendente;
            this.Nif = Nif;
            this.Numero = Numero;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            // Must run after Pendente is assigned above; for a Pendente of 150.25 the amount to
            // pay also starts at 150.25.
            this.ValorAPagar = this.Pendente;
            this.NomeCliente = NomeCliente;
            this.ModoPag = ModoPag;
            // NomeEmpresa and NumProcesso are not parameters; they start as empty strings rather
            // than null.
            this.NomeEmpresa = "";
            this.CodEntidade = CodEntidade;
            this.NIFFaturacao = NIFFaturacao;
            // Formats as two-digit day, two-digit month and four-digit year separated by dashes.
            this.DataDocStr = DataDoc.ToString("dd-MM-yyyy");
            this.DataVencStr = DataVenc.ToString("dd-MM-yyyy");
            this.NumProcesso = "";

        }
    }
    
}
