/*
 * Holds a document awaiting correction: its type, series and number, the customer, the date, the
 * receipt value and the receipt lines.
 */
using System.Collections.Generic;

namespace Faturacao
{
    public class DocumentosARetificar
    {
        public int NumDoc { get; set; }
        public string Serie { get; set; }
        public string TipoDoc { get; set; }
        public string NIF { get; set; }
        public string Nome { get; set; }
        public System.DateTime Data { get; set; }
        public List<LinhasLiq> lstLinhasRecibosPrimavera;
        public string idCabLiq { get; set; }
        public float ValorDoRecibo { get; set; }

        /// <summary>
        /// NIF, Nome and idCabLiq stay null here.
        /// </summary>
        public DocumentosARetificar()
        {
            NumDoc = 0;
            Serie = "";
            TipoDoc = "";
            lstLinhasRecibosPrimavera = new List<LinhasLiq>();
        }

        public string DescDocumento()
        {
            // TipoDoc "FT", Serie "A" and NumDoc 12 give "FT A/12". A freshly built instance gives
            // " /0".
            return TipoDoc + " " + Serie + "/" + NumDoc.ToString();
        }
    }
}
