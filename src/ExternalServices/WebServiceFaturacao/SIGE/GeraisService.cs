/*
 * Checks the connection to the invoicing web API and whether a NIF may use the invoicing module.
 * TesteLigacao runs a client search through WsService and passes only if the reply wrapper holds a
 * value and is not marked as failed. TemAcesso calls a separate access URL taken from the
 * settings, sends no credentials, and stores the answer in a static field shared by all instances.
 * Only an answer from a successful lookup is reused, and it is returned for any NIF passed
 * afterwards. A failed lookup is tried again on the next call.
 */
using System;
using System.Collections.Generic;
using Faturacao.Helpers;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.ExternalServices.WebServiceFaturacao.SIGE;
using Faturacao.ExternalServices.Domain;
using RestSharp;
using Newtonsoft.Json.Linq;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class GeraisService : IGerais
    {
        /// <summary>
        /// Base URL of the access-check service, read from application settings each time it is
        /// used.
        /// </summary>
        private static string _URL_ACESSO => Properties.Settings.Default.UrlAcessoSIGE;

        private AcessoServico _dadosAcesso;

        /// <summary>
        /// Static cache of the last access check, shared across instances and threads; it does not
        /// record which NIF it was obtained for.
        /// </summary>
        private static TesteDisponibilidadeModuloDeFaturacao TesteModulo;


        public GeraisService( AcessoServico dadosAcesso )
        {
            this._dadosAcesso = dadosAcesso;
        }

        public bool TesteLigacao(out string Msg)
        {
            if (!Utils.TemDadosAcesso( _dadosAcesso ))
            {
                Msg = "Sem dados de acesso";
                return false;
            }


            // The query value 0000 only needs to produce a valid reply; success is judged by the
            // wrapper's fields, not by which clients come back.
            var API = new WsService( _dadosAcesso, @"FaturacaoAPI/Clientes/GetClientes?value=0000" );
            var Resp = API.GET_GeralV2<SIGEResponse<List<Domain.DadosCliente.SIGE>>>();

            Msg = Resp.Message;
            if (Resp.Dados == null)
                return false;

            if (Resp.Dados.Value == null)
                return false;

            // Dados and Value must both be present and Ok must not be false; any of these failing
            // returns false with Msg holding whatever message came back.
            if (Resp.Dados.Ok == false)
                return false;

            return true;
        }

        public bool TemAcesso( string NIF )
        {
            // A cached answer is used only when the earlier request succeeded, so a recorded false
            // from a real lookup is also reused.
            if (TesteModulo != null)
                if (TesteModulo.TesteEfetuadoComSucesso)
                    return TesteModulo.ModuloDisponivel;
                
            // A new cache object replaces the old one before the request, so a failure below
            // overwrites any earlier result.
            TesteModulo = new TesteDisponibilidadeModuloDeFaturacao();

            var client = new RestClient( _URL_ACESSO );
            var request = new RestRequest( "api/acesso/nif/" + NIF, Method.GET );
            var response = client.Execute<ServerRequest<Boolean>>( request );

            // A non-OK status or an unreadable body marks the test as unsuccessful, so the next
            // call repeats the request instead of reusing this false.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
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

            // The boolean inside the server's wrapper decides availability, and only this path
            // marks the test as successful.
            TesteModulo.ModuloDisponivel = response.Data.Dados;
            TesteModulo.TesteEfetuadoComSucesso = true;
            return TesteModulo.ModuloDisponivel;
        }

        /// <summary>
        /// Same result as TemAcesso, including its shared cache.
        /// </summary>
        public bool NifTemAcessoMenuFaturacao( string Nif )
        {
            return TemAcesso( Nif );
        }

        /// <summary>
        /// Returns a new empty response without contacting the API.
        /// </summary>
        public APIResponse<List<CamposUtilizador>> CriaCampoUtilizador( List<CamposUtilizador> LstCampos )
        {
            var response = new APIResponse<List<CamposUtilizador>>();
            return response;
        }


        private class TesteDisponibilidadeModuloDeFaturacao
        {
            public bool ModuloDisponivel { get; set; }
            public bool TesteEfetuadoComSucesso { get; set; }
        }
    }
}
