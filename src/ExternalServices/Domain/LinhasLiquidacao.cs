/*
 * Represents one settlement line that links a receipt to the original document it pays, with
 * identifiers, amounts and an update date. The nested SIGE class holds the same link as read from
 * SIGE tables and converts itself into this shape. It fills only the receipt and origin
 * identifiers, the paid value and the origin document fields. Two helpers format the receipt and
 * the origin as readable document names.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class LinhasLiquidacao
    {
        public string IdLinha { get; set; }
        public string IdRecibo { get; set; }
        public string IdHistorico { get; set; }
        public string Entidade { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public DateTime DataRecibo { get; set; }
        public double ValorRecibo { get; set; }
        public double ValorRecebido { get; set; }
        public double ValorPendente { get; set; }

        public string TipoDocOrig { get; set; }
        public string SerieOrig { get; set; }
        public int NumDocOrig { get; set; }
        public string IdDoc { get; set; }

        public DateTime DataActualizacao { get; set; }

        /// <summary>
        /// Sets every string property to empty so none starts as null; numeric values stay 0 and
        /// dates stay DateTime.MinValue.
        /// </summary>
        public LinhasLiquidacao()
        {
            IdLinha = "";
            IdRecibo = "";
            IdHistorico = "";
            Entidade = "";
            this.TipoDoc = "";
            Serie = "";
            TipoDocOrig ="";
            SerieOrig = "";
            IdDoc = "";
        }

        /// <summary>
        /// The IdDocOrig argument is stored in IdDoc; every other argument goes to the property
        /// with the same name.
        /// </summary>
        public LinhasLiquidacao(string IdLinha, string IdRecibo, string IdHistorico, string Entidade,
                                string TipoDoc, string Serie, int NumDoc, DateTime DataRecibo,
                                Double ValorRecibo, double ValorRecebido, double ValorPendente,
                                string TipoDocOrig, string SerieOrig, int NumDocOrig, string IdDocOrig, DateTime DataActualizacao)
        {
            this.IdLinha = IdLinha;
            this.IdRecibo = IdRecibo;
            this.IdHistorico = IdHistorico;
            this.Entidade = Entidade;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.DataRecibo = DataRecibo;
            this.ValorRecibo = ValorRecibo;
            this.ValorRecebido = ValorRecebido;
            this.ValorPendente = ValorPendente;
            this.TipoDocOrig = TipoDocOrig;
            this.SerieOrig = SerieOrig;
            this.NumDocOrig = NumDocOrig;
            this.IdDoc = IdDocOrig;
            this.DataActualizacao = DataActualizacao;
        }
        
        /// <summary>
        /// Formats type, space, series, slash, number: TipoDoc "FT", Serie "A" and NumDoc 12 give
        /// "FT A/12".
        /// </summary>
        public string GetNomeDocRecibo()
        {
            return TipoDoc + " " + Serie + "/" +NumDoc;
        }

        /// <summary>
        /// Uses the same format for the original document, e.g. "NC B/3" from TipoDocOrig "NC",
        /// SerieOrig "B" and NumDocOrig 3.
        /// </summary>
        public string GetNomeDocOrig()
        {
            return TipoDocOrig + " " + SerieOrig + "/" +NumDocOrig;
        }


        //Representação das tabelas do SIGE
        public class SIGE
        {
            public long DocumentoReciboID { get; set; }
            public long refRecibo { get; set; }
            public double Valor { get; set; }

            public string CodigoTipoDocumentoOrigem { get; set; }
            public string SiglaSerieOrigem { get; set; }
            public int NumOrigem { get; set; }
            public long refDocumento { get; set; }

            /// <summary>
            /// DocumentoReciboID becomes IdLinha, refRecibo becomes IdRecibo, Valor becomes
            /// ValorRecebido and refDocumento becomes IdDoc, with the ids converted to text.
            /// Receipt type, series and number stay empty or 0, so GetNomeDocRecibo on the result
            /// gives " /0", and both dates are DateTime.MinValue.
            /// </summary>
            public LinhasLiquidacao ToLinhasLiquidacao()
            {
                return new LinhasLiquidacao(this.DocumentoReciboID.ToString(), this.refRecibo.ToString(), "", "",
                                            "", "", 0,
                                            DateTime.MinValue, 0, this.Valor, 0,
                                            this.CodigoTipoDocumentoOrigem, this.SiglaSerieOrigem, this.NumOrigem, this.refDocumento.ToString()
                                             , DateTime.MinValue);
            }
        }
    }
}
