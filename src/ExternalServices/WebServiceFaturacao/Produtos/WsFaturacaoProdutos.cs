/*
 * Product service client that hands its access data to ProdutosBase and also keeps its own
 * reference to it.
 */
using InovarMais.Core;
using RestSharp;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Produtos
{
    public class WsFaturacaoProdutos : ProdutosBase
    {
        AcessoServico DadosAcesso;
        public WsFaturacaoProdutos(AcessoServico DadosAcesso)
            : base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }
    }
}
