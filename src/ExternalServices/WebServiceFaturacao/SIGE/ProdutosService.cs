/*
 * Reads, saves and deletes products through a remote web service and converts each Artigos.SIGE
 * record it returns into an Artigos. Every call except the last builds a WsService from the
 * AcessoServico given to the constructor. GetProdutosListaIds filters the full list from
 * GetProdutos locally. RemoveProduto first looks the product up with GetProduto to learn its
 * external id. GuardarProduto calls GetPerfilParaProdutos to fill a missing profile before
 * posting. ExistemDocumentosCertificadosArtigo skips WsService and calls RestSharp directly with
 * basic authentication.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
using Faturacao.Helpers;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE {
    public class ProdutosService : IProdutos {

        public const string COD_PROD_GENERICO = "PROD. GENERICO";


        /// <summary>
        /// Supplies the service URL and credentials for every request; it is set only in the
        /// constructor and never replaced.
        /// </summary>
        private AcessoServico _dadosAcesso = null;
        public ProdutosService(AcessoServico dadosAcesso) {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// Downloads the whole product list and keeps the items whose Referencia appears in Lids.
        /// For example, Lids {"A1"} against products A1 and B2 gives a list holding only A1. It
        /// returns null, not an empty list, when the service sent nothing, and Msg carries the
        /// message from GetProdutos.
        /// </summary>
        public List<Artigos> GetProdutosListaIds(List<string> Lids, out string Msg) {
            Msg = "";
            var lst = GetProdutos(out Msg);
            if (lst == null) return null;
            lst = lst.FindAll(x => Lids.Contains(x.Referencia));
            return lst;
        }
        /// <summary>
        /// Sends the same request as GetProdutos but wraps each converted Artigos in an
        /// ArtigoExterno. It returns null rather than an empty list when no data came back.
        /// </summary>
        public List<ArtigoExterno> GetLstProdutos(out string Msg) {
            List<ArtigoExterno> lst = new List<ArtigoExterno>();
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetProdutos");
            APIResponse<SIGEResponse<List<Artigos.SIGE>>> response = ws.GET_GeralV2<SIGEResponse<List<Artigos.SIGE>>>();

            //Guarda a msg vinda do WS
            Msg = response.Message;

            //Verifica se os dados estão vazios
            if (response.Dados == null || response.Dados.Value == null || response.Dados.Value.Count == 0) return null;

            //Adiciona o produto
            Artigos art;
            foreach (Artigos.SIGE d in response.Dados.Value) {
                // The numeric ProdutoID is passed to ToArtigo as a string, the same way in every
                // method of this class.
                art = d.ToArtigo(d.ProdutoID.ToString());

                //Adiciona
                lst.Add(new ArtigoExterno(art));
            }

            return lst;

        }
        /// <summary>
        /// Msg is taken from the service response whether or not data arrived. An empty or missing
        /// result yields null, so callers must test for null rather than for Count.
        /// </summary>
        public List<Artigos> GetProdutos(out string Msg) {
            //Prepara o retorno
            List<Artigos> lst = new List<Artigos>();

            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetProdutos");
            APIResponse<SIGEResponse<List<Artigos.SIGE>>> response = ws.GET_GeralV2<SIGEResponse<List<Artigos.SIGE>>>();

            //Guarda a msg vinda do WS
            Msg = response.Message;

            //Verifica se os dados estão vazios
            if (response.Dados == null || response.Dados.Value == null || response.Dados.Value.Count == 0) return null;

            //Adiciona o produto
            foreach (Artigos.SIGE d in response.Dados.Value) {
                lst.Add(d.ToArtigo(d.ProdutoID.ToString()));
            }

            return lst;

        }

        /// <summary>
        /// Filtering by code is done by the service through the codigo query parameter. Null is
        /// returned when nothing matches, and Msg still holds the service message in that case.
        /// </summary>
        public Artigos GetProduto(string Cod, out string Msg) {
            // The code is escaped before being appended to the URL; only the first match is returned.
            WsService ws = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetProdutos?codigo=" + Uri.EscapeDataString(Cod));
            APIResponse<SIGEResponse<List<Artigos.SIGE>>> response = ws.GET_GeralV2<SIGEResponse<List<Artigos.SIGE>>>();

            Msg = response.Message;

            if (response.Dados == null || response.Dados.Value == null || response.Dados.Value.Count == 0) return null;

            Artigos.SIGE d = response.Dados.Value.First();

            return d.ToArtigo(d.ProdutoID.ToString());
        }

        /// <summary>
        /// Converts the product with ToSIGE(0) and posts it to SaveProduto. When no plan profile is
        /// set, the first profile found by description is used. On success the Produto passed in is
        /// returned unchanged with OK, not any data from the service.
        /// </summary>
        public APIResponse<Artigos> GuardarProduto(Artigos Produto) {
            APIResponse<Artigos> apiResponse = new APIResponse<Artigos>();

            //Prepara o produto
            Artigos.SIGE produtoSIGE = Produto.ToSIGE(0);

            //Verifica se tem perfil definido
            if (!produtoSIGE.RefProdutoPlanoProfile.HasValue) {

                // The profile is found by exact description text. If nothing matches, the save
                // stops here with BadRequest and no POST is sent.
                var perfis = GetPerfilParaProdutos(new List<string>() { "71 - Vendas Normal" });
                if(perfis.Count == 0) {
                    //Retorna o valor
                    apiResponse.SetValores(null, false, "Não foi possivel gravar o produto. Conta necessária para associar não foi encontrada" , "", System.Net.HttpStatusCode.BadRequest);
                    return apiResponse;
                }

                produtoSIGE.RefProdutoPlanoProfile = perfis.First().ID;

            }

            WsService wsGravar = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/SaveProduto");
            // The product is posted as a one-element list, and the reply's Value is a list of
            // strings that is read as error messages.
            APIResponse<SIGEResponse<List<string>>> response = wsGravar.POST_DadosV2<SIGEResponse<List<string>>>(new System.Collections.Generic.List<Artigos.SIGE>() { produtoSIGE });

            // A save response without Dados is reported as an error; service errors arrive as a list of
            // messages, joined one per line, with the general message used when the list is empty.
            if (response.Dados == null) {
                apiResponse.SetValores(null, false, response.Message, "", System.Net.HttpStatusCode.BadRequest);
                return apiResponse;
            }
            if (!response.Dados.Ok) {

                string msg = string.Join(System.Environment.NewLine, response.Dados.Value);
                if (msg == "") msg = response.Dados.Message;
                //Retorna o valor
                apiResponse.SetValores(null, false, msg, "", System.Net.HttpStatusCode.BadRequest);
                return apiResponse;
            }

            //Retorna o valor
            apiResponse.SetValores(Produto, true, "", "", System.Net.HttpStatusCode.OK);
            return apiResponse;
        }

        /// <summary>
        /// Posts the descriptions and returns the matching profiles. It gives an empty list, never
        /// null, when data is missing or Ok is false, which lets GuardarProduto test Count.
        /// </summary>
        public List<Domain.NamedItem> GetPerfilParaProdutos(List<string> lstDescricao) {

            WsService wsGetPerfil = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetPerfilFinanceiro");
            APIResponse<SIGEResponse<List<Domain.NamedItem>>> wsGetPerfilResponse = wsGetPerfil.POST_DadosV2<SIGEResponse<List<Domain.NamedItem>>>(lstDescricao);

            if (wsGetPerfilResponse.Dados == null || wsGetPerfilResponse.Dados.Value == null || !wsGetPerfilResponse.Dados.Ok)
                return new List<Domain.NamedItem>();

            return wsGetPerfilResponse.Dados.Value;
        }

        /// <summary>
        /// A code that GetProduto cannot find returns true, so an absent product counts as removed,
        /// and Msg then holds the lookup message. Otherwise the external id is converted with
        /// TryLong and posted in a ParametroWs.
        /// </summary>
        public bool RemoveProduto(string Cod, out string Msg) {
            //Prepara a msg
            Msg = "";

            Artigos prod = GetProduto(Cod, out Msg);

            if (prod == null)
                return true;


            WsService wsRemover = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/DeleteProduto");
            ParametroWs<long> ids = new ParametroWs<long>(prod.IdExterno.TryLong());
            APIResponse<SIGEResponse<long>> response = wsRemover.POST_DadosV2<SIGEResponse<long>>(ids);
            // Msg first takes the transport-level message and is replaced by Dados.Message only
            // when a service payload is present.
            Msg = response.Message;

            if (response.Dados == null)
                return false;

            Msg = response.Dados.Message;

            return response.Dados.Ok;

        }

        /// <summary>
        /// Answers whether the product code is referenced by documents. Missing access data gives
        /// BadRequest before any request is made.
        /// </summary>
        public APIResponse<bool> ExistemDocumentosCertificadosArtigo(string Cod) {

            string erro = "";
            if (!Utils.TemDadosAcesso(_dadosAcesso)) {
                erro = "Sem dados de acesso";
                return new APIResponse<bool>(false, false, erro, erro, HttpStatusCode.BadRequest);
            }

            var client = new RestClient(_dadosAcesso.WsUrl);
            var request = new RestRequest("FaturacaoAPI/Documentos/ExisteProdutoEmDocumentos", Method.GET);
            request.AddParameter("referenciaDoProduto", Cod);
            // Basic authentication uses the Nif as user name and the Secret as password.
            client.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            
            var result = client.Execute<SIGEResponse<bool>>(request);

            // Any status other than 200 returns false, with StatusDescription as both messages and
            // the original status code kept.
            if (result.StatusCode != HttpStatusCode.OK) {
                erro = result.StatusDescription;
                return new APIResponse<bool>(false, false, erro, erro, result.StatusCode);
            }
            // On 200 the boolean comes from the deserialized Value of the service payload.
            return new APIResponse<bool>(result.Data.Value, true, "", "", result.StatusCode);
        }
    }
}
