/*
 * Wraps a remote invoicing web API. Each method calls a fixed path under DadosAcesso.WsUrl. Some
 * methods build their own RestSharp request with HTTP basic authentication from Nif and Secret,
 * and return their error text through Msg. They return null when access data is missing and an
 * empty list when the call or the parsing fails. The other methods hand the path to WsService and
 * return its APIResponse unchanged. The only state is the access data given to the constructor;
 * every call builds a new client, so calls can be made in any order.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading;


namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class DocumentosServiceV3 : IDocumentosV3
    {
        /// <summary>
        /// Access data (service URL, Nif, Secret) read by every request; only the constructor
        /// assigns it.
        /// </summary>
        private AcessoServico DadosAcesso;

        public DocumentosServiceV3(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }




        /// <summary>
        /// Posts the receipt ids and returns the settlement lines the server sends back. Msg
        /// receives the server's message on success and the error text on failure.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, List<string> LstIdsRecibo)
        {
           // Returning null here and an empty list below lets a caller tell missing configuration
           // apart from a failed or empty call.
           if (!Utils.TemDadosAcesso(DadosAcesso))
           {
               Msg = "Sem dados de acesso";
               return null;
           }

           var client = new RestClient(DadosAcesso.WsUrl);
           var request = new RestRequest("api/Primavera/Documentosv4/LinhasLiquidacoes/recibos", Method.POST);

               // The whole id list goes as one JSON array body, for example two ids give
               // ["A","B"].
               string _json11 = JsonConvert.SerializeObject(LstIdsRecibo);
               request.RequestFormat = DataFormat.Json;
               request.AddParameter("application/json", _json11, ParameterType.RequestBody);

               //adiciona parametros de autenticação ao cliente
               client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

               //Executa o pedido
               var response =client.Execute<ServerRequest<List<LinhasLiquidacao>>>(request);

               // Only 200 counts as success. Any other status, including another 2xx code, returns
               // an empty list with StatusDescription as the message.
               if (response.StatusCode != HttpStatusCode.OK)
               {
                   Msg = response.StatusDescription;
                   return new List<LinhasLiquidacao>();
               }

               // Data is null when the body could not be deserialised into the ServerRequest
               // wrapper.
               if (response.Data == null)
               {
                   Msg = "Erro ao processar pedido";
                   return new List<LinhasLiquidacao>();
               }

               // The server message is copied before the Dados check, so an empty result can still
               // carry the server's text.
               Msg = response.Data.Message;

                if (response.Data.Dados == null)
                    return new List<LinhasLiquidacao>();

               return response.Data.Dados;


        }




        /// <summary>
        /// Same request and error handling as GetLinhasLiquidacoes, but it sends document ids to
        /// the documentos path.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv4/LinhasLiquidacoes/documentos", Method.POST);

            string _json11 = JsonConvert.SerializeObject(LstIdsDocs);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", _json11, ParameterType.RequestBody);

            //adiciona parametros de autenticação ao cliente
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            //Executa o pedido
            var response = client.Execute<ServerRequest<List<LinhasLiquidacao>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<LinhasLiquidacao>();
            }

            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<LinhasLiquidacao>();
            }

            Msg = response.Data.Message;

            if (response.Data.Dados == null)
                return new List<LinhasLiquidacao>();

            return response.Data.Dados;


        }

        /// <summary>
        /// Returns DocumentoRecibo entries for the given document ids, with the same null and
        /// empty-list rules as the methods above.
        /// </summary>
        public List<DocumentoRecibo> GetLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv4/Liquidacoes/documentos", Method.POST);

            string _json11 = JsonConvert.SerializeObject(LstIdsDocs);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", _json11, ParameterType.RequestBody);

            //adiciona parametros de autenticação ao cliente
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            //Executa o pedido
            var response = client.Execute<ServerRequest<List<DocumentoRecibo>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<DocumentoRecibo>();
            }

            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<DocumentoRecibo>();
            }

            Msg = response.Data.Message;

            if (response.Data.Dados == null)
                return new List<DocumentoRecibo>();

            return response.Data.Dados;
        }

        /// <summary>
        /// Returns the status records for the given document ids. Msg is an out parameter here, so
        /// every return path assigns it.
        /// </summary>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(List<string> LstIdsDocs, out string Msg)
        {
           if (!Utils.TemDadosAcesso(DadosAcesso))
           {
               Msg = "Sem dados de acesso";
               return null;
           }

           var client = new RestClient(DadosAcesso.WsUrl);
           var request = new RestRequest("api/Primavera/Documentosv4/EstadoDocumentos", Method.POST);

           request.RequestFormat = DataFormat.Json;
           string json = JsonConvert.SerializeObject(LstIdsDocs);
           request.AddParameter("application/json", json, ParameterType.RequestBody);

           //adiciona parametros de autenticação ao cliente
           client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

           //Executa o pedido
           var response =client.Execute<ServerRequest<List<EstadoDocumento>>>(request);

           if (response.StatusCode != HttpStatusCode.OK)
           {
               Msg = response.StatusDescription;
               return new List<EstadoDocumento>();
           }

           if (response.Data == null)
           {
               Msg = "Erro ao Processar Pedido";
               return new List<EstadoDocumento>();
           }

           Msg = response.Data.Message;

            if (response.Data.Dados == null)
                return new List<EstadoDocumento>();

           return response.Data.Dados;


        }




        /// <summary>
        /// Returns true when sales documents are being processed. Missing access data and any
        /// unexpected status also return true with an explanatory Msg, so callers treat them as
        /// busy.
        /// </summary>
        public bool VerificarSeEstaAProcessarDocumentosVenda(ref string Msg)
        {
            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return true;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv4/Verificar/Vendas/emprocesso", Method.GET);

            request.RequestFormat = DataFormat.Json;


            //adiciona parametros de autenticação ao cliente
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            // 3 * 60 * 1000 = 180000 ms, so the check waits up to three minutes for the server.
            client.Timeout = 3 * 60 * 1000;

            //Executa o pedido
            var response =client.Execute<bool>(request);

            // 404 is read as "nothing in progress" and returns false. It is checked before the OK
            // test, which would otherwise report it as an error.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return false;

            if (response.StatusCode != HttpStatusCode.OK)
            {
                // The message joins the HTTP status description and RestSharp's ResponseStatus in
                // parentheses.
                Msg ="Erro ao verificar a existência de processamento de documentos. Por favor tente mais tarde. Detalhes: " +response.StatusDescription +" ("+response.ResponseStatus +")";
                return true;
            }


           // The deserialised boolean body is the answer.
           return response.Data;


        }




        /// <summary>
        /// Posts the type definition and returns WsService's response unchanged.
        /// </summary>
        public APIResponse<TipoDocNatureza> GravaTipoDocContaCorrente(TipoDocNatureza Dados)
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/editar/tiposDocumentoCC");

            return service.POST_DadosV1<TipoDocNatureza>(Dados);
        }

        public APIResponse<List<LinhaPendentes>>GetLinhasForamTranformadas(List<string> LstIdsDoc)
        {
            // Utils.GetSplittedList splits the ids into parts of size 1000. Each part goes out in
            // its own POST and the returned lines are merged into one list.
            var splittedList = Utils.GetSplittedList(LstIdsDoc, 1000);

            List<LinhaPendentes> lst = new List<LinhaPendentes>();
            string msg = "";
            bool status = false;
            HttpStatusCode code = HttpStatusCode.OK;
            
            foreach (var docsIds in splittedList)
            {

                var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/linhas/transformadas");

                APIResponse<List<LinhaPendentes>> resp = service.POST_DadosV1<List<LinhaPendentes>>(docsIds);



                // A null response stops the loop. Lines from earlier parts stay in the result,
                // with Success false and the error message set.
                if (resp == null)
                {
                    msg = "Erro ao Processar Pedido";
                    status = false;
                    break;
                }

                // Status code and success are overwritten on every part, so the result reports the
                // part processed last.
                code = resp.StatusCode;
                status = resp.Success;
                if (resp.Dados != null)
                    lst.AddRange(resp.Dados);
            }

            // msg stays empty unless a part returned null.
            return new APIResponse<List<LinhaPendentes>>()
            { 
                Message = msg,
                Dados = lst,
                Success = status,
                StatusCode = code
            };
        }



        /// <summary>
        /// GETs the dictionary the endpoint returns and passes it through unchanged.
        /// </summary>
        public APIResponse<Dictionary<string, string>> GetMotivosEstorno()
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/Vendas/motivosEstorno");
            APIResponse<Dictionary<string, string>> resp = service.GET_Geral<Dictionary<string, string>>();
            return resp;
        }




        public APIResponse<DeclaracaoRendimentos> GetDeclaracaoRendimentosAnual(DadosFiltro Dados)
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/DeclaracaoRendimentosAnual");

            return service.POST_DadosV1<DeclaracaoRendimentos>(Dados);
        }



        /// <summary>
        /// Posts the payment mode and returns WsService's response unchanged.
        /// </summary>
        public APIResponse<ModosPagamento> GravaModoPagamento(ModosPagamento Dados)
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/movimentos/gravaModoPagamento");

            return service.POST_DadosV1<ModosPagamento>(Dados);
        }







        

        public APIResponse<Dictionary<string, string>> GetPaises()
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/paises");
            APIResponse<Dictionary<string, string>> resp = service.GET_Geral<Dictionary<string, string>>();
            return resp;
        }





        /// <summary>
        /// tipoDoc is appended as the last path segment, for example "X" gives
        /// .../SeriesTesouraria/Lista/X.
        /// </summary>
        public APIResponse<List<SeriesDocs>> GetSeriesTesouraria(string tipoDoc)
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/SeriesTesouraria/Lista/" + tipoDoc);
            APIResponse<List<SeriesDocs>> resp = service.GET_Geral<List<SeriesDocs>>();
            return resp;
        }


        /// <summary>
        /// GETs the integer the endpoint returns.
        /// </summary>
        public APIResponse<int> GetCasasDecimaisArredondamento()
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/moeda/arredondamento");
            APIResponse<int> resp = service.GET_Geral<int>();
            return resp;
        }



        public APIResponse<Dictionary<string, string>> GetTiposParaDocumentosContaCorrente()
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/tiposDocumentoCC/listaTipos");
            APIResponse<Dictionary<string, string>> resp = service.GET_Geral<Dictionary<string, string>>();
            return resp;
        }



        /// <summary>
        /// tipo is appended as the last segment of the path.
        /// </summary>
        public APIResponse<TipoDocNatureza> GetTipoDocContaCorrente(string tipo)
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/tiposDocumentoCC/getTipo/" + tipo);
            return service.GET_Geral<TipoDocNatureza>();
        }



        public APIResponse<string> SaveCredenciasComunicacaoSerie(Credenciais info)
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/credencial/comunicaoserie");

            return service.POST_DadosV1<string>(info);
        }




        /// <summary>
        /// The body carries only lst.
        /// </summary>
        public APIResponse<List<SeriesDocs>> ComunicarSeries(List<DocSerie> lst, string user, string pass)
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/comunicaoserie/gravar");
            return service.POST_DadosV1<List<SeriesDocs>>(lst);
        }



        /// <summary>
        /// Both dates are formatted as eight-digit yyyyMMdd strings, and any time of day is
        /// dropped.
        /// </summary>
        public APIResponse<List<SeriesDocs>> GetComunicacaoSeries(DateTime datainicio, DateTime datafim)
        {
            var service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/comunicaoserie/lista");

            var requestParms = new Dictionary<string, string>();
            requestParms.Add("datainicio", datainicio.ToString("yyyyMMdd"));
            requestParms.Add("datafim", datafim.ToString("yyyyMMdd"));

            // The body is a ParametroWs wrapping an empty string. The date range travels in
            // requestParms.
            ParametroWs<string> ed = new ParametroWs<string>("");

            return service.POST_DadosV1<List<SeriesDocs>>(ed, requestParms);
        }




        /// <summary>
        /// Posts the filter and returns the list of DocRequisicoes.
        /// </summary>
        public APIResponse<List<DocRequisicoes>> GetRequisicoes(DadosFiltro filtro)
        {
            WsService service = new WsService(this.DadosAcesso, "api/Primavera/Documentosv4/requisicoes/lista");

            return (service.POST_DadosV1<List<DocRequisicoes>>(filtro));
        }
    }

}
