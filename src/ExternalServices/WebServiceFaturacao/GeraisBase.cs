/*
 * Wraps an IGerais proxy for general checks and user-field creation. With the parameterless
 * constructor the proxy starts as null. In that case the connection test returns false and field
 * creation returns an empty response. The two access checks instead build a proxy from the given
 * NIF and keep it for later calls.
 */
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    public class GeraisBase : IGerais
    {
        private IGerais Service = null;

        public GeraisBase()
        {
        }

        public GeraisBase(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IGerais>(acesso);
        }

        public bool TesteLigacao(out string Msg)
        {
            // Assigned before the null check so the out parameter has a value on the early false
            // return.
            Msg = "";
            if (Service == null)
                return false;
            else
                return Service.TesteLigacao(out Msg);
        }

        public bool TemAcesso(string NIF)
        {
            // The proxy built here from the first NIF is cached, so later calls reuse it even when
            // they pass another NIF.
            if (Service == null)
            {
                AcessoServico a = new AcessoServico(1, NIF, "", "", false, false);
                Service = WsGerais.GetService<IGerais>(a);
            }

            if (Service == null)
                return false;
            else
                return Service.TemAcesso(NIF);
        }

        public bool NifTemAcessoMenuFaturacao(string Nif)
        {
            if (Service == null)
            {
                AcessoServico a = new AcessoServico(1, Nif, "", "", false,false);
                Service = WsGerais.GetService<IGerais>(a);
            }

            if (Service == null)
                return false;
            else
                return Service.NifTemAcessoMenuFaturacao(Nif);
        }

        #region CamposUtilizador

        public APIResponse<List<CamposUtilizador>> CriaCampoUtilizador(List<CamposUtilizador> LstCampos)
        {
            if (Service == null)
                return new APIResponse<List<CamposUtilizador>>();
            else
                return Service.CriaCampoUtilizador(LstCampos);
        }

        #endregion 

        public void setAcesso(AcessoServico dadosAcesso)
        {
        }
    }
}
