/*
 * A contract for the billing web service's settlement, document-state, current-account,
 * payment-mode and series-communication calls. WsGerais.GetService returns a SIGE or ERP
 * implementation, depending on the company. Older members report errors through a Msg parameter,
 * newer ones through APIResponse.
 */
using Faturacao.ExternalServices.Domain;
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    /// <summary>
    /// Settlements, document states, current-account document types, payment modes, countries and
    /// series communication of the billing web service.
    /// </summary>
    public interface IDocumentosV3
    {
        /// <summary>
        /// The settlement lines are looked up by receipt ids, while the next member looks them up
        /// by the ids of the settled documents.
        /// </summary>
        List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, List<string> LstIdsRecibo);

        List<LinhasLiquidacao> GetLinhasLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs);

        List<DocumentoRecibo> GetLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs);

        /// <summary>
        /// Here Msg is an out parameter, unlike the ref Msg of the members above.
        /// </summary>
        List<EstadoDocumento> GetDocsAnuladosOuTerminados(List<string> LstIdsDocs, out string Msg);

        bool VerificarSeEstaAProcessarDocumentosVenda(ref string Msg);

        APIResponse<TipoDocNatureza> GravaTipoDocContaCorrente(TipoDocNatureza Dados);

        APIResponse<List<LinhaPendentes>> GetLinhasForamTranformadas(List<string> LstIdsDoc);

        APIResponse<Dictionary<string, string>> GetMotivosEstorno();

        APIResponse<DeclaracaoRendimentos> GetDeclaracaoRendimentosAnual(DadosFiltro Dados);

        APIResponse<ModosPagamento> GravaModoPagamento(ModosPagamento Dados);

        APIResponse<Dictionary<string, string>> GetPaises();

        APIResponse<List<SeriesDocs>> GetSeriesTesouraria(string tipoDoc);

        APIResponse<int> GetCasasDecimaisArredondamento();

        APIResponse<Dictionary<string, string>> GetTiposParaDocumentosContaCorrente();

        APIResponse<TipoDocNatureza> GetTipoDocContaCorrente(string tipo);

        APIResponse<string> SaveCredenciasComunicacaoSerie(Credenciais info);

        /// <summary>
        /// The credentials are given on each call, separately from those stored by
        /// SaveCredenciasComunicacaoSerie.
        /// </summary>
        APIResponse<List<SeriesDocs>> ComunicarSeries(List<DocSerie> lst, string user, string pass);

        APIResponse<List<SeriesDocs>> GetComunicacaoSeries(DateTime datainicio, DateTime datafim);

        APIResponse<List<DocRequisicoes>> GetRequisicoes(DadosFiltro filtro);
    }
}
