/*
 * Holds the settings of a document series: document type, a second type code, series, module,
 * start date and an external identifier.
 */
using System;
using System.Xml.Serialization;

namespace Faturacao.ExternalServices.Domain
{
    public class DocSerie
    {
        public string TipoDoc { get; set; }

        public string TipoDocInovar { get; set; }
        public string Serie { get; set; }
        public string Modulo { get; set; }
        public DateTime DataInicio { get; set; }


        public string IdExterno { get; set; }


        public DocSerie()
        {

        }
    }
}
