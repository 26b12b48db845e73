/*
 * Wraps authenticated calls to the invoicing web API made with RestSharp. Each instance pairs
 * access data with one relative endpoint path. Every call checks for access data first, builds a
 * new RestClient on the access URL and authenticates with HTTP Basic using the NIF and secret.
 * GetTabela, GET_Dados, GET_Geral, POST_Dados and POST_DadosV1 expect a ServerRequest wrapper and
 * copy its data and message, while the V2 methods deserialize the body straight into T and count
 * any readable 200 reply as success. HTTP failures are returned as messages or status codes
 * instead of being thrown.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    public class WsService
    {
        /// <summary>
        /// Supplies the base URL (WsUrl) and the Basic credentials (Nif, Secret) for every request.
        /// </summary>
        private AcessoServico DadosAcesso;
        /// <summary>
        /// Relative path appended to WsUrl, for example FaturacaoAPI/Produtos/GetFamilia.
        /// </summary>
        private string APIURL;


        public WsService()
        {
        }

        public WsService( AcessoServico DadosAcesso, string _apiURL )
        {
            this.DadosAcesso = DadosAcesso;
            APIURL = _apiURL;
        }

        #region Métodos Publicos

        /// <summary>
        /// Overload that drops the message and keeps only the list or null.
        /// </summary>
        public List<T> GetTabela<T>()
        {
            string Msg = "";
            return GetTabela<T>( out Msg );
        }

        /// <summary>
        /// Returns null on every failure, including a 200 reply whose wrapper has no data; MSG
        /// holds the server's message only when data is returned.
        /// </summary>
        public List<T> GetTabela<T>( out string MSG )
        {
            if (!Utils.TemDadosAcesso( DadosAcesso ))
            {
                MSG = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient( DadosAcesso.WsUrl );
            var request = new RestRequest( APIURL, Method.GET );

            request.RequestFormat = DataFormat.Json;
            // Basic authentication sends the NIF as user name and the secret as password on each
            // request.
            client.Authenticator = new HttpBasicAuthenticator( DadosAcesso.Nif, DadosAcesso.Secret );

            var response = client.Execute<ServerRequest<List<T>>>( request );

            // StatusDescription is the HTTP reason phrase, for example "Not Found" for a 404
            // reply.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                MSG = response.StatusDescription;
                return null;
            }

            if (response.Data == null)
            {
                MSG = "Erro ao Processar Pedido";
                return null;
            }

            if (response.Data.Dados != null)
            {
                MSG = response.Data.Message;
                return response.Data.Dados;
            }

            MSG = "Erro ao Processar Pedido";
            return null;
        }

        /// <summary>
        /// Returns an empty list rather than null on HTTP or parse failure, and null only when
        /// access data is missing, so callers must read Msg to tell a failure from a reply with no
        /// rows.
        /// </summary>
        public List<T> GET_Dados<T>( ref string Msg )
        {
            Msg = "";
            if (!Utils.TemDadosAcesso( DadosAcesso ))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient( DadosAcesso.WsUrl );
            var request = new RestRequest( APIURL, Method.GET );

            client.Authenticator = new HttpBasicAuthenticator( DadosAcesso.Nif, DadosAcesso.Secret );

            var response = client.Execute<ServerRequest<List<T>>>( request );

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<T>();
            }

            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<T>();
            }

            // The wrapper's message is copied even when it carries no data, so a non-empty Msg can
            // come back alongside an empty list.
            Msg = response.Data.Message;

            if (response.Data.Dados == null)
                return new List<T>();

            return response.Data.Dados;
        }

        //Get e Post baseado em APIRespone e não em ServerRequest
        public APIResponse<T> GET_Geral<T>()
        {
            var Erro = "";
            if (!Utils.TemDadosAcesso( DadosAcesso ))
            {
                Erro = "Sem dados de acesso";
                // Missing access data is reported as 400 BadRequest in the GET and DELETE methods,
                // but as 401 Unauthorized in the POST methods.
                return new APIResponse<T>( default( T ), false, Erro, Erro, HttpStatusCode.BadRequest );
            }

            var client = new RestClient( DadosAcesso.WsUrl );
            var request = new RestRequest( APIURL, Method.GET );

            client.Authenticator = new HttpBasicAuthenticator( DadosAcesso.Nif, DadosAcesso.Secret );

            var response = client.Execute<ServerRequest<T>>( request );

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Erro = response.StatusDescription;
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            if (response.Data == null)
            {
                Erro = "Erro ao processar pedido";
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            Erro = response.Data.Message;

            return new APIResponse<T>( response.Data.Dados, response.Data.Success, response.Data.Message, response.Data.Details, response.StatusCode );
        }

        /// <summary>
        /// On a failed request the object that was sent comes back as the data, so callers must
        /// check the success flag rather than test the payload for null.
        /// </summary>
        public APIResponse<T> POST_Dados<T>( T Dados )
        {
            var Erro = "";
            if (!Utils.TemDadosAcesso( DadosAcesso ))
            {
                Erro = "Sem dados de acesso";
                return new APIResponse<T>( Dados, false, Erro, Erro, HttpStatusCode.Unauthorized );
            }

            // The payload is serialized with Newtonsoft.Json and sent as the raw request body with
            // content type application/json.
            var JsonData = JsonConvert.SerializeObject( Dados );

            var client = new RestClient( DadosAcesso.WsUrl );
            var request = new RestRequest( APIURL, Method.POST );

            request.RequestFormat = DataFormat.Json;
            request.AddParameter( "application/json", JsonData, ParameterType.RequestBody );
            client.Authenticator = new HttpBasicAuthenticator( DadosAcesso.Nif, DadosAcesso.Secret );

            var response = client.Execute<ServerRequest<T>>( request );

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Erro = response.StatusDescription;
                return new APIResponse<T>( Dados, false, Erro, Erro, response.StatusCode );
            }

            if (response.Data == null)
            {
                Erro = "Erro ao processar pedido";
                return new APIResponse<T>( Dados, false, Erro, Erro, response.StatusCode );
            }

            Erro = response.Data.Message;
            // Here success depends only on whether data came back; the wrapper's own Success flag
            // is ignored.
            if (response.Data.Dados == null)
                return new APIResponse<T>( response.Data.Dados, false, Erro, Erro, response.StatusCode );

            return new APIResponse<T>( response.Data.Dados, true, Erro, Erro, response.StatusCode );
        }

        /// <summary>
        /// The body can be any object, so the type sent can differ from the returned T. Each entry
        /// of the optional dictionary is added as a request header, and null means no extra
        /// headers.
        /// </summary>
        public APIResponse<T> POST_DadosV1<T>( Object DadosObjecto, Dictionary<string, string> headersValues = null )
        {
            var Erro = "";
            if (!Utils.TemDadosAcesso( DadosAcesso ))
            {
                Erro = "Sem dados de acesso";
                return new APIResponse<T>( default( T ), false, Erro, Erro, HttpStatusCode.Unauthorized );
            }

            var JsonData = JsonConvert.SerializeObject( DadosObjecto );

            var client = new RestClient( DadosAcesso.WsUrl );
            var request = new RestRequest( APIURL, Method.POST );

            request.RequestFormat = DataFormat.Json;
            request.AddParameter( "application/json", JsonData, ParameterType.RequestBody );
            client.Authenticator = new HttpBasicAuthenticator( DadosAcesso.Nif, DadosAcesso.Secret );

            if (headersValues != null)
            {
                foreach (var key in headersValues.Keys)
                    request.AddHeader( key, headersValues[key] );
            }

            var response = client.Execute<ServerRequest<T>>( request );

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Erro = response.StatusDescription;
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            if (response.Data == null)
            {
                Erro = "Erro ao processar pedido";
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            Erro = response.Data.Message;
            // A reply without data is a failure; a reply with data keeps the wrapper's Success
            // flag, unlike POST_Dados, which then always reports true.
            if (response.Data.Dados == null)
                return new APIResponse<T>( response.Data.Dados, false, Erro, Erro, response.StatusCode );

            return new APIResponse<T>( response.Data.Dados, response.Data.Success, Erro, Erro, response.StatusCode );
        }



        ////Get e Post baseado em JSON Genérico
        public APIResponse<T> GET_GeralV2<T>() where T : new()
        {
            var Erro = "";
            if (!Utils.TemDadosAcesso( DadosAcesso ))
            {
                Erro = "Sem dados de acesso";
                return new APIResponse<T>( default( T ), false, Erro, Erro, HttpStatusCode.BadRequest );
            }

            var client = new RestClient( DadosAcesso.WsUrl );
            var request = new RestRequest( APIURL, Method.GET );

            client.Authenticator = new HttpBasicAuthenticator( DadosAcesso.Nif, DadosAcesso.Secret );

            var response = client.Execute<T>( request );

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Erro = response.StatusDescription;
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            if (response.Data == null)
            {
                Erro = "Erro ao processar pedido";
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            // Any readable 200 body counts as success and carries empty message and details, so
            // any error text from the server stays inside T.
            return new APIResponse<T>( response.Data, true, "", "", response.StatusCode);
        }

        /// <summary>
        /// Posts the serialized object and deserializes the reply body straight into T, with the
        /// same success rule as GET_GeralV2.
        /// </summary>
        public APIResponse<T> POST_DadosV2<T>( Object DadosObjecto ) where T : new()
        {
            var Erro = "";
            if (!Utils.TemDadosAcesso( DadosAcesso ))
            {
                Erro = "Sem dados de acesso";
                return new APIResponse<T>( default( T ), false, Erro, Erro, HttpStatusCode.Unauthorized );
            }

            var JsonData = JsonConvert.SerializeObject( DadosObjecto );

            var client = new RestClient( DadosAcesso.WsUrl );
            var request = new RestRequest( APIURL, Method.POST );

            request.RequestFormat = DataFormat.Json;
            request.AddParameter( "application/json", JsonData, ParameterType.RequestBody );
            client.Authenticator = new HttpBasicAuthenticator( DadosAcesso.Nif, DadosAcesso.Secret );

            var response = client.Execute<T>( request );

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Erro = response.StatusDescription;
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            if (response.Data == null)
            {
                Erro = "Erro ao processar pedido";
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            Erro = "";
            if (response.Data == null)
                return new APIResponse<T>( response.Data, false, Erro, Erro, response.StatusCode );

            return new APIResponse<T>( response.Data, true, Erro, Erro, response.StatusCode );
        }

        /// <summary>
        /// Sends an HTTP DELETE to the endpoint path and handles the reply in the same way as
        /// GET_GeralV2.
        /// </summary>
        public APIResponse<T> Delete_GeralV2<T>() where T : new()
        {
            var Erro = "";
            if (!Utils.TemDadosAcesso( DadosAcesso ))
            {
                Erro = "Sem dados de acesso";
                return new APIResponse<T>( default( T ), false, Erro, Erro, HttpStatusCode.BadRequest );
            }

            var client = new RestClient( DadosAcesso.WsUrl );
            var request = new RestRequest( APIURL, Method.DELETE );

            client.Authenticator = new HttpBasicAuthenticator( DadosAcesso.Nif, DadosAcesso.Secret );

            var response = client.Execute<T>( request );

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Erro = response.StatusDescription;
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            if (response.Data == null)
            {
                Erro = "Erro ao processar pedido";
                return new APIResponse<T>( default( T ), false, Erro, Erro, response.StatusCode );
            }

            return new APIResponse<T>( response.Data, true, "", "", response.StatusCode);
        }
        #endregion


    }
}
