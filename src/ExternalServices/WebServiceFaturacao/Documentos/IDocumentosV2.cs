using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;
using System.IO;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    /// <summary>
    /// Document operations: printing, creation, cancellation, series, SAF-T export and
    /// current-account queries. Most methods report errors through a Msg output instead of
    /// throwing.
    /// </summary>
    public interface IDocumentosV2
    {
        /// <summary>
        /// Imprime documento
        /// </summary>
        byte[] ImprimirDocumentos(Faturacao.ExternalServices.Domain.Documento Doc, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, int IdVia, double taxaEuroMetical, ref string Msg);

        /// <summary>
        /// Prints by document id and type instead of a loaded object; nifEnt selects the entity.
        /// Msg is passed by ref, so callers must initialise it.
        /// </summary>
        byte[] ImprimirDocumentos(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg, string nifEnt);

        /// <summary>
        /// Imprime recibo
        /// </summary>
        /// <param name="Rec"></param>
        /// <param name="A5"></param>
        /// <param name="ComLogotipo"></param>
        /// <param name="IdVia"></param>
        /// <returns></returns>
           byte[] ImprimirRecibo(Faturacao.ExternalServices.Domain.Recibos Rec, bool A5, bool ComLogotipo, int IdVia);

           /// <summary>
           /// Prints a receipt by id and type rather than from a loaded Recibos object.
           /// </summary>
           byte[] ImprimirRecibo(string idDoc, bool A5, bool ComLogotipo, string tipoDoc, int IdVia, string nifEnt);

        /// <summary>
        /// Cria Documento tendo em conta o tipo do documento
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="conIdent"></param>
        /// <returns></returns>
        APIResponse<Faturacao.ExternalServices.Domain.Documento> CriaDocumento(Faturacao.ExternalServices.Domain.Documento Doc, string conIdent, string utilizador);

             /// <summary>
            /// Cria Documento tendo em conta o tipo do documento como Pendente
            /// </summary>
            /// <param name="Doc"></param>
            /// <param name="Msg"></param>
            /// <returns></returns>
            Faturacao.ExternalServices.Domain.Documento CriaPendente(Faturacao.ExternalServices.Domain.Documento Doc, out string Msg);

        
    /// <summary>
    /// Cria Documento tesouraria
    /// </summary>
    /// <param name="Doc"></param>
    /// <returns></returns>
        Faturacao.ExternalServices.Domain.Documento CriaDocumentoTesouraria(Faturacao.ExternalServices.Domain.Documento Doc, out string Msg);

        /// <summary>
        /// Cria recibo pendente ou liquidado, mediante ModoPag
        /// </summary>
        /// <param name="LstDoc"></param>
        /// <param name="ModoPag"></param>
        /// <param name="serie"></param>
        /// <param name="TipoDoc"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
            Faturacao.ExternalServices.Domain.Documento CriaRecibo(List<Faturacao.ExternalServices.Domain.Documento> LstDoc, string ModoPag, string serie, string TipoDoc, out string Msg, string ContaBancaria, DateTime DataDocumento, string utilizador, string Observacoes, string numCheque);

        /// <summary>
        /// Cria SAFT
        /// </summary>
        /// <param name="DataInicial"></param>
        /// <param name="DataFinal"></param>
        /// <param name="Tipo">0- Exportar Tudo; 1- Exportar Vendas; 2- Exportar recibos</param>
        /// <param name="Msg"></param>
        /// <param name="NomeFicheiro"></param>
        /// <returns></returns>
        byte[] CriarSAFT(DateTime DataInicial, DateTime DataFinal, int Tipo, out string Msg, out string NomeFicheiro, bool saftRecibos);

   

        /// <summary>
        /// Verifica quais são os pedidos que nao vão ter processamento
        /// </summary>
        List<Faturacao.ExternalServices.Domain.DocRequestInfo> VerificarPedidos(List<Faturacao.ExternalServices.Domain.GuidPedidos> ListaGuids, bool Mocambique);

        /// <summary>
        /// Prints several sales documents into one byte array; taxaEuroMetical is the euro to
        /// metical rate applied when printing.
        /// </summary>
        byte[] ImprimirListaDocumentosVenda(List<Faturacao.ExternalServices.Domain.Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical);

        /// <summary>
        /// Same as above but returns one stream per document.
        /// </summary>
        List<Stream> ImprimirListaDocumentosVendaS(List<Faturacao.ExternalServices.Domain.Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical);

        /// <summary>
        /// Prints several receipts into one byte array.
        /// </summary>
        byte[] ImprimirListaDocumentosRecibo(List<Faturacao.ExternalServices.Domain.Recibos> LstDocs, int IdVia, bool A5, bool ComLogotipo);

        /// <summary>
        /// Recupera faturas / recibos documento AUL
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        DocumentoLiquidacao RecuperaAUL_FaturaRecibo(DocumentoLiquidacao Doc, out string Msg);


        /// <summary>
        /// Recupera dados do documento (Cliente e Documento)
        /// </summary>
        Documento GetDadosDocumento(string CodTipoDoc, string Serie, int Numero, out string Msg);

        /// <summary>
        /// Carrega informação da conta corrente do cliente (documentos)
        /// </summary>
        /// <param name="NIF"></param>
        List<ExtratoDocumentosContaCorrente> GetExtratoDocumentosContaCorrente(string NIF, DateTime DataInicio, DateTime DataFim, out string Msg, bool ignoraDetalhesLiq, bool incluirProForma);

        /// <summary>
        /// Anula o recibo e todas as liquidacoes associadas
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        bool AnularRecibo(DocumentoLiquidacao Doc, out string Msg);

        /// <summary>
        /// Estorno do recibo (autos Fichas escolares)
        /// </summary>
        /// <param name="Doc"></param>
        /// <returns></returns>
        Faturacao.ExternalServices.Domain.APIResponse<Faturacao.ExternalServices.Domain.Documento> EstornarRecibo(DocumentoLiquidacao Doc);


        /// <summary>
        /// Anula o documento e coloca os estados a Anulado
        /// </summary>
        /// <param name="_idDoc"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        bool AnulaDoc(string _idDoc, out string Msg);

        /// <summary>
        /// Anula nota lançamento
        /// </summary>
        /// <param name="_idDoc"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        bool AnulaNotaLancamento(string _idDoc, out string Msg);


        /// <summary>
        /// Ler todas as linhas dos docs pendentes
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<Faturacao.ExternalServices.Domain.LinhaPendentes> GetLinhasPendentes(out string Msg);

        /// <summary>
        /// Ler todas as linhas docs pendentes por cliente
        /// </summary>
        /// <param name="Nif"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<Faturacao.ExternalServices.Domain.LinhaPendentes> GetLinhasPendentes(string Nif, out string Msg);

        /// <summary>
        /// Carrega as séries dos documentos
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<Faturacao.ExternalServices.Domain.SeriesDocs> GetSeriesTipoDOC(out string Msg);

        /// <summary>
        /// Carrega as séries dos documentos
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<Faturacao.ExternalServices.Domain.SeriesDocs> GetSeriesTipoDOCRE(out string Msg);

        /// <summary>
        /// Linhas de recibos sem valores
        /// </summary>
        /// <param name="DataInicio"></param>
        /// <param name="DataFim"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<LinhasLiq> GetLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, out string Msg);

        /// <summary>
        /// Linhas docs pendentes
        /// </summary>
        /// <param name="DataInicio"></param>
        /// <param name="DataFim"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<Faturacao.ExternalServices.Domain.LinhaPendentes> GetLinhasDocumentos(DateTime DataInicio, DateTime DataFim, out string Msg);

        /// <summary>
        /// Linhas docs pendentes
        /// </summary>
        /// <param name="LstIdsDoc"></param>
        /// <returns></returns>
        APIResponse<List<LinhaPendentes>> GetLinhasDocumentos(List<string> LstIdsDoc);

        /// <summary>
        /// Devolve a data/hora do último documento comunicado à AT
        /// </summary>
        /// <param name="Msg"></param>
        /// <param name="docsSeries"></param>
        /// <param name="tipoDoc"></param>
        /// <returns></returns>
        List<DataUltimoDocumento> DaUltimaDataDocumento(out string Msg, List<Faturacao.ExternalServices.Domain.DocSerie> docsSeries, string tipoDoc);

        /// <summary>
        /// Devolve Lista Docs Anulados
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<EstadoDocumento> GetDocsAnuladosOuTerminados(out string Msg);


        /// <summary>
        /// Carrega natureza dos documentos
        /// </summary>
        /// <returns></returns>
        List<Faturacao.ExternalServices.Domain.TipoDocNatureza> GetNaturezaDocs(out string Msg);

        /// <summary>
        /// Devolve lista de CAE
        /// </summary>
        /// <returns></returns>
        List<string> GetCAE(out string Msg);

        /// <summary>
        /// Verifica e devolve os valores dos docs pendentes ou cobrados mas nao comunicados a at
        /// </summary>
        /// <param name="Ids"></param>
        /// <param name="ForceReload"></param>
        /// <returns></returns>
        List<ValorPendente> ValorPendente(List<string> Ids, bool ForceReload, out string Msg);

        /// <summary>
        /// Devolve documentos pendentes para multas
        /// </summary>
        /// <param name="di"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        List<DocumentosPendentes> GetDocumentosPendentesParaMultas(DateTime? di, DateTime? df);

        /// <summary>
        /// Retorna listagem de forma de pagamento
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<ModosPagamento> GetModosPagamento(ref string Msg);

        /// <summary>
        /// Retorna listagem de Códigos de iva
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<CodigosIVA> GetCodigosIVA(ref string Msg);

        /// <summary>
        /// Bank accounts available for payments; problems reported through Msg.
        /// </summary>
        List<ContasBancarias> GetContasBancarias(ref string Msg);


        /// <summary>
        /// Obtem os documentos da base de dados
        /// </summary>
        /// <param name="Msg"></param>
        /// <param name="Filtro"></param>
        /// <returns></returns>
        List<DocumentosHistorico> GetDocumentosHistorico(ref string Msg, DadosFiltro Filtro);

        /// <summary>
        /// Structured current-account data selected by the same filter as the document history.
        /// </summary>
        List<ContaCorrenteEstruturadaV2> GetContaCorrente(ref string Msg, DadosFiltro Filtro);
        /// <summary>
        /// Obtem as liquidacoes todas
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<Liquidacao> GetLiquidacoes(ref string Msg);


        /// <summary>
        /// Devolve liquidações de uma entidade
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        List<Liquidacao> GetLiquidacoes(ref string Msg, string CodEntidade);


        /// <summary>
        /// Settlement lines for every entity; the overload below restricts to one entity code.
        /// </summary>
        List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg);


        List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, string CodEntidade);

        /// <summary>
        /// Documents for agendas within the given school year.
        /// </summary>
        List<DocumentosHistorico> GetListaDocumentosAgendas(ref string Msg, int AnoLetivo);

        /// <summary>
        /// Saves a sales document series and returns it as stored; the next two do the same for
        /// receipt and pending series.
        /// </summary>
        SeriesDocs GravaSerieDocumentoVenda(out string Msg,SeriesDocs InfoSerie);

        SeriesDocs GravaSerieDocumentoRecibo(out string Msg, SeriesDocs InfoSerie);
        
        SeriesDocs GravaSerieDocumentoPendente(out string Msg, SeriesDocs InfoSerie);

        /// <summary>
        /// Remover dataexportacaoSAFT caso tenha sido exportado a data
        /// </summary>
        /// <param name="IdDoc"></param>
        APIResponse<bool> DocumentoExportadoSAFT(string IdDoc);

        /// <summary>
        /// Verifica último documento emitido
        /// </summary>
        /// <param name="TipoDoc"></param>
        APIResponse<string> DataTipoDocumentoAUL(string TipoDoc);

        /// <summary>
        /// Grava cae
        /// </summary>
        /// <param name="dados"></param>
        APIResponse<InfoCAE> GravaCAE(InfoCAE dados);
    }
}
