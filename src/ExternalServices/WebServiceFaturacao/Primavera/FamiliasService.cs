/*
 * Lists, saves and deletes Familias and SubFamilias on a remote web service under the
 * api/Primavera routes. Each method follows the same steps. It checks the access data through
 * Utils.TemDadosAcesso, then builds a new RestClient on DadosAcesso.WsUrl with HTTP basic
 * authentication. Next it runs the request synchronously and unwraps the ServerRequest envelope:
 * its Message goes to the out Msg and its Dados, where used, is returned. The only shared state is
 * the AcessoServico given at construction, and the methods can be called in any order. Failures
 * are reported through Msg and a null result, not through exceptions raised here.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using Faturacao.Helpers;
using RestSharp;
using RestSharp.Authenticators;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    using Familias = Faturacao.ExternalServices.Domain.Familias;

    public class FamiliasService : IFamilias
    {
        /// <summary>
        /// This reference is read on every call, so changes made to that object after construction
        /// affect later requests.
        /// </summary>
        private AcessoServico DadosAcesso;

        public FamiliasService(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        /// <summary>
        /// The result is null with Msg "Sem dados de acesso" when there is no access data. It is
        /// null with the HTTP status description on any status other than 200, and null with "Erro
        /// ao Processar Pedido" when no envelope could be read. Otherwise Msg is the server's
        /// message and the result is Dados, which can itself be null.
        /// </summary>
        public List<Familias> GetFamilias(out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            // A new client is created on every call, and the route given below is resolved
            // relative to WsUrl.
            var url = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Familias", Method.GET);

            // Nif is sent as the user name and Secret as the password on each request.
            url.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;

            var retorno = url.Execute<ServerRequest<List<Familias>>>(request);

            // Only 200 counts as success, so any other status, including other 2xx codes, returns
            // null.
            if (retorno.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = retorno.StatusDescription;
                return null;
            }

            // Data is null when the response body could not be deserialized into the envelope.
            if (retorno.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = retorno.Data.Message;
            return retorno.Data.Dados;
        }

        /// <summary>
        /// Returns nothing and ignores the Familias echoed back in the envelope, so callers learn
        /// the outcome only from Msg.
        /// </summary>
        public void SaveFamilias(Familias familia, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return;
            }

            var url = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/SetFamilia", Method.POST);

            url.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;
            // RequestFormat is set before AddBody, so the entity is serialized as JSON into the
            // POST body.
            request.AddBody(familia);

            var retorno = url.Execute<ServerRequest<Familias>>(request);

            if (retorno.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = retorno.StatusDescription;
            }

            if (retorno.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
            }
            else
                Msg = retorno.Data.Message;
        }

        /// <summary>
        /// Same flow and outcomes as GetFamilias, but for the SubFamilias route and list type.
        /// </summary>
        public List<SubFamilias> GetSubFamilias(out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var url = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/SubFamilias", Method.GET);

            url.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;

            var retorno = url.Execute<ServerRequest<List<SubFamilias>>>(request);

            if (retorno.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = retorno.StatusDescription;
                return null;
            }

            if (retorno.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = retorno.Data.Message;
            return retorno.Data.Dados;
        }

        /// <summary>
        /// Same flow as SaveFamilias for a SubFamilias. The outcome is reported only through Msg.
        /// </summary>
        public void SaveSubFamilias(SubFamilias subfamilia, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return;
            }

            var url = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/SetSubFamilia", Method.POST);

            url.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;
            request.AddBody(subfamilia);

            var retorno = url.Execute<ServerRequest<SubFamilias>>(request);

            if (retorno.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = retorno.StatusDescription;
            }

            if (retorno.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
            }
            else
                Msg = retorno.Data.Message;
        }

        /// <summary>
        /// The string result equals Msg in each case except missing access data, where it is null
        /// while Msg holds the text. The envelope is typed with string, but only its Message is
        /// read.
        /// </summary>
        public string ApagarSubFamilias(SubFamilias subfamilia, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var url = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/ApagarSubFamilia", Method.POST);

            url.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;
            request.AddBody(subfamilia);

            var retorno = url.Execute<ServerRequest<string>>(request);

            // On a status other than 200, the status description is both stored in Msg and
            // returned.
            if (retorno.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = retorno.StatusDescription;
                return Msg;
            }

            if (retorno.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return Msg;
            }
            else
                Msg = retorno.Data.Message;
            return Msg;
        }

        /// <summary>
        /// Same flow as ApagarSubFamilias, sending a Familias to the ApagarFamilia route. It
        /// returns null only when there is no access data.
        /// </summary>
        public string ApagarFamilias(Familias familia, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var url = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/ApagarFamilia", Method.POST);

            url.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;
            request.AddBody(familia);

            var retorno = url.Execute<ServerRequest<string>>(request);

            if (retorno.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = retorno.StatusDescription;
                return Msg;
            }

            if (retorno.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return Msg;
            }
            else
                Msg = retorno.Data.Message;
            return Msg;
        }
    }
}
