/*
 * Saves FacLog entries through an APIFacLog built from the connection identifier, and also loads
 * access data for the FaturacaoGeral user type.
 */
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.Services
{
    public class FacLogService
    {
        private APIFacLog logAPi;
        private Faturacao.API.V1.AcessoAoServico ApiAcesso;
        private AcessoServico DadosAcesso;
        public FacLogService(string CnnIdent)
        {
            logAPi = new APIFacLog(CnnIdent);
            ApiAcesso = new Faturacao.API.V1.AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            // A null result becomes a default object and a null WsUrl becomes an empty string, so
            // both are non-null afterwards.
            if (DadosAcesso == null)
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            if (DadosAcesso.WsUrl == null)
                DadosAcesso.WsUrl = "";
        }

        public void GravaLog(FacLog log)
        {
            logAPi.Save(log);
        }
    }
}
