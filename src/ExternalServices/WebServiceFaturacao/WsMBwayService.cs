/*
 * Calls the MB WAY REST endpoints at the configured base URL. SetPedido posts a payment request,
 * and GetEstadoPedidos asks for the state of earlier requests. Each sends the key and CANAL as
 * JSON and returns only the deserialized body. GetReferenciaMBWay builds the reference text for a
 * document.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using Newtonsoft.Json;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    public class WsMBwayService
    {
        public const string CANAL = "03";        
       /// <summary>
       /// Read from application settings on each access, so a changed setting applies to the next
       /// client created.
       /// </summary>
       public static string MBWAY_BASE_URL { get { return Properties.Settings.Default.MBWayBaseUrl; } }
        public const string CHAVE_ANTI_PHISHING = "ANTI_PHISHING_KEY_PLACEHOLDER";

        public MBWayRespPedido SetPedido(string key, string telemovel, string referencia, double valor)
        {
            var client = new RestClient(MBWAY_BASE_URL);
            var request = new RestRequest("SetPedidoJSON", Method.POST);
            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("content-type", "application/json");
            // The amount is rounded to two decimals and any comma becomes a dot, so 12.5,
            // formatted as "12,50" under a Portuguese culture, is sent as "12.50"; the reference
            // doubles as the description.
            var body= new {mbWayKey = key, canal = CANAL, referencia = referencia, valor = valor.ToString("0.00").Replace(",","."), nrTelemovel = telemovel, email="",descricao= referencia };

            string bd = JsonConvert.SerializeObject(body);
            request.AddParameter("application/json", bd, ParameterType.RequestBody);

            // Only response.Data is returned; the HTTP status and error fields are not inspected.
            var response = client.Execute<MBWayRespPedido>(request);
           
            return response.Data;
        }

        public MBWayRespEstado GetEstadoPedidos(string key, List<string> lstIdsPagamento)
        {
            var client = new RestClient(MBWAY_BASE_URL);
            var request = new RestRequest("EstadoPedidosJSON", Method.POST);

            request.AddHeader("cache-control", "no-cache");
            request.AddHeader("content-type", "application/json");
            var body = new { mbWayKey = key, canal = CANAL, idspagamento = lstIdsPagamento };
            string js = JsonConvert.SerializeObject(body);
            request.AddParameter("application/json", js, ParameterType.RequestBody);

            var response = client.Execute<MBWayRespEstado>(request);
            return response.Data;
        }

        public static string GetReferenciaMBWay(string tipoDocumento, string serie, int numero)
        {
            // The type's length prefixes the text, so type "FT", series "A" and number 15 give
            // "2FTAN15".
            return tipoDocumento.Length + tipoDocumento + serie + "N" + numero;
        }
    }
}
