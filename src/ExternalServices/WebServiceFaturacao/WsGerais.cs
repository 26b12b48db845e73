using Faturacao.ExternalServices.WebServiceFaturacao.Clientes;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    /// <summary>
    /// Joins every *Base class to its implementation: companies that use the SIGE module get the
    /// SIGE services (routes FaturacaoAPI/...), every other company the ERP ones (api/Primavera/...).
    /// </summary>
    public static class WsGerais
    {
        /// <summary>
        /// Null when there is no access record (the company can't be told) or T is no service interface.
        /// </summary>
        public static T GetService<T>(AcessoServico acesso) where T : class
        {
            if (acesso == null)
                return null;

            bool sige = Services.FaturacaoService.UsaInovarSIGE(acesso.Nif);
            object service = null;
            if (typeof(T) == typeof(IGerais))
                service = sige ? new SIGE.GeraisService(acesso) : new Primavera.GeraisService(acesso);
            else if (typeof(T) == typeof(IClientes))
                service = sige ? new SIGE.ClientesService(acesso) : new Primavera.ClienteService(acesso);
            else if (typeof(T) == typeof(IDocumentosV2))
                service = sige ? new SIGE.DocumentosServiceV2(acesso) : new Primavera.DocumentosServiceV2(acesso);
            else if (typeof(T) == typeof(IDocumentosV3))
                service = sige ? new SIGE.DocumentosServiceV3(acesso) : new Primavera.DocumentosServiceV3(acesso);
            else if (typeof(T) == typeof(IProdutos))
                service = sige ? new SIGE.ProdutosService(acesso) : new Primavera.ProdutosService(acesso);
            else if (typeof(T) == typeof(IFamilias))
                service = sige ? new SIGE.FamiliasService(acesso) : new Primavera.FamiliasService(acesso);
            else if (typeof(T) == typeof(IMapas))
                service = sige ? new SIGE.MapasService(acesso) : new Primavera.MapasService(acesso);

            return service as T;
        }
    }
}
