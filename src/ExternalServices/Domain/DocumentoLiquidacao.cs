/*
 * Carries one document's type, series, number, date, id, description and total; the constructor
 * starts every string at "" and the date at a fixed 1900 value instead of DateTime.MinValue.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class DocumentoLiquidacao
    {

        public string TipoDocumento { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public DateTime DataDoc { get; set; }
        public string IDdoc { get; set; }
        public string DescricaoDoc { get; set; }

        public double TotalDocumento { get; set; }

        public DocumentoLiquidacao()
        {
            TipoDocumento = "";
            Serie = "";
            IDdoc = "";
            DescricaoDoc = "";
            DataDoc = new DateTime(1900, 1, 1);

        }

    }
}
