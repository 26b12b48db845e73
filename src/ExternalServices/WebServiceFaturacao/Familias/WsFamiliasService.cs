/*
 * Passes the AcessoServico to FamiliasBase and also keeps the same reference in a private field.
 */
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Familias
{
    public class WsFamiliasService : FamiliasBase
    {
        private AcessoServico DadosAcesso;

        public WsFamiliasService(AcessoServico DadosAcesso)
            : base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }
    }
}
