/*
 * Client for the remote billing web service's product endpoints, all under api/Primavera/Produtos
 * and authenticated with HTTP Basic using the access data's Nif and Secret. Most methods first
 * check the access data and build a RestSharp request. They execute it expecting a ServerRequest
 * envelope, unwrap Dados and copy the server's Message into the out parameter. Product codes are
 * Base64-encoded before being placed in a URL path. Some calls delegate to WsService instead,
 * passing it the same access data and the endpoint path.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System.Collections.Generic;
using System.Net;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class ProdutosService : IProdutos
    {
        /// <summary>
        /// Set once by the constructor and used for the base URL and credentials of every call; it
        /// is not checked for null here.
        /// </summary>
        private AcessoServico DadosAcesso;

        public ProdutosService(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }
        /// <summary>
        /// Sends the list of ids as a JSON body in a POST. Returns null with a message when access
        /// data is missing, the status is not 200, or the body cannot be read as the envelope;
        /// otherwise returns Dados, which may itself be null, with the server's message.
        /// </summary>
        public List<Artigos> GetProdutosListaIds(List<string> Lids, out string Msg)
        {
            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Produtos/Get/Lista", Method.POST);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;
            request.AddBody(Lids);

            // Execute reports HTTP errors through the response instead of throwing, so status and
            // deserialized data are checked explicitly below.
            IRestResponse<ServerRequest<List<Artigos>>> response = client.Execute<ServerRequest<List<Artigos>>>(request);

            // Any status other than 200 counts as failure, including other 2xx codes; the HTTP
            // status description becomes the message.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            // Data is null when the body could not be deserialized into the expected envelope.
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = response.Data.Message;
            return response.Data.Dados;
        }

        /// <summary>
        /// Delegates to WsService, which fills Msg itself; no access-data check is made here.
        /// </summary>
        public List<ArtigoExterno> GetLstProdutos(out string Msg)
        {
            WsService srv = new WsService(DadosAcesso, "api/Primavera/Produtos/GetLista");
            var Lst = srv.GetTabela<ArtigoExterno>(out Msg);
            return Lst;
        }
        /// <summary>
        /// GetProdutos - Lista de todos os produtos
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public List<Artigos> GetProdutos(out string Msg)
        {
            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Produtos/Get/Todos", Method.GET);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;

            IRestResponse<ServerRequest<List<Artigos>>> response = client.Execute<ServerRequest<List<Artigos>>>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = response.Data.Message;
            return response.Data.Dados;
        }
        /// <summary>
        /// GetProduto - Dá Produto dado código
        /// </summary>
        /// <param name="Cod"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public Artigos GetProduto(string Cod, out string Msg)
        {
            // The code is sent Base64-encoded in the URL path, so the server must decode it; the
            // raw code never appears in the path.
            string CodBase64 = Utils.ToBase64(Cod);

            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Produtos/" + CodBase64, Method.GET);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            IRestResponse<ServerRequest<Artigos>> response = client.Execute<ServerRequest<Artigos>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = response.Data.Message;
            return response.Data.Dados;
        }
        /// <summary>
        /// GuardarProduto
        /// </summary>
        /// <param name="Produto"></param>
        /// <returns></returns>
        public APIResponse<Artigos> GuardarProduto(Artigos Produto)
        {
            string Url = "api/Primavera/Produtos/Novo";
            var request = new RestRequest(Url, Method.POST);
            WsService wsProduto = new WsService(DadosAcesso, Url);
            // Posts the product through WsService.POST_DadosV1 with a null second argument and
            // returns its response as given.
            return wsProduto.POST_DadosV1<Artigos>(Produto, null);
        }
        /// <summary>
        /// GetPerfilParaProdutos
        /// </summary>
        /// <param name="lstDescricao"></param>
        /// <returns></returns>
        public List<NamedItem> GetPerfilParaProdutos(List<string> lstDescricao)
        {
            return new List<NamedItem>();
        }
        /// <summary>
        /// RemoveProduto - Remove produto dado o cádigo
        /// É necessário passar no url o código do artigo em base64
        /// </summary>
        /// <param name="Cod"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public bool RemoveProduto(string Cod, out string Msg)
        {
            string CodBase64 = Utils.ToBase64(Cod);

            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }


            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Produtos/" + CodBase64, Method.DELETE);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            IRestResponse<ServerRequest<string>> response = client.Execute<ServerRequest<string>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return false;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }
            Msg = response.Data.Message;
            return response.Data.Success;
        }

        public APIResponse<bool> ExistemDocumentosCertificadosArtigo(string Cod)
        {
            // An empty or null code returns a BadRequest response without contacting the server;
            // otherwise the Base64 code is appended to the path and WsService's generic GET
            // returns the server's answer.
            if (string.IsNullOrEmpty(Cod)) return new APIResponse<bool>(false, false, "Código do artigo não definido", "", HttpStatusCode.BadRequest);
            string ArtigoCod = Utils.ToBase64(Cod);
            string Url = "api/Primavera/Produtos/ExistemDocumentosCertificadosArtigo/" + ArtigoCod;
            WsService wsProduto = new WsService(DadosAcesso, Url);
            return wsProduto.GET_Geral<bool>();
        }
    }
}
