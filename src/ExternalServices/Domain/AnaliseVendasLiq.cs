/*
 * Holds a set of sales, document and settlement values as a plain mutable record. One constructor
 * fills every text field with an empty string, both dates with 1 January 1900 and the date list
 * with a new empty list. The other copies 27 caller values straight into the backing fields. Every
 * property is a bare get/set over its private field, so no value is checked, derived or kept
 * consistent with another, and any caller can overwrite any field after construction.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class AnaliseVendasLiq
    {
        /// <summary>
        /// Only text, date and list fields are assigned here, so every number and flag keeps its
        /// default. Dias, Valor, TotalDoc, Liquidado, PorLiquidar, IdAluno, NumeroDoc, TaxaIvaProd
        /// and ValorIvaProd read 0, and NC, Anulado and Incobravel read false, until set.
        /// </summary>
        public AnaliseVendasLiq()
        {
            Referencia = "";
            // Objects built this way carry 1 January 1900 in Data and DataLiq rather than
            // DateTime's own default of 1 January of year 1, so a test for an unassigned date must
            // compare against this value.
            Data = new DateTime(1900, 01, 01);
            Produto = "";
            Documento = "";
            Aluno = "";
            Ano = "";
            Turma = "";
            DataLiq = new DateTime(1900, 01, 01);
            NIF = "";
            Serie = "";
            TipoDoc = "";
            NumeroProcesso = "";
            IdDoc = "";
            // Starting with an empty list lets callers add to LstDataRec or iterate it without a
            // null check on objects built by this constructor.
            LstDataRec = new List<DateTime>();
            CAE = "";
        }

        /// <summary>
        /// Stores each argument as given, with no null-to-empty replacement, so a null string or
        /// null list passed here stays null, unlike the parameterless path. Several adjacent
        /// parameters share a type (Aluno, Ano and Turma; TotalDoc, Liquidado and PorLiquidar;
        /// TaxaIvaProd and ValorIvaProd), so swapped positional arguments still compile.
        /// </summary>
        public AnaliseVendasLiq(string Referencia, DateTime Data, int Dias, string Produto, decimal Valor, string Documento, string Aluno, string Ano, string Turma,
            decimal TotalDoc, decimal Liquidado, decimal PorLiquidar, DateTime DataLiq, string NIF, int IdAluno, string Serie, string TipoDoc, bool NC, bool Anulado, string IdDoc, int NumeroDoc, string NumProcesso, List<DateTime>LstDataRec, string CAE, double TaxaIvaProd, double ValorIvaProd, bool incobravel)
        {
            this.Referencia = Referencia;
            this.Data = Data;
            this.Dias = Dias;
            this.Produto = Produto;
            this.Valor = Valor;
            this.Documento = Documento;
            this.Aluno = Aluno;
            this.Ano = Ano;
            this.Turma = Turma;
            this.TotalDoc = TotalDoc;
            this.Liquidado = Liquidado;
            // PorLiquidar is stored as passed and is not computed from TotalDoc minus Liquidado:
            // TotalDoc 100 and Liquidado 40 can be stored alongside any PorLiquidar, not only 60.
            this.PorLiquidar = PorLiquidar;
            this.DataLiq = DataLiq;
            this.IdAluno = IdAluno;
            this.NIF = NIF;
            this.Serie = Serie;
            this.TipoDoc = TipoDoc;
            this.NC = NC;
            this.Anulado = Anulado;
            this.IdDoc = IdDoc;
            this.NumeroDoc = NumeroDoc;
            // The parameter is named NumProcesso but fills NumeroProcesso, so a named argument
            // must use the parameter's name.
            this.NumeroProcesso = NumProcesso;
            // Keeps the caller's list reference rather than a copy, so later changes made through
            // either reference are seen by both.
            this.LstDataRec = LstDataRec;
            this.CAE = CAE;
            // The two IVA values are double while the money fields are decimal, so combining them,
            // such as adding ValorIvaProd to Valor, needs an explicit cast in C#.
            this.TaxaIvaProd = TaxaIvaProd;
            this.ValorIvaProd = ValorIvaProd;
            this.Incobravel = incobravel;
        }

        private string referencia;
        private DateTime data;
        private int dias;
        private string produto;
        private decimal valor;
        private string documento;
        private string aluno;
        private string ano;
        private string turma;
        private decimal totalDoc;
        private decimal liquidado;
        private decimal porLiquidar;
        private DateTime dataLiq;
        private string nIF;
        private int idAluno;
        private string serie;
        private string tipoDoc;
        private bool nC;
        private bool anulado;
        private string idDoc;
        private int numeroDoc;
        private string numeroProcesso;
        private List<DateTime> lstDataRec; 
        private string cAE;
        private double taxaIvaProd;
        private double valorIvaProd;
        private bool incobravel;

        public string Referencia
        {
            get { return referencia; }
            set { referencia = value; }
        }
        public DateTime Data
        {
            get { return data; }
            set { data = value; }
        }
        public int Dias
        {
            get { return dias; }
            set { dias = value; }
        }
        public string Produto
        {
            get { return produto; }
            set { produto = value; }
        }
        public decimal Valor
        {
            get { return valor; }
            set { valor = value; }
        }
        public string Documento
        {
            get { return documento; }
            set { documento = value; }
        }
        public string Aluno
        {
            get { return aluno; }
            set { aluno = value; }
        }
        public string Ano
        {
            get { return ano; }
            set { ano = value; }
        }
        public string Turma
        {
            get { return turma; }
            set { turma = value; }
        }
        public decimal TotalDoc
        {
            get { return totalDoc; }
            set { totalDoc = value; }
        }
        public decimal Liquidado
        {
            get { return liquidado; }
            set { liquidado = value; }
        }
        public decimal PorLiquidar
        {
            get { return porLiquidar; }
            set { porLiquidar = value;}
        }
        public DateTime DataLiq
        {
            get { return dataLiq; }
            set { dataLiq = value; }
        }
        public string NIF
        {
            get { return nIF; }
            set { nIF = value; }
        }
        public int IdAluno
        {
            get { return idAluno; }
            set { idAluno = value; }
        }
        public string Serie
        {
            get { return serie; }
            set { serie = value; }
        }
        public string TipoDoc
        {
            get { return tipoDoc; }
            set { tipoDoc = value; }
        }
        public bool NC
        {
            get { return nC; }
            set { nC = value; }
        }
        public bool Anulado
        {
            get { return anulado; }
            set { anulado = value; }
        }
        public string IdDoc
        {
            get { return idDoc; }
            set { idDoc = value; }
        }
        public int NumeroDoc
        {
            get { return numeroDoc; }
            set { numeroDoc = value; }
        }

        public string NumeroProcesso
        {
            get { return numeroProcesso; }
            set { numeroProcesso = value; }
        }

        public List<DateTime> LstDataRec
        {
            get { return lstDataRec; }
            set { lstDataRec = value; }
        }

        public string CAE
        {
            get { return cAE; }
            set { cAE = value; }
        }

        public double TaxaIvaProd
        {
            get { return taxaIvaProd; }
            set { taxaIvaProd = value; }
        }

        public double ValorIvaProd
        {
            get { return valorIvaProd; }
            set { valorIvaProd = value; }
        }

        public bool Incobravel
        {
            get { return incobravel; }
            set { incobravel = value; }
        }

    }
   
}
