/*
 * Loads products from the database and sends each one to an external invoicing web service,
 * collecting failure messages. The constructor reads the access settings with key 1 and uses an
 * empty settings object when none exist. Those settings configure the web service client used for
 * every send. The parameterless send loads the products first and then passes them to the list
 * overload.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using Faturacao.API.V1;
using ServiceStack.Text;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.Services
{
    public class ProdutosService
    {
        ArtigosServicos ApiProdutos;
        AcessoAoServico ApiAcesso;
        AcessoServico DadosAcesso;

        /// <param name="CnnIdent">Connection String</param>
        public ProdutosService(string CnnIdent)
        {
            ApiProdutos = new ArtigosServicos(CnnIdent);
            ApiAcesso = new AcessoAoServico(CnnIdent);

            // A null result is replaced below, so later code never dereferences null settings.
            DadosAcesso = ApiAcesso.Get(1);

            if (DadosAcesso == null)
                DadosAcesso = new AcessoServico(0, "", "", "", false, false); 

            // Guarantees a non-null URL for the web service client, even when the stored settings
            // omit it.
            if (DadosAcesso.WsUrl == null) DadosAcesso.WsUrl = "";
        }

       
        /// <summary>
        /// Obter Produtos da base de dados
        /// </summary>
        /// <returns>Lista de Produtos</returns>
        public List<Artigos> GetProdutos()
        {            
            return ApiProdutos.Get(false);           
        }

        /// <summary>
        /// Cria/Edita produtos no primavera
        /// </summary>
        public List<string> CriaProdutosNoPrimavera()
        {
            var produtos = GetProdutos();
            return this.CriaProdutosNoPrimavera(produtos);
        }

        /// <summary>
        /// Cria/Edita produtos no primavera
        /// </summary>
        public List<string> CriaProdutosNoPrimavera(List<Artigos> LstProdutos)
        {
            List<string> _Mensagens = new List<string>();

            try
            {
                ExternalServices.WebServiceFaturacao.Produtos.WsFaturacaoProdutos ws = new ExternalServices.WebServiceFaturacao.Produtos.WsFaturacaoProdutos(DadosAcesso); 
                ExternalServices.Domain.APIResponse<Artigos> Resposta;
                foreach (Artigos _artigo in LstProdutos)
                {                    
                    // Each product is sent separately; a failed response adds its message and the
                    // loop continues with the next product.
                    Resposta = ws.GuardarProduto(_artigo);

                    if (!Resposta.Success)
                        _Mensagens.Add(Resposta.Message);
                }
            }
            catch (Exception)
            {
                // Any exception stops the loop, and a single generic message is added pointing to
                // the external services settings. Products already sent before the exception are
                // not rolled back here.
                _Mensagens.Add("Não foi possivel guardar o produto. Verifique se as definições estão correctas em Diversos->Faturação->Serviços Externos");
            }
            // An empty list means no failure was reported, which includes the case of an empty
            // input list.
            return _Mensagens;
        }
    }              
}
