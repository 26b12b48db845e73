/*
 * Describes one configured document type: its code, type text, description, default series,
 * billing module, document kind and active flag, plus flags for how reports show company data and
 * debit. Both constructors fill the fields directly, and nothing here checks them.
 */
using System.Xml.Serialization;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;

namespace Faturacao
{
    public class ConfigTipoDoc
    {
        public string CodTipoDoc { get; set; }
        public string Tipo { get; set; }
        public string Descr { get; set; }
        public string SeriePorDefeito { get; set; }
        public Faturacao.ExternalServices.Domain.ModuloFaturacao Modulo { get; set; }
        /// <summary>
        /// TipoIdent is the stored kind; the read-only TipoDoc property below only returns it.
        /// </summary>
        public TipoDoc TipoIdent { get; set; }
        public bool Ativo { get; set; }
        public string Natureza { get; set; }
        public string MsgParaMapas { get; set; }
        public bool EscondeDadosEmpresaMapa { get; set; }
        public bool MostraDebitoMapa { get; set; }
        /// <summary>
        /// The kind of the document type (TipoIdent).
        /// </summary>
        public TipoDoc TipoDoc { get { return TipoIdent; } }

        #region Construtores
        /// <summary>
        /// Strings start as empty rather than null, and the enums start at their undefined members.
        /// MsgParaMapas is the one text field left null.
        /// </summary>
        public ConfigTipoDoc()
        {
            this.CodTipoDoc = "";
            this.Tipo = "";
            this.Descr = "";
            this.SeriePorDefeito = "";
            this.Modulo = ModuloFaturacao.Indefenido;
            this.TipoIdent = TipoDoc.Indefinido;
            this.Ativo = false;
            this.Natureza = "";
            this.EscondeDadosEmpresaMapa = false;
            this.MostraDebitoMapa = false;
        }

        /// <summary>
        /// The tipoDoc text goes to Tipo and tipoIdent goes to TipoIdent. MsgParaMapas stays null,
        /// and the two report flags keep their default false.
        /// </summary>
        public ConfigTipoDoc(string codigo, string tipoDoc, string descricao, string seriePorDefeito, Faturacao.ExternalServices.Domain.ModuloFaturacao modulo, TipoDoc tipoIdent, string natureza, bool ativo)
        {
            this.CodTipoDoc = codigo;
            this.Tipo = tipoDoc;
            this.Descr = descricao;
            this.SeriePorDefeito = seriePorDefeito;
            this.TipoIdent = tipoIdent;
            this.Modulo = modulo;
            this.Natureza = natureza;
            this.Ativo = ativo;
        }
        #endregion
    }
}
