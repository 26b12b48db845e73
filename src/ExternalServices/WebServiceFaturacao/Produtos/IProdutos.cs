using Faturacao.ExternalServices.Domain;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Produtos
{
    /// <summary>
    /// Product operations against the billing web service; each reports problems through Msg or
    /// the APIResponse it returns.
    /// </summary>
    public interface IProdutos
    {
        List<Artigos> GetProdutosListaIds(List<string> Lids, out string Msg);

        List<ArtigoExterno> GetLstProdutos(out string Msg);

        List<Artigos> GetProdutos(out string Msg);

        Artigos GetProduto(string Cod, out string Msg);

        APIResponse<Artigos> GuardarProduto(Artigos Produto);

        bool RemoveProduto(string Cod, out string Msg);

        APIResponse<bool> ExistemDocumentosCertificadosArtigo(string Cod);

        List<NamedItem> GetPerfilParaProdutos(List<string> lstDescricao);
    }
}
