/*
 * Implements IProdutos by passing every call unchanged to a remote IProdutos, obtained once from
 * WsGerais.GetService with the given access data. Results, out messages and APIResponse values
 * come straight from that service. This class adds no checks or caching of its own.
 */
using Faturacao.ExternalServices.Domain;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Produtos
{
    public class ProdutosBase : IProdutos
    {
        /// <summary>
        /// Set only in the constructor; every method dereferences it, so a null from GetService
        /// surfaces on the first call.
        /// </summary>
        IProdutos Service = null;

        public ProdutosBase(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IProdutos>(acesso);
        }

        public List<Artigos> GetProdutosListaIds(List<string> Lids, out string Msg)
        {
            return Service.GetProdutosListaIds(Lids, out Msg);
        }

        public List<ArtigoExterno> GetLstProdutos(out string Msg)
        {
            return Service.GetLstProdutos(out Msg);
        }

        public List<Artigos> GetProdutos(out string Msg)
        {
            return Service.GetProdutos(out Msg);
        }

        public Artigos GetProduto(string Cod, out string Msg)
        {
            return Service.GetProduto(Cod, out Msg);
        }

        public APIResponse<Artigos> GuardarProduto(Artigos Produto)
        {
            return Service.GuardarProduto(Produto);
        }

        public bool RemoveProduto(string Cod, out string Msg)
        {
            return Service.RemoveProduto(Cod, out Msg);
        }

        public APIResponse<bool> ExistemDocumentosCertificadosArtigo(string Cod)
        {
            return Service.ExistemDocumentosCertificadosArtigo(Cod);
        }

        public List<NamedItem> GetPerfilParaProdutos(List<string> lstDescricao)
        {
            return Service.GetPerfilParaProdutos(lstDescricao);
        }
        
    }
}
