/*
 * Holds one document with its debt and penalty figures for a student: identity (Nif, NumProcesso,
 * IdAluno, Nome), the document, amounts owed, date, days late, penalty value and percentage, class
 * details, pending lines and a selection flag. Every property is a plain get/set over a private
 * field with no checks or derived values.
 */
using System;
using System.Collections.Generic;
using ServiceStack.DataAnnotations;

namespace Faturacao.ExternalServices.Domain
{
    public class DocumentoComMulta
    {
        string m_Nif;
        int m_NumProcesso;
        int m_IdAluno;
        string m_Nome;
        string m_IdDoc;
        string m_Doc;
        /// <summary>
        /// Amounts are double while m_PerMulta below is decimal; C# has no implicit conversion
        /// between the two, so combining the percentage with these values needs an explicit cast.
        /// </summary>
        double m_ValorTotalDivida;
        double m_ValorEmDivida;
        /// <summary>
        /// Never set by the constructor, so an unfilled document keeps default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        DateTime m_DataDoc;
        int m_DiasAtraso;
        double m_ValorMulta;
        String m_DescricaoParaRecibo;
        bool m_TemMultaPendente;
        String m_AnoCurricular;
        String m_Turma;
        decimal m_PerMulta;
        String m_TipoMulta;

        /// <summary>
        /// Stays null until a caller assigns a list, so code that iterates LinhasPendentes must
        /// handle null.
        /// </summary>
        List<LinhaPendentes> m_LinhasPendentes;
        bool m_Selec;

        public string Nif
        {
            get { return m_Nif; }
            set { m_Nif = value; }
        }

        public int NumProcesso
        {
            get { return m_NumProcesso; }
            set { m_NumProcesso = value; }
        }

        public int IdAluno
        {
            get { return m_IdAluno; }
            set { m_IdAluno = value; }
        }

        public string Nome
        {
            get { return m_Nome; }
            set { m_Nome = value; }
        }

        public string IdDoc
        {
            get { return m_IdDoc; }
            set { m_IdDoc = value; }
        }

        public string Doc
        {
            get { return m_Doc; }
            set { m_Doc = value; }
        }

        public double ValorTotalDivida
        {
            get { return m_ValorTotalDivida; }
            set { m_ValorTotalDivida = value; }
        }

        public double ValorEmDivida
        {
            get { return m_ValorEmDivida; }
            set { m_ValorEmDivida = value; }
        }

        public DateTime DataDoc
        {
            get { return m_DataDoc; }
            set { m_DataDoc = value; }
        }

        public int DiasAtraso
        {
            get { return m_DiasAtraso; }
            set { m_DiasAtraso = value; }
        }

        public double ValorMulta
        {
            get { return m_ValorMulta; }
            set { m_ValorMulta = value; }
        }

        public String DescricaoParaRecibo
        {
            get { return m_DescricaoParaRecibo; }
            set { m_DescricaoParaRecibo = value; }
        }

        public bool TemMultaPendente
        {
            get { return m_TemMultaPendente; }
            set { m_TemMultaPendente = value; }
        }

        public string AnoCurricular
        {
            get { return m_AnoCurricular; }
            set { m_AnoCurricular = value; }
        }

        public string Turma
        {
            get { return m_Turma; }
            set { m_Turma = value; }
        }

        public decimal PerMulta
        {
            get { return m_PerMulta; }
            set { m_PerMulta = value; }
        }

        public String TipoMulta
        {
            get { return m_TipoMulta; }
            set { m_TipoMulta = value; }
        }

        public List<LinhaPendentes> LinhasPendentes
        {
            get { return m_LinhasPendentes; }
            set { m_LinhasPendentes = value; }
        }

        /// <summary>
        /// Backed by m_Selec, which starts false; nothing in this class reads or sets it.
        /// </summary>
        public bool selec
        {
            get { return m_Selec; }
            set { m_Selec = value; }
        }

        /// <summary>
        /// Empty constructor: every string and the list remain null, and numbers and flags remain
        /// zero or false, so callers fill the object through its setters.
        /// </summary>
        public DocumentoComMulta()
        {

        }
    }
}
