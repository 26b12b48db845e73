/*
 * Talks to a remote billing web API over REST with RestSharp. It can test the connection, check
 * access for a NIF, create user fields, read or recycle the API's app pool, download a zip file
 * and run a database query. Most methods build a new RestClient from the WsUrl of the
 * AcessoServico passed to the constructor and sign in with Nif and Secret as basic-auth
 * credentials. A non-OK status or an empty body becomes false, an empty value or a failed
 * APIResponse instead of an exception. The access check's result is cached in a static field that
 * every instance shares.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using RestSharp;
using RestSharp.Authenticators;
using ServiceStack.Text;
using System.Collections.Generic;
using System.Net;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class GeraisService : IGerais
    {
        /// <summary>
        /// Read from application settings on every access. TemAcesso uses it as the fallback URL
        /// when no URL was configured.
        /// </summary>
        private static string _URL_ACESSO => Properties.Settings.Default.UrlAcessoPrimavera;
        /// <summary>
        /// Sent as the recKey header by the app-pool methods, which send no basic-auth credentials.
        /// </summary>
        private const string _REC_KEY = "<REC_KEY>";
        /// <summary>
        /// May be null when the constructor gets null. TemAcesso then replaces it, so later calls
        /// on this instance use the object it builds.
        /// </summary>
        AcessoServico _dadosAcesso;

        /// <summary>
        /// Static, so one cached access result serves every GeraisService and every NIF. It stays
        /// null until TemAcesso first runs.
        /// </summary>
        private static TesteDisponibilidadeModuloDeFaturacao TesteModulo = null;

        /// <summary>
        /// TemAcesso reuses ModuloDisponivel only while TesteEfetuadoComSucesso is true, so a
        /// failed check is retried on the next call.
        /// </summary>
        private class TesteDisponibilidadeModuloDeFaturacao
        {
            public bool ModuloDisponivel { get; set; }
            public bool TesteEfetuadoComSucesso { get; set; }
        }

        public GeraisService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// Returns the server's Success flag and puts its Message in Msg. Each failure path returns
        /// false with a message for the user.
        /// </summary>
        public bool TesteLigacao(out string Msg)
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }

            Msg = "";

            var client = new RestClient(_dadosAcesso.WsUrl);
            var request = new RestRequest("api/Testes/1", Method.GET);
            client.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            if (_dadosAcesso.WsUrl == null) _dadosAcesso.WsUrl = "";
            var response = client.Execute<ServerRequest<string>>(request);

            // Checked before the general non-OK case so that a 503 gets its own maintenance
            // message.
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                Msg = "O Serviço neste momento está em manutenção.";
                return false;
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = "Não foi Possivel Comunicar com o servidor: " + _dadosAcesso.WsUrl + ". Erro: " + response.StatusDescription + "\r\n";
                Msg += "Verifique as configurações em Diversos -> Faturação -> Servicos Externos";
                return false;
            }
            if (response.Data == null)
            {
                Msg = "Não foi Possivel Comunicar com o servidor: " + _dadosAcesso.WsUrl + "\r\n";
                Msg += "Verifique as configurações em Diversos -> Faturação -> Servicos Externos";
                return false;
            }

            // Reached only with a 200 status and a body that was parsed.
            Msg = response.Data.Message;
            return response.Data.Success;
        }

        /// <summary>
        /// Unlike the other calls, this request sends no credentials. It identifies the caller only
        /// by the NIF in the path.
        /// </summary>
        public bool TemAcesso(string NIF)
        {
            // A cached success returns at once without a network call, even when a different NIF
            // is passed. For example, true cached for one NIF is also returned for any other NIF.
            if (TesteModulo != null)
            {
                if (TesteModulo.TesteEfetuadoComSucesso)
                    return TesteModulo.ModuloDisponivel;
            }

            // The new cache object is created before the request, so a failure below leaves it
            // with TesteEfetuadoComSucesso false, and the next call tries again.
            TesteModulo = new TesteDisponibilidadeModuloDeFaturacao();

            if (_dadosAcesso == null)
            {
                // With no access data, it builds a minimal set from the NIF and the configured
                // URL, with an empty secret.
                _dadosAcesso = new AcessoServico(1, NIF, "", _URL_ACESSO, false, false);
            }
            if (string.IsNullOrWhiteSpace(_dadosAcesso.WsUrl))
            {
                _dadosAcesso.WsUrl = _URL_ACESSO;
            }

            var client = new RestClient(_dadosAcesso.WsUrl);
            var request = new RestRequest("api/acesso/nif/" + NIF, Method.GET);
            if (_dadosAcesso.WsUrl == null) _dadosAcesso.WsUrl = "";
            var response = client.Execute<ServerRequest<bool>>(request);

            // A non-OK status or a missing body both report no access without marking the test as
            // done.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                TesteModulo.ModuloDisponivel = false;
                TesteModulo.TesteEfetuadoComSucesso = false;
                return TesteModulo.ModuloDisponivel;
            }
            if (response.Data == null)
            {
                TesteModulo.ModuloDisponivel = false;
                TesteModulo.TesteEfetuadoComSucesso = false;
                return TesteModulo.ModuloDisponivel;
            }

            // Only this path makes later calls skip the request.
            TesteModulo.ModuloDisponivel = response.Data.Dados;
            TesteModulo.TesteEfetuadoComSucesso = true;
            return TesteModulo.ModuloDisponivel;
        }

        /// <summary>
        /// Same result and the same shared cache as TemAcesso.
        /// </summary>
        public bool NifTemAcessoMenuFaturacao(string Nif)
        {
            return TemAcesso(Nif);
        }

        /// <summary>
        /// Relies on WsService to build the request and the response. There is no local check that
        /// access data exists.
        /// </summary>
        public APIResponse<List<CamposUtilizador>> CriaCampoUtilizador(List<CamposUtilizador> LstCampos)
        {
            var trans = new WsService(_dadosAcesso, "api/Primavera/Configuracoes/CamposUtilizador/Criar");

            var dados = trans.POST_Dados<List<CamposUtilizador>>(LstCampos);

            return dados;
        }

        /// <summary>
        /// Returns an empty string when there is no access data, on a non-OK status or on a missing
        /// body, so callers cannot tell these cases apart.
        /// </summary>
        public string GetAppPoolNameWebAPI()
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso)) return "";

            var client = new RestClient(_dadosAcesso.WsUrl);
            var request = new RestRequest("api/acesso/appPoolname", Method.GET);
            request.AddHeader("recKey", _REC_KEY);
            var response = client.Execute<ServerRequest<string>>(request);

            if (response.StatusCode != HttpStatusCode.OK) return "";
            if (response.Data == null) return "";

            return response.Data.Dados;
        }

        /// <summary>
        /// Returns the server's Success flag. Any earlier failure gives false.
        /// </summary>
        public bool RecicleAppPoolWebAPI()
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso)) return false;

            var client = new RestClient(_dadosAcesso.WsUrl);
            var request = new RestRequest("api/acesso/recycleMe", Method.GET);
            request.AddHeader("recKey", _REC_KEY);
            var response = client.Execute<ServerRequest<string>>(request);

            if (response.StatusCode != HttpStatusCode.OK) return false;
            if (response.Data == null) return false;

            return response.Data.Success;
        }

        /// <summary>
        /// Returns null, not a failed APIResponse, when there is no access data.
        /// </summary>
        public APIResponse<byte[]> GetZipPrimaveraFiles()
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso)) return null;

            var client = new RestClient(_dadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv4/download/PrimaveraDLLs", Method.GET);
            client.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            // The non-generic Execute is used so the zip arrives as raw bytes with no JSON
            // parsing.
            var response = client.Execute(request);
            // A non-OK status keeps the server's status code. A missing body below is reported as
            // BadRequest.
            if (response.StatusCode != HttpStatusCode.OK) return new APIResponse<byte[]>(null, false, "Erro ao gerar ficheiro", "", response.StatusCode);
            var bytesValue = response.RawBytes;

            if (bytesValue == null) return new APIResponse<byte[]>(null, false, "Erro ao gerar ficheiro", "", HttpStatusCode.BadRequest);
            return new APIResponse<byte[]>(bytesValue, true, "", "", HttpStatusCode.OK);
        }

        #region ExecuteQuery

        /// <summary>
        /// Every failure returns an empty list, never null, with the same text as both messages.
        /// </summary>
        public APIResponse<List<ColunasLinhas>> GetConsultaBD(string cmd)
        {
            string msgErro = "";
            if (!Utils.TemDadosAcesso(_dadosAcesso))
            {
                msgErro = "Sem dados de acesso";
                return new APIResponse<List<ColunasLinhas>>(new List<ColunasLinhas>(), false, msgErro, msgErro, HttpStatusCode.Unauthorized);
            }

            // The query text goes in the second slot of the DTO, and the first slot is left empty.
            var ClasseBD = new APIBaseDTO<string, string>("", cmd);

            // The request is serialized with Newtonsoft, but the reply below is parsed with
            // ServiceStack's JsonSerializer.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(ClasseBD);

            var client = new RestClient(_dadosAcesso.WsUrl);
            var request = new RestRequest("api/TestesBD/consulta", Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            client.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);

            var response = client.Execute(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                msgErro = response.StatusDescription;
                return new APIResponse<List<ColunasLinhas>>(new List<ColunasLinhas>(), false, msgErro, msgErro, response.StatusCode);
            }

            // The body is parsed straight into an APIResponse. Only its Dados is kept, and the
            // result's success flag and messages are rebuilt here.
            APIResponse<List<ColunasLinhas>> apiResponse = JsonSerializer.DeserializeFromString<APIResponse<List<ColunasLinhas>>>(response.Content);

            if (apiResponse == null)
            {
                msgErro = "Erro ao processar pedido";
                return new APIResponse<List<ColunasLinhas>>(new List<ColunasLinhas>(), false, msgErro, msgErro, response.StatusCode);
            }

            if (apiResponse.Dados == null)
            {
                msgErro = "Erro ao processar pedido";
                return new APIResponse<List<ColunasLinhas>>(new List<ColunasLinhas>(), false, msgErro, msgErro, response.StatusCode);
            }

            msgErro = "";
            if (apiResponse.Dados == null) return new APIResponse<List<ColunasLinhas>>(new List<ColunasLinhas>(), false, msgErro, msgErro, response.StatusCode);
            // Success is set to true whatever the server's flag was, as long as Dados is present.
            return new APIResponse<List<ColunasLinhas>>(apiResponse.Dados, true, msgErro, msgErro, response.StatusCode);
        }

        #endregion
    }
}
