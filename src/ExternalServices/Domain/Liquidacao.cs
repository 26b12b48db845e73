/*
 * Carries one settlement receipt for a client: name, NIF, receipt id, entity, document type,
 * series, number, amount, payment mode, notes and three dates. It can also format the document's
 * display name.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class Liquidacao
    {
        public string NomeCli { get; set; }
        public string IdRecibo { get; set; }
        public string Entidade { get; set; }
        public DateTime DataDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public double Valor { get; set; }
        public DateTime DataAtualizacao { get; set; }
        public string ModoPag { get; set; }
        public string Obs { get; set; }
        public DateTime DataIntro { get; set; }
        public string NIF { get; set; }

        /// <summary>
        /// Sets the text fields to empty strings so they are not null. NIF stays null, the DateTime
        /// fields stay at DateTime.MinValue and the numbers stay at zero.
        /// </summary>
        public Liquidacao()
        {
            this.NomeCli = "";
            this.IdRecibo = "";
            this.Entidade = "";
            this.TipoDoc = "";
            this.Serie = "";
            this.ModoPag = "";
            this.Obs = "";
        }
        /// <summary>
        /// NIF is the second parameter, right after NomeCli, and not next to the other document
        /// fields.
        /// </summary>
        public Liquidacao(string NomeCli,string NIF, string IdRecibo, string Entidade, DateTime DataDoc, string TipoDoc, string Serie, int NumDoc,  double Valor, DateTime DataAtualizacao, string ModoPag, string Obs, DateTime DataIntro)
        {
            this.NomeCli = NomeCli;
            this.NIF = NIF;
            this.IdRecibo = IdRecibo;
            this.Entidade = Entidade;
            this.DataDoc = DataDoc;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.Valor = Valor;
            this.DataAtualizacao = DataAtualizacao;
            this.ModoPag = ModoPag;
            this.Obs = Obs;
            this.DataIntro = DataIntro;
        }

        /// <summary>
        /// Joins type, series and number. For example, TipoDoc "FT", Serie "A" and NumDoc 12 give
        /// "FT A/12".
        /// </summary>
        public string GetNomeDoc()
        {
            return $"{TipoDoc} {Serie}/{NumDoc}";
        }
    }
}
