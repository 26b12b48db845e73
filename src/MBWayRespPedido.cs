/*
 * Plain data holder for a payment request reply, with a parameterless constructor and six settable
 * string properties.
 */
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices;
using RestSharp.Authenticators;
using Faturacao.API.V1;
using Faturacao.Services;
using Faturacao.API.V2;
using RestSharp;
using SisoDb.Querying;

namespace Faturacao
{
    public class MBWayRespPedido
    {
        public MBWayRespPedido() { }
        public string IdPedido { get; set; }
        /// <summary>
        /// Amount and timestamp are kept as text, so any numeric or date use needs parsing.
        /// </summary>
        public string Valor { get; set; }
        public string CodigoMoeda { get; set; }
        public string Estado { get; set; }
        public string DataHora { get; set; }
        public string MsgDescricao { get; set; }
    }
}
