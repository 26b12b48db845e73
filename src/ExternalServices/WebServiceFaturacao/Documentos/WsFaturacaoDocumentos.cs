/*
 * Exposes the IDocumentosV2 contract through a class that holds one proxy from WsGerais.GetService
 * for the given access data. Every method forwards its arguments unchanged to that proxy and
 * returns its result as is. Nothing is validated, cached or converted here, so all document
 * creation, printing, cancellation and lookup behaviour comes from the proxy. Error text reaches
 * callers in three ways kept from the contract: out strings, ref strings, or an APIResponse
 * wrapper. WsFaturacaoDocumentosV2 only adds a private copy of the access data on top of this
 * forwarding.
 */
using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using System.IO;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    public class DocumentosBaseV2 : IDocumentosV2
    {
        /// <summary>
        /// Assigned once in the constructor; every method dereferences it without a null check, so
        /// each call relies on that assignment.
        /// </summary>
        private IDocumentosV2 Service = null;

        /// <summary>
        /// The access data is handed to WsGerais.GetService and not stored by this class, so using
        /// a different access needs a new instance.
        /// </summary>
        public DocumentosBaseV2(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IDocumentosV2>(acesso);
        }

        /// <summary>
        /// This overload takes the whole Documento, while the next one takes an id and type. Msg is
        /// ref, so the caller must assign it before calling and reads back whatever the service
        /// leaves in it.
        /// </summary>
        public byte[] ImprimirDocumentos(Documento Doc, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            return Service.ImprimirDocumentos(Doc, A5, ComLogotipo, IBAN, cnnIdent, IdVia, taxaEuroMetical, ref Msg);
        }

        /// <summary>
        /// The nifEnt default of empty string applies only when the call is bound to this class. C#
        /// fills optional arguments from the compile-time type, so a call made through
        /// IDocumentosV2 uses the interface's default instead.
        /// </summary>
        public byte[] ImprimirDocumentos(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg, string nifEnt = "")
        {
            return Service.ImprimirDocumentos(idDocumento, tipoDocumento, A5, ComLogotipo, IBAN, connIdent, IdVia, taxaEuroMetical, ref Msg, nifEnt);
        }

        public byte[] ImprimirRecibo(Domain.Recibos Rec, bool A5, bool ComLogotipo, int IdVia)
        {
            return Service.ImprimirRecibo(Rec, A5, ComLogotipo, IdVia);
        }

        /// <summary>
        /// The same optional-argument rule holds for nifEnt here; note that tipoDoc comes after the
        /// two flags, unlike the id-based ImprimirDocumentos.
        /// </summary>
        public byte[] ImprimirRecibo(string idDoc, bool A5, bool ComLogotipo, string tipoDoc, int IdVia, string nifEnt = "")
        {
            return Service.ImprimirRecibo(idDoc, A5, ComLogotipo, tipoDoc, IdVia, nifEnt);
        }

        /// <summary>
        /// The result comes wrapped in APIResponse, whereas CriaPendente and
        /// CriaDocumentoTesouraria return the document with an out message.
        /// </summary>
        public APIResponse<Documento> CriaDocumento(Documento Doc, string conIdent, string utilizador)
        {
            return Service.CriaDocumento(Doc, conIdent, utilizador);
        }

        public Documento CriaPendente(Documento Doc, out string Msg)
        {
            return Service.CriaPendente(Doc, out Msg);
        }

        public Documento CriaDocumentoTesouraria(Documento Doc, out string Msg)
        {
            return Service.CriaDocumentoTesouraria(Doc, out Msg);
        }

        /// <summary>
        /// out Msg sits between TipoDoc and ContaBancaria to match the contract; the parameter
        /// order must stay identical for this to implement the interface.
        /// </summary>
        public Documento CriaRecibo(List<Documento> LstDoc, string ModoPag, string serie, string TipoDoc, out string Msg, string ContaBancaria, DateTime DataDocumento, string utilizador, string Observacoes, string numCheque)
        {
            return Service.CriaRecibo(LstDoc, ModoPag, serie, TipoDoc, out Msg, ContaBancaria, DataDocumento, utilizador, Observacoes, numCheque);
        }

        /// <summary>
        /// Besides the returned bytes, two out values come back, Msg and NomeFicheiro, each holding
        /// whatever the service assigns.
        /// </summary>
        public byte[] CriarSAFT(DateTime DataInicial, DateTime DataFinal, int Tipo, out string Msg, out string NomeFicheiro, bool saftRecibos)
        {
            return Service.CriarSAFT(DataInicial, DataFinal, Tipo, out Msg, out NomeFicheiro, saftRecibos);
        }

        public List<DocRequestInfo> VerificarPedidos(List<GuidPedidos> ListaGuids, bool Mocambique)
        {
            return Service.VerificarPedidos(ListaGuids, Mocambique);
        }

        public byte[] ImprimirListaDocumentosVenda(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            return Service.ImprimirListaDocumentosVenda(LstDocs, IdVia, A5, ComLogotipo, IBAN, cnnIdent, txaEuroMetical);
        }

        /// <summary>
        /// Same inputs as ImprimirListaDocumentosVenda, but the result is a list of streams instead
        /// of one byte array; this class neither reads nor disposes them.
        /// </summary>
        public List<Stream> ImprimirListaDocumentosVendaS(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            return Service.ImprimirListaDocumentosVendaS(LstDocs, IdVia, A5, ComLogotipo, IBAN, cnnIdent, txaEuroMetical);
        }

        public byte[] ImprimirListaDocumentosRecibo(List<Domain.Recibos> LstDocs, int IdVia, bool A5, bool ComLogotipo)
        {
            return Service.ImprimirListaDocumentosRecibo(LstDocs, IdVia, A5, ComLogotipo);
        }

        public DocumentoLiquidacao RecuperaAUL_FaturaRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            return Service.RecuperaAUL_FaturaRecibo(Doc, out Msg);
        }

        public Documento GetDadosDocumento(string CodTipoDoc, string Serie, int Numero, out string Msg)
        {
            return Service.GetDadosDocumento(CodTipoDoc, Serie, Numero, out Msg);
        }

        public List<ExtratoDocumentosContaCorrente> GetExtratoDocumentosContaCorrente(string NIF, DateTime DataInicio, DateTime DataFim, out string Msg, bool ignoraDetalhesLiq, bool incluirProForma = false)
        {
            return Service.GetExtratoDocumentosContaCorrente(NIF, DataInicio, DataFim, out Msg, ignoraDetalhesLiq, incluirProForma);
        }

        public bool AnularRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            return Service.AnularRecibo(Doc, out Msg);
        }

        public APIResponse<Documento> EstornarRecibo(DocumentoLiquidacao Doc)
        {
            return Service.EstornarRecibo(Doc);
        }

        public bool AnulaDoc(string _idDoc, out string Msg)
        {
            return Service.AnulaDoc(_idDoc, out Msg);
        }

        public bool AnulaNotaLancamento(string _idDoc, out string Msg)
        {
            return Service.AnulaNotaLancamento(_idDoc, out Msg);
        }

        public List<LinhaPendentes> GetLinhasPendentes(out string Msg)
        {
            return Service.GetLinhasPendentes(out Msg);
        }

        public List<LinhaPendentes> GetLinhasPendentes(string Nif, out string Msg)
        {
            return Service.GetLinhasPendentes(Nif, out Msg);
        }

        public List<SeriesDocs> GetSeriesTipoDOC(out string Msg)
        {
            return Service.GetSeriesTipoDOC(out Msg);
        }

        public List<SeriesDocs> GetSeriesTipoDOCRE(out string Msg)
        {
            return Service.GetSeriesTipoDOCRE(out Msg);
        }

        public List<LinhasLiq> GetLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            return Service.GetLinhasRecibosSemValores(DataInicio, DataFim, out Msg);
        }

        public List<LinhaPendentes> GetLinhasDocumentos(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            return Service.GetLinhasDocumentos(DataInicio,DataFim,out Msg);
        }

        /// <summary>
        /// Overload chosen by argument type: a date range with out Msg above, or a list of document
        /// ids here, whose result comes in an APIResponse.
        /// </summary>
        public APIResponse<List<LinhaPendentes>> GetLinhasDocumentos(List<string> LstIdsDoc)
        {
            return Service.GetLinhasDocumentos(LstIdsDoc);
        }
        public List<DataUltimoDocumento> DaUltimaDataDocumento(out string Msg, List<DocSerie> docsSeries, string tipoDoc)
        {
            return Service.DaUltimaDataDocumento(out Msg, docsSeries, tipoDoc);
        }

        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(out string Msg)
        {
            return Service.GetDocsAnuladosOuTerminados(out Msg);
        }

        public List<TipoDocNatureza> GetNaturezaDocs(out string Msg)
        {
            return Service.GetNaturezaDocs(out Msg);
        }

        public List<string> GetCAE(out string Msg)
        {
            return Service.GetCAE(out Msg);
        }

        public List<ValorPendente> ValorPendente(List<string> Ids, bool ForceReload, out string Msg)
        {
            return Service.ValorPendente(Ids, ForceReload, out Msg);
        }

        /// <summary>
        /// A null di or df is forwarded as null; no default range is filled in here.
        /// </summary>
        public List<DocumentosPendentes> GetDocumentosPendentesParaMultas(DateTime? di, DateTime? df)
        {
            return Service.GetDocumentosPendentesParaMultas(di, df);
        }

        /// <summary>
        /// From here on, Msg is ref instead of out, so C# requires the caller's variable to be
        /// definitely assigned before the call.
        /// </summary>
        public List<ModosPagamento> GetModosPagamento(ref string Msg)
        {
            return Service.GetModosPagamento(ref Msg);
        }

        public List<CodigosIVA> GetCodigosIVA(ref string Msg)
        {
            return Service.GetCodigosIVA(ref Msg);
        }

        public List<ContasBancarias> GetContasBancarias(ref string Msg)
        {
            return Service.GetContasBancarias(ref Msg);
        }

        public List<DocumentosHistorico> GetDocumentosHistorico(ref string Msg, DadosFiltro Filtro)
        {
            return Service.GetDocumentosHistorico(ref Msg,Filtro);
        }

        public List<ContaCorrenteEstruturadaV2> GetContaCorrente(ref string Msg, DadosFiltro Filtro)
        {
            return Service.GetContaCorrente(ref Msg,Filtro);
        }

        public List<Liquidacao> GetLiquidacoes(ref string Msg)
        {
            return Service.GetLiquidacoes(ref Msg);
        }

        /// <summary>
        /// The overload with CodEntidade passes the entity code on; the one above sends none.
        /// </summary>
        public List<Liquidacao> GetLiquidacoes(ref string Msg, string CodEntidade)
        {
            return Service.GetLiquidacoes(ref Msg, CodEntidade);            
        }

        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg)
        {
            return Service.GetLinhasLiquidacoes(ref Msg);
        }

        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, string CodEntidade)
        {
            return Service.GetLinhasLiquidacoes(ref Msg, CodEntidade);
        }

        public List<DocumentosHistorico> GetListaDocumentosAgendas(ref string Msg, int AnoLetivo)
        {
            return Service.GetListaDocumentosAgendas(ref Msg, AnoLetivo);
        }

        /// <summary>
        /// Each of the three save methods reaches a different contract method and returns the
        /// SeriesDocs the service gives back, rather than echoing InfoSerie.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoVenda(out string Msg, SeriesDocs InfoSerie)
        {
            return Service.GravaSerieDocumentoVenda(out Msg, InfoSerie);
        }

        public SeriesDocs GravaSerieDocumentoRecibo(out string Msg, SeriesDocs InfoSerie)
        {
            return Service.GravaSerieDocumentoRecibo(out Msg, InfoSerie);
        }

        public SeriesDocs GravaSerieDocumentoPendente(out string Msg, SeriesDocs InfoSerie)
        {
            return Service.GravaSerieDocumentoPendente(out Msg, InfoSerie);
        }

        public APIResponse<bool> DocumentoExportadoSAFT(string IdDoc)
        {
            return Service.DocumentoExportadoSAFT(IdDoc);
        }

        public APIResponse<string> DataTipoDocumentoAUL(string TipoDoc)
        {
            return Service.DataTipoDocumentoAUL(TipoDoc);
        }

        public APIResponse<InfoCAE> GravaCAE(InfoCAE dados)
        {
            return Service.GravaCAE(dados);
        }
    }

    /// <summary>
    /// Adds no methods; all calls go through the inherited forwarders.
    /// </summary>
    public class WsFaturacaoDocumentosV2: DocumentosBaseV2
    {
        /// <summary>
        /// Private copy of the access data, kept because the base class stores only the proxy.
        /// </summary>
        private AcessoServico DadosAcesso;
        
        public WsFaturacaoDocumentosV2(AcessoServico DadosAcesso): base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

    }
}
