/*
 * Gives callers an IDocumentosV3 implementation that forwards every call unchanged to a remote
 * proxy. DocumentosBaseV3 gets the proxy once from WsGerais.GetService using the supplied access
 * data and keeps it for its lifetime. Each method passes its arguments through and returns the
 * proxy's result, including ref and out messages. WsFaturacaoDocumentosV3 only adds storage of
 * that access data. No method checks the proxy for null, so construction must produce one before
 * any call is made.
 */
using Faturacao.ExternalServices.Domain;
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    public class DocumentosBaseV3 : IDocumentosV3
    {
        /// <summary>
        /// Set only in the constructor; every member below uses it directly.
        /// </summary>
        private IDocumentosV3 Service = null;

        public DocumentosBaseV3(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IDocumentosV3>(acesso);
        }

        #region LigaçãoLiquidações

        /// <summary>
        /// Msg is passed by ref, so any message the service writes reaches the caller's variable.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, List<string> LstIdsRecibo)
        {
            return Service.GetLinhasLiquidacoes(ref Msg, LstIdsRecibo);
        }
        public List<LinhasLiquidacao> GetLinhasLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            return Service.GetLinhasLiquidacoesDocumento(ref Msg, LstIdsDocs);
        }
        public List<Domain.DocumentoRecibo> GetLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            return Service.GetLiquidacoesDocumento(ref Msg, LstIdsDocs);
        }

        /// <summary>
        /// Msg is an out parameter here, so the service must assign it and the caller's earlier
        /// value is discarded.
        /// </summary>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(List<string> LstIdsDocs, out string Msg)
        {
            return Service.GetDocsAnuladosOuTerminados(LstIdsDocs, out Msg);
        }

        public bool VerificarSeEstaAProcessarDocumentosVenda(ref string Msg)
        {
            return Service.VerificarSeEstaAProcessarDocumentosVenda(ref Msg);
        }

        public APIResponse<TipoDocNatureza> GravaTipoDocContaCorrente(TipoDocNatureza Dados)
        {
            return Service.GravaTipoDocContaCorrente(Dados);
        }
        #endregion

        /// <summary>
        /// From here on, results come wrapped in APIResponse instead of being reported through a
        /// message parameter.
        /// </summary>
        public APIResponse<List<LinhaPendentes>> GetLinhasForamTranformadas(List<string> LstIdsDoc)
        {
            return Service.GetLinhasForamTranformadas(LstIdsDoc);
        }

        public APIResponse<Dictionary<string, string>> GetMotivosEstorno()
        {
            return Service.GetMotivosEstorno();
        }

        public APIResponse<DeclaracaoRendimentos> GetDeclaracaoRendimentosAnual(DadosFiltro Dados)
        {
            return Service.GetDeclaracaoRendimentosAnual(Dados);
        }

        public APIResponse<ModosPagamento> GravaModoPagamento(ModosPagamento Dados)
        {
            return Service.GravaModoPagamento(Dados);
        }

        public APIResponse<Dictionary<string, string>> GetPaises()
        {
            return Service.GetPaises();
        }

        public APIResponse<List<SeriesDocs>> GetSeriesTesouraria(string tipoDoc)
        {
            return Service.GetSeriesTesouraria(tipoDoc);
        }

        public APIResponse<int> GetCasasDecimaisArredondamento()
        {
            return Service.GetCasasDecimaisArredondamento();
        }

        public APIResponse<Dictionary<string, string>> GetTiposParaDocumentosContaCorrente()
        {
            return Service.GetTiposParaDocumentosContaCorrente();
        }

        public APIResponse<TipoDocNatureza> GetTipoDocContaCorrente(string tipo)
        {
            return Service.GetTipoDocContaCorrente(tipo);
        }

        public APIResponse<string> SaveCredenciasComunicacaoSerie(Credenciais info)
        {
            return Service.SaveCredenciasComunicacaoSerie(info);
        }

        /// <summary>
        /// The user and password travel with the series list on each call; nothing here keeps them.
        /// </summary>
        public APIResponse<List<SeriesDocs>> ComunicarSeries(List<DocSerie> lst, string user, string pass)
        {
            return Service.ComunicarSeries(lst, user, pass);
        }

        /// <summary>
        /// Both dates go to the service as given; no range check happens here.
        /// </summary>
        public APIResponse<List<SeriesDocs>> GetComunicacaoSeries(DateTime datainicio, DateTime datafim)
        {
            return Service.GetComunicacaoSeries(datainicio, datafim);
        }

        public APIResponse<List<DocRequisicoes>> GetRequisicoes(DadosFiltro filtro)
        {
            return Service.GetRequisicoes(filtro);
        }
    }

    public class WsFaturacaoDocumentosV3 : DocumentosBaseV3
    {
        /// <summary>
        /// Keeps the access data that was also passed to the base constructor, which holds only the
        /// proxy built from it.
        /// </summary>
        private AcessoServico DadosAcesso;

        public WsFaturacaoDocumentosV3(AcessoServico DadosAcesso) : base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }
    }
}
