/*
 * Calls a remote invoicing web service's REST endpoints for sales documents, receipts, pending
 * documents, SAF-T export and reference lists, using RestSharp with HTTP Basic authentication
 * built from the instance's access data. Most methods follow one shape: check the access data,
 * build a request under the service's base URL, execute it, and turn a non-OK status, an
 * unreadable body or the body's Message into the return value and the Msg parameter. Printing
 * picks an endpoint from the document type's configuration and can add local database data such as
 * Multibanco references, dedicated IBANs, direct-debit mandates and process numbers. A static
 * cache of pending amounts, guarded by a lock and keyed by URL, NIF and document id, is filled by
 * ValorPendente and cleared by the calls that create, cancel or reverse receipts or cancel
 * documents. Several print calls ask GeraisService to recycle the service's application pool when
 * the server gives no answer.
 */
using Faturacao.DBASE;
using Faturacao.ExternalServices.Multibanco;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Services_DBASE = Faturacao.DBASE;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class DocumentosServiceV2 : IDocumentosV2
    {
        /// <summary>
        /// Access data given to the constructor. Each request uses its WsUrl as the base address
        /// and its Nif and Secret as the Basic authentication user and password. Its document-type
        /// lists (TipoDocs, TipoDocsCC and the GetTiposDoc helpers) decide which endpoint a
        /// document goes to and which extra data is added.
        /// </summary>
        private AcessoServico DadosAcesso;

        /// <summary>
        /// This cache of pending amounts is static, so every instance shares it; its keys include
        /// the access data, and every access is made under LockValorPendente.
        /// </summary>
        private static Dictionary<string, ValorPendente> DicIdDocValorPendente;

        /// <summary>
        /// One lock object shared by all instances. LimpaCacheValorPendente and both dictionary
        /// sections of ValorPendente take it, so a clear cannot interleave with a lookup or an
        /// insert.
        /// </summary>
        private static readonly object LockValorPendente = new object();

        /// <summary>
        /// Empties and drops the shared pending-amount cache for every access data, not only this
        /// instance's; the next non-forced ValorPendente call recreates the dictionary. CriaRecibo,
        /// AnularRecibo, EstornarRecibo and AnulaDoc call it before their request, so pending
        /// amounts read afterwards come from the service again.
        /// </summary>
        private static void LimpaCacheValorPendente()
        {
            lock (LockValorPendente)
            {
                if (DicIdDocValorPendente != null)
                {
                    DicIdDocValorPendente.Clear();
                    // Setting the field to null, not just clearing it, also means a ValorPendente
                    // call that is already waiting on the network stores nothing when its reply
                    // arrives, because the store step only writes into a non-null dictionary.
                    DicIdDocValorPendente = null;
                }
            }
        }

        /// <summary>
        /// Builds the cache key as WsUrl, Nif and document id joined by "|"; WsUrl "u", Nif "n" and
        /// id "d" give "u|n|d". Including URL and NIF keeps entries of different access data apart
        /// in the shared static dictionary, whose comparer also ignores case.
        /// </summary>
        private string ChaveCache(string idDoc)
        {
            return DadosAcesso.WsUrl + "|" + DadosAcesso.Nif + "|" + idDoc;
        }

        /// <summary>
        /// True only when the given NIF equals the single literal value tested here. The result
        /// sends printing to the POST-based "imprimir" endpoint and, after document creation, sends
        /// reference generation to IFTHENHELPER.GeraReferenciaMZ instead of the configured
        /// Multibanco service.
        /// </summary>
        private bool ISMZ(string nif)
        {
            return nif == "600063500";
        }

        /// <summary>
        /// Keeps the access data as given, without validation; the methods that talk to the service
        /// mostly check it themselves with Helpers.Utils.TemDadosAcesso before building a request.
        /// </summary>
        public DocumentosServiceV2(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        /// <summary>
        /// Convenience overload that takes id and type from the document, and the NIF used for the
        /// process-number lookup from Cliente.NIFFaturacao, using "" when Cliente is null, then
        /// delegates to the string-based overload.
        /// </summary>
        public byte[] ImprimirDocumentos(Documento Doc, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            var nif = Doc.Cliente != null ? Doc.Cliente.NIFFaturacao : "";
            return ImprimirDocumentos(Doc.IDdoc, Doc.TipoDocumento, A5, ComLogotipo, IBAN, cnnIdent, IdVia, taxaEuroMetical, ref Msg, nif);
        }

        /// <summary>
        /// Returns the printed document as bytes, or null with Msg set. Access data whose WsUrl
        /// starts with a fixed prefix go to ImprimirDocumentosV2. The rest are routed by type:
        /// receipt-like types to ImprimirRecibo, invoice-receipts to "FaturaRecibo", internal,
        /// advance and excess-value types to "Pendentes". Other documents go either to the POST
        /// "imprimir" endpoint or to a GET by id, which can be rewritten to a path carrying a
        /// Multibanco entity and reference.
        /// </summary>
        public byte[] ImprimirDocumentos(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg, string nifEnt)
        {
            // The prefix test is case-sensitive and runs before the access-data check, so WsUrl
            // must not be null at this point. A matching URL hands every argument to the V2 path
            // unchanged.
            bool api = DadosAcesso.WsUrl.StartsWith("https://faturacao.milalia.example/portugal");

            if (api == true)
            {
                return ImprimirDocumentosV2(idDocumento, tipoDocumento, A5, ComLogotipo, IBAN, connIdent, IdVia, taxaEuroMetical, ref Msg, nifEnt);
            }

            // Msg starts empty, so a successful receipt print returns bytes with Msg "".
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            // With dedicated IBANs enabled, the IBAN argument is replaced by the one stored for
            // this document when the lookup finds it; otherwise the caller's IBAN is kept. The
            // lookup takes a list, so a one-element list is passed.
            if (DadosAcesso.UtilizaIBANdedicado)
            {
                Services.FaturacaoService fs = new Services.FaturacaoService();
                var dicIBAN = fs.GetDicIdDocumento_IBANDedicado(DadosAcesso, new List<string>() { idDocumento });
                if (dicIBAN.ContainsKey(idDocumento))
                {
                    IBAN = dicIBAN[idDocumento];
                }
            }

            // Set of type codes printed through the "Pendentes" endpoint: internal document types
            // plus the Adiantamento and ValorExcesso types, merged with UnionWith so a code
            // present in both counts once.
            var listaTiposDocs = DadosAcesso.GetTiposDocInternos();
            listaTiposDocs.UnionWith(DadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Adiantamento, TipoDoc.ValorExcesso }));
            // Types printed as receipts by ImprimirRecibo: Recibo, AutoLiquidacao,
            // PagamentoCliente, RegularizacaoContaCorrente and RegularizacaoAdiantamento. This
            // test runs before the invoice-receipt and pending tests, so a code configured in more
            // than one group prints as a receipt.
            var tiposDocApp = DadosAcesso.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Recibo || x.TipoIdent == TipoDoc.AutoLiquidacao || x.TipoIdent == TipoDoc.PagamentoCliente || x.TipoIdent == TipoDoc.RegularizacaoContaCorrente || x.TipoIdent == TipoDoc.RegularizacaoAdiantamento);

            var lstTiposRec = tiposDocApp.Select(x => x.CodTipoDoc).ToList();
            if (lstTiposRec.Contains(tipoDocumento))
            {
                // Receipts use their own endpoint and headers. ImprimirRecibo keeps its message
                // internally, so a failed receipt print returns null here with Msg still "".
                return ImprimirRecibo(idDocumento, A5, ComLogotipo, tipoDocumento, IdVia, nifEnt);
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var tempUrlImprimir = "api/Primavera/Documentosv2/";
            // Print size flag sent to the service as an integer: A5 true gives 1, false gives 0.
            var _conversao = 0;

            if (A5) _conversao = 1;

            Dictionary<string, string> _headers = new Dictionary<string, string>();
            _headers.Add("Via", IdVia.ToString());
            _headers.Add("A5", _conversao.ToString());
            _headers.Add("ComLogotipo", ComLogotipo.ToString());
            _headers.Add("IBAN", IBAN);
            var tmpValorMulB = "";
            var tmpValorMulE = "";

            var pendente = false;
            //vai buscar o tipo de fatura caso seja fatura recibo
            var tipoFR = DadosAcesso.TipoDocs.Find(x => x.CodTipoDoc == tipoDocumento);
            var isFR = false;
            if (tipoFR != null)
            {
                if (tipoFR.TipoIdent == TipoDoc.FaturaRecibo)
                {
                    isFR = true;
                }
            }

            // The path is chosen in this order: invoice-receipt, then pending types, then the
            // generic branch, and each path ends with the id plus "/". For id "X" the
            // invoice-receipt path is "Documentosv2/FaturaRecibo/X/" under the base.
            if (isFR)
            {
                tempUrlImprimir += "FaturaRecibo/" + idDocumento + "/";
            }
            else if (listaTiposDocs.Contains(tipoDocumento))
            {
                tempUrlImprimir += "Pendentes/" + idDocumento + "/";
                // Marks a pending document so the process number below comes from
                // GetNumeroProcessoAlunoDocsCC instead of GetNumeroProcessoAlunoVendas.
                pendente = true;
            }
            else
            {
                // ISMZ is tested against the access data's NIF, not the document's client, so
                // every generic document of that access data takes the POST branch below.
                var isMZ = ISMZ(DadosAcesso.Nif);
                tempUrlImprimir += idDocumento + "/";

                // For this NIF the print is sent as a JSON POST built from ConfigPrintHelper and
                // returns here, skipping the GET request, headers and process number further down.
                // The stored Multibanco reference and its two amounts go in the body.
                if (isMZ)
                {
                    Services_DBASE.ReferenciasDocService rs = new Services_DBASE.ReferenciasDocService();
                    var tmprefMb = rs.DaInfoReferenciaMBDoDocumento(idDocumento);

                    // Replaces the whole path, dropping the id appended just above; the id travels
                    // in the body as IDDoc instead.
                    tempUrlImprimir = "api/Primavera/Documentosv2/imprimir/";

                    // These defaults, amounts 0 and reference "", are what the body carries when
                    // no reference is stored for the document or its amounts have no value.
                    decimal valorTotalRef2 = 0;
                    decimal valorTotalRef1 = 0;
                    var referenciaMB = "";

                    if (tmprefMb != null)
                    {
                        referenciaMB = tmprefMb.ReferenciaGerada;

                        if (tmprefMb.ValorTotalReferenciaGerada.HasValue) valorTotalRef1 = tmprefMb.ValorTotalReferenciaGerada.Value;
                        if (tmprefMb.ValorTotalReferenciaGeradaAuxUm.HasValue) valorTotalRef2 = tmprefMb.ValorTotalReferenciaGeradaAuxUm.Value;
                    }

                    var notaPag = false;

                    DBASE.Services.Documentos.DocumentosVendaService dvs = new DBASE.Services.Documentos.DocumentosVendaService();
                    var dv = dvs.GetDocumento(idDocumento);
                    if (dv != null)
                    {
                        notaPag = dv.NotaPagamento;
                    }

                    // A sale marked as a payment note prints without the Multibanco reference,
                    // while both amounts are still sent. If the sale is not found, notaPag stays
                    // false and the reference is kept.
                    if (notaPag == true)
                    {
                        referenciaMB = "";
                    }

                    // cambioeurometical takes taxaEuroMetical cast from double to decimal; the
                    // cast throws OverflowException for NaN, infinity or values outside decimal's
                    // range. referencia2 is always "" in this body.
                    var valores = new ConfigPrintHelper
                    {
                        A5 = _conversao == 1,
                        cambioeurometical = (decimal)taxaEuroMetical,
                        ComLogotipo = ComLogotipo,
                        IBAN = IBAN,
                        IDDoc = idDocumento,
                        referencia1 = referenciaMB,
                        referencia2 = "",
                        valor1 = valorTotalRef1,
                        valor2 = valorTotalRef2,
                        Via = IdVia
                    };

                    // Post returns null on no answer, a timeout, 524 or any other non-OK status,
                    // which is reported as "Erro ao Processar Pedido"; a reply whose Dados is null
                    // reports the service's Message instead.
                    var response = Post(valores, tempUrlImprimir);
                    if (response == null || response.Dados == null)
                    {
                        Msg = response == null ? "Erro ao Processar Pedido" : response.Message;
                        return null;
                    }
                    return response.Dados.ToArray();
                }
                else
                {
                    // Multibanco handling only runs when a Multibanco service is configured;
                    // without one the path stays the plain id path.
                    var rs = new DBASE.Services.Multibanco.ConfigMultibancoService();
                    IReferenciasMultibanco rm = rs.GetService();
                    if (rm != null)
                    {
                        //ir buscar o mandato ativo do cliente
                        //Mandatos
                        var ages = new DBASE.Services.Agendas.AgendaService();
                        // The document's responsible decides between direct debit and Multibanco.
                        // An active mandate for the responsible's NIF is kept only when PagtmoDD
                        // is null or true; a kept mandate leaves the plain id path. Example:
                        // mandate found and PagtmoDD false gives ativarDD false, the mandate is
                        // dropped and the Multibanco path is tried.
                        var resp = ages.GeResponsavelDoDocumento(idDocumento);

                        // mandativoAux stays null when there is no responsible, the responsible
                        // has no NIF, or no active mandate comes back; each of these leads to the
                        // Multibanco branch.
                        Mandatos mandativoAux = null;
                        if (resp != null)
                        {
                            if (!String.IsNullOrEmpty(resp.Nif))
                            {
                                // MandatosCliente is built with the caller's connection
                                // identifier; GetNIFAtivo yields either a mandate or null, and
                                // both cases are handled below.
                                var mc = new API.V2.MandatosCliente(connIdent);
                                mandativoAux = mc.GetNIFAtivo(resp.Nif);
                                bool ativarDD = false;

                                if (mandativoAux != null)
                                {
                                    if (resp.PagtmoDD == null)
                                    {
                                        //se não tiver info, ativa
                                        ativarDD = true;
                                    }
                                    else
                                    {
                                        if (resp.PagtmoDD == true)
                                        {
                                            ativarDD = true;
                                        }

                                    }
                                }

                                //Caso a escola não registe débito direto ou o cliente não tenha ativo, utilizar o método por referência
                                if (ativarDD == false)
                                {
                                    mandativoAux = null;
                                }

                            }
                        }

                        // Without a usable mandate, the entity comes from the configured service
                        // and is replaced by the entity stored with the document's reference when
                        // that one is non-empty. The path switches to id, entity and reference,
                        // with no trailing slash, only when the service's entity is non-empty and
                        // the stored reference is non-empty; otherwise the plain id path stays.
                        if (mandativoAux == null)
                        {//envia referencia de multibanco por ifthenpay
                            var entidadeMB = rm.GetEntidade();
                            if (!String.IsNullOrEmpty(entidadeMB))
                            {
                                var rs2 = new Services_DBASE.ReferenciasDocService();
                                var tmprefMb = rs2.DaInfoReferenciaMBDoDocumento(idDocumento);

                                tmpValorMulB = "";
                                // Reset so that a missing stored reference leaves it empty and the
                                // path unchanged.
                                if (tmprefMb != null)
                                {
                                    tmpValorMulB = tmprefMb.ReferenciaGerada;
                                    if (!String.IsNullOrEmpty(tmprefMb.Entidade))
                                    {
                                        entidadeMB = tmprefMb.Entidade;
                                    }
                                }

                                if (!String.IsNullOrEmpty(tmpValorMulB))
                                {
                                    tempUrlImprimir = "api/Primavera/Documentosv2/ifthenpay/" + idDocumento + "/" + entidadeMB + "/" + tmpValorMulB;
                                }

                            }
                        }

                    }
                }

            }

            // Via and A5 are added as parameters, which RestSharp puts in the query string of a
            // GET. ComLogotipo and IBAN go as headers, ComLogotipo as "True" or "False" from
            // bool.ToString.
            var request = new RestRequest(tempUrlImprimir, Method.GET);
            request.AddParameter("Via", IdVia);
            request.AddParameter("A5", _conversao);
            request.AddHeader("ComLogotipo", ComLogotipo.ToString());
            request.AddHeader("IBAN", IBAN);

            // The NumProcesso header is only sent when enabled in the access data and the lookup
            // returns a non-empty value. pendente, set only by the Pendentes branch, selects the
            // lookup, both keyed by document id and nifEnt.
            if (DadosAcesso.MostraNumProcDocs)
            {
                Services.FaturacaoService fs = new Services.FaturacaoService();
                var numProc = "";
                if (pendente)
                {
                    numProc = fs.GetNumeroProcessoAlunoDocsCC(idDocumento, nifEnt);
                }
                else
                {
                    numProc = fs.GetNumeroProcessoAlunoVendas(idDocumento, nifEnt);
                }

                if (!String.IsNullOrEmpty(numProc))
                    request.AddHeader("NumProcesso", numProc);
            }

            request.RequestFormat = DataFormat.Json;

            // Credentials go as HTTP Basic with the access data's Nif as user and Secret as
            // password. The body is read as ServerRequest<List<byte>>, whose Dados carries the
            // file bytes.
            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response2 = apiServerEstagio.Execute<ServerRequest<List<byte>>>(request);

            // Status 0, which RestSharp reports when no HTTP response arrived, RequestTimeout and
            // 524 count as no answer: an app-pool recycle is requested through GeraisService, any
            // exception from it is ignored, and null is returned with the status description as
            // Msg.
            if (response2.StatusCode == (HttpStatusCode)0 || response2.StatusCode == HttpStatusCode.RequestTimeout || response2.StatusCode == (HttpStatusCode)524)
            {//metodo para verificar a pool
                GeraisService gs = new GeraisService(DadosAcesso);
                try
                {
                    gs.RecicleAppPoolWebAPI();
                }
                catch
                {

                }

                Msg = response2.StatusDescription;
                return null;
            }
            else if (response2.StatusCode != HttpStatusCode.OK)
            {
                // Any other non-OK status returns null with the status description, without a
                // recycle.
                Msg = response2.StatusDescription;
                return null;
            }
            else
            {
                //verificar se houve erros a nivel da chamada WS
                if (response2.Data == null)
                {
                    // A 200 whose body could not be deserialized leaves Data null and ends with
                    // this generic message.
                    Msg = "Erro ao Processar Pedido";
                    return null;
                }
                else
                {
                    // On a readable 200 reply Msg is the service's Message even when Dados is
                    // present, so a successful print can carry a non-empty message; a null Dados
                    // returns null with that message.
                    Msg = response2.Data.Message;
                    if (response2.Data.Dados != null)
                        return response2.Data.Dados.ToArray();
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Same access check, IBAN override, receipt routing and mandate or Multibanco selection as
        /// ImprimirDocumentos, but every non-receipt document is sent as a JSON POST of
        /// ConfigPrintHelper to an "imprimirv2" endpoint. Process number, reference, entity and the
        /// type's map settings travel in the body instead of in headers and path.
        /// </summary>
        public byte[] ImprimirDocumentosV2(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg, string nifEnt)
        {
            Msg = "";

            // This check also covers callers that reach this method directly, without passing
            // through ImprimirDocumentos.
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            if (DadosAcesso.UtilizaIBANdedicado)
            {
                Services.FaturacaoService fs = new Services.FaturacaoService();
                var dicIBAN = fs.GetDicIdDocumento_IBANDedicado(DadosAcesso, new List<string>() { idDocumento });
                if (dicIBAN.ContainsKey(idDocumento))
                {
                    IBAN = dicIBAN[idDocumento];
                }
            }

            var listaTiposDocs = DadosAcesso.GetTiposDocInternos();
            listaTiposDocs.UnionWith(DadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Adiantamento, TipoDoc.ValorExcesso }));
            var tiposDocApp = DadosAcesso.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Recibo || x.TipoIdent == TipoDoc.AutoLiquidacao || x.TipoIdent == TipoDoc.PagamentoCliente || x.TipoIdent == TipoDoc.RegularizacaoContaCorrente || x.TipoIdent == TipoDoc.RegularizacaoAdiantamento);

            var lstTiposRec = tiposDocApp.Select(x => x.CodTipoDoc).ToList();
            if (lstTiposRec.Contains(tipoDocumento))
            {
                return ImprimirRecibo(idDocumento, A5, ComLogotipo, tipoDocumento, IdVia, nifEnt);
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            // Base path. "FaturaRecibo" or "Pendentes" is appended with no id and no slash, and
            // other documents outside the NIF-specific branch post to "imprimirv2/" itself; the id
            // is always in the body as IDDoc.
            var tempUrlImprimir = "api/Primavera/Documentosv2/imprimirv2/";
            var _conversao = 0;

            if (A5) _conversao = 1;

            var tmpValorMulB = "";
            var tmpValorMulE = "";

            var pendente = false;
            //vai buscar o tipo de fatura caso seja fatura recibo
            var tipoFR = DadosAcesso.TipoDocs.Find(x => x.CodTipoDoc == tipoDocumento);

            // Map settings of the document's type: message text, whether company data is hidden
            // and whether the debit is shown. The defaults "", false and false are used when the
            // type code has no configuration.
            var tmpMensPdf = "";
            var tmpSubPdf = false;
            var tmpMostraD = false;
            if (tipoFR != null) {
                tmpMensPdf = tipoFR.MsgParaMapas;
                tmpSubPdf = tipoFR.EscondeDadosEmpresaMapa;
                 tmpMostraD = tipoFR.MostraDebitoMapa;
            }

            var isFR = false;
            if (tipoFR != null)
            {
                if (tipoFR.TipoIdent == TipoDoc.FaturaRecibo)
                {
                    isFR = true;
                }
            }

            if (isFR)
            {
                tempUrlImprimir += "FaturaRecibo";
            }
            else if (listaTiposDocs.Contains(tipoDocumento))
            {
                tempUrlImprimir += "Pendentes";
                pendente = true;
            }
            else
            {
                // Same NIF test as in ImprimirDocumentos, against the access data rather than the
                // client.
                var isMZ = ISMZ(DadosAcesso.Nif);


                // For this NIF the body goes to "imprimir" and returns here. Only the message text
                // from the type is sent; EscondeDadosEmpresaMapa and MostraDebitoMapa are set to
                // false whatever the type configuration holds.
                if (isMZ)
                {
                    tempUrlImprimir = "api/Primavera/Documentosv2/imprimir";
                    Services_DBASE.ReferenciasDocService rs = new Services_DBASE.ReferenciasDocService();
                    var tmprefMb = rs.DaInfoReferenciaMBDoDocumento(idDocumento);

                    decimal valorTotalRef2 = 0;
                    decimal valorTotalRef1 = 0;
                    var referenciaMB = "";

                    if (tmprefMb != null)
                    {
                        referenciaMB = tmprefMb.ReferenciaGerada;

                        if (tmprefMb.ValorTotalReferenciaGerada.HasValue) valorTotalRef1 = tmprefMb.ValorTotalReferenciaGerada.Value;
                        if (tmprefMb.ValorTotalReferenciaGeradaAuxUm.HasValue) valorTotalRef2 = tmprefMb.ValorTotalReferenciaGeradaAuxUm.Value;
                    }

                    var notaPag = false;

                    DBASE.Services.Documentos.DocumentosVendaService dvs = new DBASE.Services.Documentos.DocumentosVendaService();
                    // Same payment-note rule as in ImprimirDocumentos: a found sale with
                    // NotaPagamento drops the reference but keeps both amounts.
                    var dv = dvs.GetDocumento(idDocumento);
                    if (dv != null)
                    {
                        notaPag = dv.NotaPagamento;
                    }

                    if (notaPag == true)
                    {
                        referenciaMB = "";
                    }

                    // cambioeurometical has the same double-to-decimal cast and overflow rule as
                    // in ImprimirDocumentos, and referencia2 is "".
                    var valores = new ConfigPrintHelper
                    {
                        A5 = _conversao == 1,
                        cambioeurometical = (decimal)taxaEuroMetical,
                        ComLogotipo = ComLogotipo,
                        IBAN = IBAN,
                        IDDoc = idDocumento,
                        referencia1 = referenciaMB,
                        referencia2 = "",
                        valor1 = valorTotalRef1,
                        valor2 = valorTotalRef2,
                        Via = IdVia,
                        MensagensMapa = tmpMensPdf,
                        EscondeDadosEmpresaMapa = false,
                        MostraDebitoMapa = false
                    };

                    // A null reply gives the generic message; a reply without Dados gives the
                    // service's Message.
                    var responseMz = Post(valores, tempUrlImprimir);
                    if (responseMz == null || responseMz.Dados == null)
                    {
                        Msg = responseMz == null ? "Erro ao Processar Pedido" : responseMz.Message;
                        return null;
                    }
                    return responseMz.Dados.ToArray();
                }
                else
                {
                    var rs = new DBASE.Services.Multibanco.ConfigMultibancoService();
                    IReferenciasMultibanco rm = rs.GetService();
                    if (rm != null)
                    {
                        //ir buscar o mandato ativo do cliente
                        //Mandatos
                        var ages = new DBASE.Services.Agendas.AgendaService();
                        // The responsible and mandate rules match ImprimirDocumentos: a mandate
                        // survives only when PagtmoDD is null or true.
                        var resp = ages.GeResponsavelDoDocumento(idDocumento);

                        Mandatos mandativoAux = null;
                        if (resp != null)
                        {
                            if (!String.IsNullOrEmpty(resp.Nif))
                            {
                                var mc = new API.V2.MandatosCliente(connIdent);
                                mandativoAux = mc.GetNIFAtivo(resp.Nif);
                                bool ativarDD = false;

                                if (mandativoAux != null)
                                {
                                    if (resp.PagtmoDD == null)
                                    {
                                        //se não tiver info, ativa
                                        ativarDD = true;
                                    }
                                    else
                                    {
                                        if (resp.PagtmoDD == true)
                                        {
                                            ativarDD = true;
                                        }

                                    }
                                }

                                //Caso a escola não registe débito direto ou o cliente não tenha ativo, utilizar o método por referência
                                if (ativarDD == false)
                                {
                                    mandativoAux = null;
                                }

                            }
                        }

                        // Unlike ImprimirDocumentos, entity and reference are kept in tmpValorMulE
                        // and tmpValorMulB and sent in the body as EntidadeRef and referencia1,
                        // not in the path. With a kept mandate both stay "". If the service's
                        // entity is empty no reference is read. With no stored reference,
                        // referencia1 is "" while EntidadeRef keeps the service's entity.
                        if (mandativoAux == null)
                        {//envia referencia de multibanco por ifthenpay
                            tmpValorMulE = rm.GetEntidade();
                            if (!String.IsNullOrEmpty(tmpValorMulE))
                            {
                                var rs2 = new Services_DBASE.ReferenciasDocService();
                                var tmprefMb = rs2.DaInfoReferenciaMBDoDocumento(idDocumento);

                                tmpValorMulB = "";
                                if (tmprefMb != null)
                                {
                                    tmpValorMulB = tmprefMb.ReferenciaGerada;
                                    if (!String.IsNullOrEmpty(tmprefMb.Entidade))
                                    {
                                        tmpValorMulE = tmprefMb.Entidade;
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // Process number uses the same lookups as ImprimirDocumentos but is always placed in
            // the body, empty when the option is off.
            var numProc = "";
            if (DadosAcesso.MostraNumProcDocs)
            {
                Services.FaturacaoService fs = new Services.FaturacaoService();

                if (pendente)
                {
                    numProc = fs.GetNumeroProcessoAlunoDocsCC(idDocumento, nifEnt);
                }
                else
                {
                    numProc = fs.GetNumeroProcessoAlunoVendas(idDocumento, nifEnt);
                }
            }

            // valor1 and valor2 are 0 in this body; amounts are only sent by the NIF-specific
            // branch above.
            var valores2 = new ConfigPrintHelper
            {
                A5 = _conversao == 1,
                cambioeurometical = (decimal)taxaEuroMetical,
                ComLogotipo = ComLogotipo,
                IBAN = IBAN,
                IDDoc = idDocumento,
                referencia1 = tmpValorMulB,
                referencia2 = "",
                valor1 = 0,
                valor2 = 0,
                Via = IdVia,
                NumProcesso = numProc,
                EntidadeRef = tmpValorMulE,
                MensagensMapa = tmpMensPdf,
                EscondeDadosEmpresaMapa = tmpSubPdf,
                MostraDebitoMapa = tmpMostraD
            };

            // A reply whose Dados is null returns null with the service's Message. A null reply,
            // which Post gives for every failed status, returns the generic message.
            var response = Post(valores2, tempUrlImprimir);

            //verificar se houve erros a nivel da chamada WS
            if (response == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            else
            {
                Msg = response.Message;
                if (response.Dados != null)
                    return response.Dados.ToArray();
                else
                    return null;
            }
        }

        //Url -> documentos/imprimir, mapas/imprimir..
        private ServerRequest<List<byte>> Post<K>(K o, string uri)
        {
            // Serializes o with Newtonsoft's default settings and posts it as the raw JSON body to
            // uri under the base URL. It returns null for status 0, RequestTimeout or 524, after
            // requesting an app-pool recycle whose errors are ignored, and null for any other
            // non-OK status. Otherwise it returns the deserialized reply, which is null when the
            // body could not be read.
            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            RestRequest bodyPost = new RestRequest(uri, Method.POST);
            bodyPost.RequestFormat = DataFormat.Json;
            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var jsonStg = JsonConvert.SerializeObject(o);
            bodyPost.RequestFormat = DataFormat.Json;
            bodyPost.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = apiServerEstagio.Execute<ServerRequest<List<byte>>>(bodyPost);

            if (response.StatusCode == (HttpStatusCode)0 || response.StatusCode == HttpStatusCode.RequestTimeout || response.StatusCode == (HttpStatusCode)524)
            {//metodo para verificar a pool
                GeraisService gs = new GeraisService(DadosAcesso);
                try
                {
                    gs.RecicleAppPoolWebAPI();
                }
                catch
                {

                }

                return null;
            }
            else if (response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }
            else
            {
                return response.Data;
            }
        }

        /// <summary>
        /// Overload that reads id, type code and entity NIF from the receipt before delegating.
        /// </summary>
        public byte[] ImprimirRecibo(Domain.Recibos Rec, bool A5, bool ComLogotipo, int IdVia)
        {
            return ImprimirRecibo(Rec.Id, A5, ComLogotipo, Rec.TipoDoc, IdVia, Rec.NifEntidade);
        }

        /// <summary>
        /// Prints a receipt by GET to "Documentosv2/Recibos/{id}". Via and A5 go as query
        /// parameters; ComLogotipo and escondeDadosEmpresa go as "True"/"False" headers;
        /// NumProcesso only when enabled and found. The message stays in a local, so callers see
        /// only bytes or null.
        /// </summary>
        public byte[] ImprimirRecibo(string idDoc, bool A5, bool ComLogotipo, string tipoDoc, int IdVia, string nifEnt)
        {
            var Msg = "";
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Recibos/" + idDoc, Method.GET);
            var _conversao = 0;
            if (A5) _conversao = 1;

            request.AddParameter("Via", IdVia);
            request.AddParameter("A5", _conversao);
            request.AddHeader("ComLogotipo", ComLogotipo.ToString());

            if (DadosAcesso.MostraNumProcDocs)
            {
                Services.FaturacaoService fs = new Services.FaturacaoService();
                var numProc = fs.GetNumeroProcessoAlunoRecibos(idDoc, nifEnt);
                if (!String.IsNullOrEmpty(numProc))
                    request.AddHeader("NumProcesso", numProc);
            }

            // escondeDadosEmpresa comes from the configuration of the receipt's type code; a code
            // with no configuration sends "False".
            var tipoOrigem = DadosAcesso.TipoDocs.Find(x => x.CodTipoDoc == tipoDoc);
            var esconderDadosEmpresaMapa = false;
            if (tipoOrigem != null) esconderDadosEmpresaMapa = tipoOrigem.EscondeDadosEmpresaMapa;
            request.AddHeader("escondeDadosEmpresa", esconderDadosEmpresaMapa.ToString());

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = apiServerEstagio.Execute<ServerRequest<List<byte>>>(request);

            // Same no-answer rule as ImprimirDocumentos: status 0, RequestTimeout or 524 requests
            // an app-pool recycle and returns null.
            if (response.StatusCode == (HttpStatusCode)0 || response.StatusCode == HttpStatusCode.RequestTimeout || response.StatusCode == (HttpStatusCode)524)
            {//metodo para verificar a pool
                GeraisService gs = new GeraisService(DadosAcesso);
                try
                {
                    gs.RecicleAppPoolWebAPI();
                }
                catch
                {

                }

                return null;
            }
            else if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            else
            {
                //verificar se houve erros a nivel da chamada WS
                if (response.Data == null)
                {
                    Msg = "Erro ao Processar Pedido";
                    return null;
                }
                else
                {
                    Msg = response.Data.Message;
                    if (response.Data.Dados != null)
                        return response.Data.Dados.ToArray();
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Creates a sales document by posting it as JSON to "Documentosv2/{code}", where the code
        /// comes from the configured type. Returns an APIResponse with Success, Message, StatusCode
        /// and the created document. After a successful creation a payment reference may be
        /// generated, and no failure in that step changes the returned result.
        /// </summary>
        public APIResponse<Documento> CriaDocumento(Documento Doc, string conIdent, string utilizador)
        {
            APIResponse<Documento> result = new APIResponse<Documento>
            {
                Success = false
            };

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                result.Message = "Sem dados de acesso";
                return result;
            }

            // Code of the first AutoLiquidacao type, or "" when none is configured; after creation
            // it becomes the type of the settlement document of an invoice-receipt.
            var cfgTipoFAxu = DadosAcesso.TipoDocs.FirstOrDefault(x => x.TipoIdent == TipoDoc.AutoLiquidacao);
            var tipoAUL = cfgTipoFAxu == null ? "" : cfgTipoFAxu.CodTipoDoc;

            // Type codes for which a payment reference is generated after creation.
            var lstUsarTipoGFaturacao = DadosAcesso.GetTiposDocsFaturas();

            if (String.IsNullOrWhiteSpace(Doc.TipoDocumento))
            {
                result.Message = "Erro ao Processar Pedido. Tipo de documento inválido";
                return result;
            }

            var tipoFxu = DadosAcesso.TipoDocs.Find(x => x.CodTipoDoc == Doc.TipoDocumento);
            var tipoF = Doc.TipoDocumento;

            // Maps the configured type to the short code used in the URL: Fatura and
            // FaturaAdiantamento give "FA", FaturaRecibo "FR", NotaCredito "NC", NotaDebito "ND",
            // Proforma "FP". Any other or unconfigured type keeps the document's own code, so a
            // code "XY" with no configuration posts to "Documentosv2/XY".
            if (tipoFxu != null)
            {
                if (tipoFxu.TipoIdent == TipoDoc.FaturaAdiantamento || tipoFxu.TipoIdent == TipoDoc.Fatura)
                    tipoF = "FA";
                else if (tipoFxu.TipoIdent == TipoDoc.FaturaRecibo)
                    tipoF = "FR";
                else if (tipoFxu.TipoIdent == TipoDoc.NotaCredito)
                    tipoF = "NC";
                else if (tipoFxu.TipoIdent == TipoDoc.NotaDebito)
                    tipoF = "ND";
                else if (tipoFxu.TipoIdent == TipoDoc.Proforma)
                    tipoF = "FP";
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/" + tipoF, Method.POST);
            request.AddHeader("tipoaul", "AUL");
            request.AddHeader("utilizador", utilizador);
            request.RequestFormat = DataFormat.Json;
            // Dates are serialized in Newtonsoft's Microsoft JSON date format instead of its
            // default ISO form; the same settings are used for the pending, treasury,
            // receipt-recovery and receipt-cancellation bodies.
            var jsonSetting = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, jsonSetting);
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = new ServerRequest<Documento>();
            //definir timeout
            apiServerEstagio.Timeout = 300000;
            // The client timeout set just above is 300000 ms, five minutes, for document creation.
            var response2 = apiServerEstagio.Execute<ServerRequest<Documento>>(request);

            // StatusCode is copied first so every return below carries it. On a non-OK status the
            // message joins the status description and RestSharp's error message in parentheses,
            // and a status of 0 is reported as RequestTimeout.
            result.StatusCode = response2.StatusCode;

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                result.Message = response2.StatusDescription + " (" + response2.ErrorMessage + ")";
                if (response2.StatusCode == (HttpStatusCode)0)
                {
                    result.StatusCode = HttpStatusCode.RequestTimeout;
                }
                return result;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                result.Message = "Erro ao Processar Pedido";
                return result;
            }

            // A 200 reply with Success false or without Dados ends here with Success false and the
            // service's Message.
            if (!response2.Data.Success || response2.Data.Dados == null)
            {
                result.Message = response2.Data.Message;
                return result;
            }

            // For invoice-receipts the settlement document returned with the invoice gets the
            // configured AutoLiquidacao code, which is "" when none is configured.
            if (response2.Data.Dados != null)
            {
                //alterar o valor do tipo do documento temporario
                if (tipoFxu != null && tipoFxu.TipoIdent == TipoDoc.FaturaRecibo)
                    response2.Data.Dados.DocLiquidacao.TipoDocumento = tipoAUL;


            }

            // From here Success is true. The reference step below runs inside a try that swallows
            // every exception, including one from a null Cliente, so the document stays created
            // and the result successful.
            result.Message = response2.Data.Message;
            result.Dados = response2.Data.Dados;
            result.Success = true;


            // Exchange rate passed to GeraReferenciaMZ; this method keeps it at 0.
            decimal cambioeurometical = 0;

            try
            {
                if (lstUsarTipoGFaturacao.Contains(Doc.TipoDocumento))
                {
                    var tmpDoc = result.Dados;

                    // For this NIF the reference comes from IFTHENHELPER.GeraReferenciaMZ with the
                    // new document's id, number as text, total, date and series, plus the
                    // requested ValorPagar and the client's entity code.
                    if (ISMZ(DadosAcesso.Nif))
                    {
                        //metodo especial para gerar referencias multibanco do mozambique
                        IFTHENHELPER.GeraReferenciaMZ(conIdent, tmpDoc.IDdoc, tmpDoc.Numero.ToString(), (decimal)tmpDoc.TotalDocumento, tmpDoc.DataDoc, tmpDoc.Serie, cambioeurometical, utilizador, Doc.ValorPagar, Doc.Cliente.CodEntidade);
                    }
                    else
                    {
                        var rs = new DBASE.Services.Multibanco.ConfigMultibancoService();
                        IReferenciasMultibanco rm = rs.GetService();
                        if (rm != null)
                        {
                            // Otherwise a reference is created only when the Multibanco service's
                            // config object is exactly of type IFTHENPAYConfigNew, since GetType
                            // equality does not match subclasses, and the client's NIF has no
                            // active mandate. An empty client NIF skips the mandate query, so a
                            // reference is created.
                            if (rm.GetObjectConfigStruct().GetType() == new IFTHENPAYConfigNew().GetType())
                            {
                                //verificar se cliente tem mandato ativo relativo a esse documento
                                //se tiver, não gera referencia multibanco
                                //Mandatos
                                Mandatos mandativoAux = null;
                                if (!String.IsNullOrEmpty(Doc.Cliente.Nif))
                                {
                                    var mc = new API.V2.MandatosCliente(conIdent);
                                    mandativoAux = mc.GetNIFAtivo(Doc.Cliente.Nif);
                                }

                                if (mandativoAux == null)
                                {
                                    rm.CriarReferencia(result.Dados.DataDoc, tmpDoc.IDdoc, tmpDoc.Serie, tmpDoc.TotalDocumento, tmpDoc.Numero, tmpDoc.TipoDocumento, utilizador, null, "");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;
        }

        /// <summary>
        /// Posts a pending document as JSON to "Documentosv2/Pendentes" and returns the created
        /// document, or null with Msg set from the status description, the generic message or the
        /// service's Message. A 200 reply without Dados also returns null.
        /// </summary>
        public Documento CriaPendente(Documento Doc, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            if (String.IsNullOrWhiteSpace(Doc.TipoDocumento))
            {
                var natureza = DadosAcesso.TipoDocsCC.Find(x => x.Documento == Doc.TipoDocumento);
                if (natureza == null)
                {
                    Msg = "Erro ao Processar Pedido. Tipo de documento inválido";
                    return null;
                }
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Pendentes", Method.POST);
            request.RequestFormat = DataFormat.Json;

            var jsonSetting = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, jsonSetting);
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = new ServerRequest<Documento>();
            var response2 = apiServerEstagio.Execute<ServerRequest<Documento>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = response2.Data.Message;
            return response2.Data.Dados;
        }

        /// <summary>
        /// Same request and result rules as CriaPendente, against the
        /// "Documentosv4/DocumentosTesouraria" endpoint and without any type check.
        /// </summary>
        public Documento CriaDocumentoTesouraria(Documento Doc, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv4/DocumentosTesouraria", Method.POST);
            request.RequestFormat = DataFormat.Json;

            var jsonSetting = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, jsonSetting);
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = new ServerRequest<Documento>();
            var response2 = apiServerEstagio.Execute<ServerRequest<Documento>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = response2.Data.Message;
            return response2.Data.Dados;
        }

        /// <summary>
        /// Creates a receipt settling the documents in LstDoc. Payment mode, series, type, bank
        /// account, date as yyyyMMdd, user and notes go as headers, and the list goes as the JSON
        /// body. A null ModoPag is sent as "".
        /// </summary>
        public Documento CriaRecibo(List<Documento> LstDoc, string ModoPag, string serie, string TipoDoc, out string Msg, string ContaBancaria, DateTime DataDocumento, string utilizador, string Observacoes, string numCheque)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";
            if (ModoPag == null)
                ModoPag = "";

            // Cleared before the request, whether or not it succeeds, so the next ValorPendente
            // call goes to the service for amounts this receipt may settle.
            LimpaCacheValorPendente();

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Recibos/", Method.POST);
            request.AddHeader("modopag", ModoPag);
            request.AddHeader("serie", serie);
            request.AddHeader("tipodoc", TipoDoc);
            request.AddHeader("Contabanc", ContaBancaria);
            request.AddHeader("datadoc", DataDocumento.ToString("yyyyMMdd"));
            request.AddHeader("utilizador", utilizador);
            request.AddHeader("Observacoes", Observacoes);

            request.RequestFormat = DataFormat.Json;
            // The list is serialized through RestSharp's AddBody with its configured serializer,
            // not through the Newtonsoft call with Microsoft dates used by the other create
            // methods.
            request.AddBody(LstDoc);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = new ServerRequest<Documento>();
            var response2 = apiServerEstagio.Execute<ServerRequest<Documento>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = response2.Data.Message;
            
            // The returned receipt's TipoDocumento is overwritten with the TipoDoc argument, so
            // callers see the code they asked for.
            if (response2.Data.Dados != null)
            {
                response2.Data.Dados.TipoDocumento = TipoDoc;
            }
            return response2.Data.Dados;
        }

        /// <summary>
        /// Downloads a SAF-T file between two dates, returning its bytes and a suggested file name;
        /// saftRecibos switches both endpoint and name prefix. The name is "SAFT" or
        /// "SAFT_RECIBOS", then Nif, "_", start as yyyyMMdd, "-", end as yyyyMMdd and ".xml"; Nif
        /// "N" with dates formatted "A" and "B" gives "SAFTN_A-B.xml".
        /// </summary>
        public byte[] CriarSAFT(DateTime DataInicial, DateTime DataFinal, int Tipo, out string Msg, out string NomeFicheiro, bool saftRecibos)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                NomeFicheiro = "";
                Msg = "Sem dados de acesso";
                return null;
            }

            Msg = "";

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var req = "api/Primavera/Documentosv2/exp/saft";

            RestRequest request;
            IRestResponse<ServerRequest<List<byte>>> response2;

            NomeFicheiro = "SAFT" + DadosAcesso.Nif + "_" + DataInicial.ToString("yyyyMMdd") + "-" + DataFinal.ToString("yyyyMMdd") + ".xml";

            if (saftRecibos)
            {
                NomeFicheiro = "SAFT_RECIBOS" + DadosAcesso.Nif + "_" + DataInicial.ToString("yyyyMMdd") + "-" + DataFinal.ToString("yyyyMMdd") + ".xml";
                req = "api/Primavera/Documentosv2/exp/saftrecibos";
            }


            request = new RestRequest(req, Method.GET);

            request.RequestFormat = DataFormat.Json;

                // The dates are sent twice: as DateTime parameters di and df in RestSharp's own
                // formatting, and as yyyyMMdd strings sdi and sdf, all in the query string with
                // the type.
                request.AddParameter("tipo", Tipo);
            request.AddParameter("di", DataInicial);
            request.AddParameter("df", DataFinal);

            request.AddParameter("sdi", DataInicial.ToString("yyyyMMdd"));
            request.AddParameter("sdf", DataFinal.ToString("yyyyMMdd"));

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            // Client and request timeouts are both 300000 ms, five minutes.
            apiServerEstagio.Timeout = 300000;
            request.Timeout = 300000;
            response2 = apiServerEstagio.Execute<ServerRequest<List<byte>>>(request);

            
            // When the first call gets status 524 or 0, the request is sent again to "exp/saft/v2"
            // every 6000 ms, up to 30 times, so about three minutes of waiting plus request time.
            // The loop ends early on a FileNotFoundException reported in Details, on a 404, or
            // when bytes arrive; the last response is then judged below.
            if (response2.StatusCode == (HttpStatusCode)524 || response2.StatusCode == (HttpStatusCode)0)
            {
                request.Resource = "api/Primavera/Documentosv2/exp/saft/v2";

                // Details is compared with this full type name, "System.IO.FileNotFoundException",
                // so the service has to send exactly that text.
                string tStrFNFE = typeof(System.IO.FileNotFoundException).ToString();

                for (int i = 0; i < 30; i++)
                {
                    System.Threading.Thread.Sleep(6000);
                    response2 = apiServerEstagio.Execute<ServerRequest<List<byte>>>(request);
                    if ((response2.Data != null && response2.Data.Details == tStrFNFE) || response2.StatusCode == HttpStatusCode.NotFound)
                    {
                        break;
                    }
                    // Bytes arriving end the waiting; the status check below still decides whether
                    // they are returned.
                    if (response2.Data != null && response2.Data.Dados != null)
                    {
                        break;
                    }

                }

            }

            // After any retries, a 404 or other non-OK status returns null with the description,
            // and a 200 returns Dados as bytes with the service's Message.
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = response2.Data.Message;
            if (response2.Data.Dados != null)
                return response2.Data.Dados.ToArray();
            else
                return null;
        }

        /// <summary>
        /// Posts the request GUID list to "Documentosv2/verificar" and returns the service's
        /// DocRequestInfo list. The message stays in a local, so every failure, including missing
        /// access data, shows to the caller only as null.
        /// </summary>
        public List<DocRequestInfo> VerificarPedidos(List<GuidPedidos> ListaGuids, bool Mocambique)
        {
            string Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            // The body is the GUID list serialized by Newtonsoft with default settings.
            var request = new RestRequest("api/Primavera/Documentosv2/verificar", Method.POST);

            request.RequestFormat = DataFormat.Json;
            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(ListaGuids);
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<DocRequestInfo>>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            // On a readable 200 reply Dados is returned as is; a missing Dados gives null.
            Msg = response2.Data.Message;
            if (response2.Data.Dados != null)
            {
                return response2.Data.Dados;
            }
            return null;
        }

        /// <summary>
        /// Envia Lista de documentos e cria um stream de imagens binárias com documentos de IdVia por documento
        /// </summary>
        public byte[] ImprimirListaDocumentosVenda(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            // Prints each document through ImprimirListaDocumentosVendaS, which throws on the
            // first failed print, and merges the results into one PDF with
            // Helpers.Utils.JuntarVariosPDFsNumSo; an empty input list returns null.
            var lstTemp = ImprimirListaDocumentosVendaS(LstDocs, IdVia, A5, ComLogotipo, IBAN, cnnIdent, txaEuroMetical);
            if (lstTemp.Count > 0)
                return Helpers.Utils.JuntarVariosPDFsNumSo(lstTemp);
            return null;
        }

        /// <summary>
        /// Envia Lista de documentos e cria um stream de imagens binárias com documentos de IdVia por documento
        /// </summary>
        public List<Stream> ImprimirListaDocumentosVendaS(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            // Prints one document at a time with the same options. A null print aborts the whole
            // batch with an exception saying printing is cancelled, so the caller gets no partial
            // list, and the Msg of each call is discarded.
            var lstStream = new List<Stream>();
            string Msg;

            foreach (var Doc in LstDocs)
            {
                Msg = "";

                var docs = ImprimirDocumentos(Doc, A5, ComLogotipo, IBAN, cnnIdent, IdVia, txaEuroMetical, ref Msg);
                if (docs == null)
                    throw new Exception("O ocorreu um erro ao imprimir. A impressão será cancelada, por favor tente novamente.");
                Stream stream = new MemoryStream(docs);
                lstStream.Add(stream);
            }

            return lstStream;
        }

        /// <summary>
        /// Envia Lista de documentos e cria um stream de imagens binárias com documentos de IdVia por documento
        /// </summary>
        public byte[] ImprimirListaDocumentosRecibo(List<Domain.Recibos> LstDocs, int IdVia, bool A5, bool ComLogotipo)
        {
            // Unlike the sales batch, receipts that fail to print are skipped and the rest are
            // merged; null is returned only when none printed.
            var lstStream = new List<Stream>();

            foreach (var Doc in LstDocs)
            {
                var docs = ImprimirRecibo(Doc, A5, ComLogotipo, IdVia);
                if (docs == null)
                    continue;
                Stream stream = new MemoryStream(docs);
                lstStream.Add(stream);
            }
            if (lstStream.Count > 0)
                return Helpers.Utils.JuntarVariosPDFsNumSo(lstStream);
            return null;
        }

        /// <summary>
        /// Posts a settlement document as JSON to "recuperar/AUL/FR" and returns the service's
        /// DocumentoLiquidacao, or null with Msg set; a readable 200 reply can still carry a null
        /// Dados.
        /// </summary>
        public DocumentoLiquidacao RecuperaAUL_FaturaRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            Msg = "";
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/recuperar/AUL/FR", Method.POST);

            request.RequestFormat = DataFormat.Json;
            var jsonSetting = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, jsonSetting);
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<DocumentoLiquidacao>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = response2.Data.Message;

            return response2.Data.Dados;
        }


        /// <summary>
        /// Reads a document by type code, series and number from "Dados/{code}/{series}/{number}",
        /// with the values concatenated into the path as given. An empty or whitespace type code is
        /// rejected before any request is built.
        /// </summary>
        public Documento GetDadosDocumento(string CodTipoDoc, string Serie, int Numero, out string Msg)
        {

            Msg = "";

            if (String.IsNullOrWhiteSpace(CodTipoDoc))
            {
                Msg = "Erro ao Processar Pedido. Tipo de documento inválido";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Dados/" + CodTipoDoc + "/" + Serie + "/" + Numero, Method.GET);

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<Documento>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = response2.Data.Message;
            if (response2.Data.Dados == null)
                return null;
            // TipoDocumento is overwritten with the requested code, so callers see the code they
            // asked with.
            response2.Data.Dados.TipoDocumento = CodTipoDoc;

            return response2.Data.Dados;
        }

        /// <summary>
        /// Fetches the current-account statement for a NIF between two dates with a 240000 ms
        /// timeout. The NIF is a query parameter, the dates are yyyyMMdd headers, and
        /// ignoraDetalhesLiq adds a header "1" only when true. Each line then gets its Multibanco
        /// reference and, for uncollectible documents, the Incobravel flag.
        /// </summary>
        public List<ExtratoDocumentosContaCorrente> GetExtratoDocumentosContaCorrente(string NIF, DateTime DataInicio, DateTime DataFim, out string Msg, bool ignoraDetalhesLiq, bool incluirProForma)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/ExtratoCC", Method.GET);

            request.RequestFormat = DataFormat.Json;

            request.AddParameter("NIF", NIF);
            request.AddHeader("datainicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("datafim", DataFim.ToString("yyyyMMdd"));
            if (ignoraDetalhesLiq)
                request.AddHeader("ignoraDetalhesLiq", "1");

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            apiServerEstagio.Timeout = 240000;
            var response2 = apiServerEstagio.Execute<ServerRequest<List<ExtratoDocumentosContaCorrente>>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = response2.Data.Message;

            // A readable 200 reply without Dados gives an empty list instead of null, unlike the
            // earlier failures.
            if (response2.Data.Dados == null)
                return new List<ExtratoDocumentosContaCorrente>();

            var dicIdDocumento_ReferenciaMB = new Dictionary<string, string>();

            if (response2.Data.Dados.Count > 0)
            {
                // References are fetched in one call for the distinct ids, so lines sharing an id
                // all get the same reference.
                var lstIDs = response2.Data.Dados.Select(x => x.IdDoc).Distinct().ToList();

                var rs = new Services_DBASE.ReferenciasDocService();
                dicIdDocumento_ReferenciaMB = rs.DaDicIdDocReferenciaMBDoDocumento(lstIDs);
            }


            foreach (var item in response2.Data.Dados)
            {
                //Referencia de Multibanco
                var idDocumento = item.IdDoc;

                var rfMB = "";

                // Ids missing from the dictionary get "" as reference.
                if (dicIdDocumento_ReferenciaMB.ContainsKey(idDocumento))
                    rfMB = dicIdDocumento_ReferenciaMB[idDocumento];

                item.ReferenciaMB = rfMB;
            }
            var retorno = response2.Data.Dados;
            if (retorno.Count > 0)
            {
                DBASE.Services.Documentos.DocumentosGeralService dgs = new DBASE.Services.Documentos.DocumentosGeralService();
                // Ids of uncollectible documents are read once per call from the local database
                // and matched to each line's IdDoc; the flag is only ever set to true here.
                var lstGuidsIncob = dgs.GetIdsDocsIncobraveis();

                foreach (var item in retorno)
                {
                    if (lstGuidsIncob.Contains(item.IdDoc))
                        item.Incobravel = true;
                }
            }

            return retorno;
        }


        /// <summary>
        /// Cancels a receipt by posting it as JSON to "Recibos/Anular" and returns the service's
        /// Success flag with its Message.
        /// </summary>
        public bool AnularRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }

            // A receipt without a type code is refused here, before the cache is cleared or any
            // request is sent.
            if (String.IsNullOrWhiteSpace(Doc.TipoDocumento))
            {
                Msg = "Erro ao Processar Pedido. Tipo de documento inválido";
                return false;
            }

            LimpaCacheValorPendente();

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var req = "api/Primavera/Documentosv2/Recibos/Anular";

            var request = new RestRequest(req, Method.POST);

            request.RequestFormat = DataFormat.Json;
            var jsonSetting = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, jsonSetting);
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = new ServerRequest<string>();
            var response2 = apiServerEstagio.Execute<ServerRequest<string>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return false;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }
            Msg = response2.Data.Message;

            // A readable 200 reply with Success false returns false with the service's message.
            return response2.Data.Success;
        }

        /// <summary>
        /// Reverses a receipt by posting it through WsService.POST_DadosV1 to "Recibos/estornar"
        /// after clearing the pending-amount cache; status, body and message handling come from
        /// WsService.
        /// </summary>
        public APIResponse<Documento> EstornarRecibo(DocumentoLiquidacao Doc)
        {
            LimpaCacheValorPendente();

            var req = "api/Primavera/Documentosv2/Recibos/estornar";
            RestRequest request = new RestRequest(req, Method.POST);

            WsService apiServerEstagio = new WsService(DadosAcesso, req);
            return apiServerEstagio.POST_DadosV1<Documento>(Doc);
        }

        /// <summary>
        /// Cancels a document whose id goes in the IdDoc header, with empty Observacoes and Motivo
        /// headers and no body. Returns true only for a readable 200 reply with Success true; every
        /// other case gives false with a message. Clears the pending-amount cache first.
        /// </summary>
        public bool AnulaDoc(string _idDoc, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }

            LimpaCacheValorPendente();

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Documentos/Anula", Method.POST);

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            request.AddHeader("IdDoc", _idDoc);
            request.AddHeader("Observacoes", "");
            request.AddHeader("Motivo", "");

            var response2 = apiServerEstagio.Execute<ServerRequest<string>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return false;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }

            if (response2.Data.Success == false)
            {
                Msg = response2.Data.Message;
                return false;
            }

            Msg = response2.Data.Message;
            return true;
        }

        /// <summary>
        /// Same request shape and result rules as AnulaDoc against "AnulaNotaLancamento", without
        /// touching the pending-amount cache.
        /// </summary>
        public bool AnulaNotaLancamento(string _idDoc, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Documentos/AnulaNotaLancamento", Method.POST);

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            request.AddHeader("IdDoc", _idDoc);
            request.AddHeader("Observacoes", "");
            request.AddHeader("Motivo", "");

            var response2 = apiServerEstagio.Execute<ServerRequest<string>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return false;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }

            if (response2.Data.Success == false)
            {
                Msg = response2.Data.Message;
                return false;
            }

            Msg = response2.Data.Message;
            return true;
        }

        /// <summary>
        /// Lists all pending lines. Three type codes go as headers: the first internal debit ("D")
        /// type, the first internal credit ("C") type and an invoice type.
        /// </summary>
        public List<LinhaPendentes> GetLinhasPendentes(out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var tipoFO = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.DocInterno, "D");
            var tipoRO = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.DocInterno, "C");
            var tipoFaO = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.Fatura);

            // The Tipo of the first Fatura entry in TipoDocs, when present, replaces the invoice
            // code from GetPrimeiroTipoDoc.
            var tipoFaE = DadosAcesso.TipoDocs.FirstOrDefault(x => x.TipoIdent == TipoDoc.Fatura);
            if (tipoFaE != null)
                tipoFaO = tipoFaE.Tipo;


            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Pendentes/LinhasDocPendentes", Method.GET);
            request.AddHeader("tipofac", tipoFO);
            request.AddHeader("tiporgc", tipoRO);
            request.AddHeader("tipofa", tipoFaO);
            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<LinhaPendentes>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                // A readable failure gives an empty list with the generic message, while a non-OK
                // status gives null with the description.
                Msg = "Erro ao Processar Pedido";
                return new List<LinhaPendentes>();
            }

            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<LinhaPendentes>() : response2.Data.Dados;
        }

        /// <summary>
        /// Recuperar lista de linhas pendentes por NIF
        /// </summary>
        /// <param name="Nif"></param>
        /// <param name="Msg"></param>
        /// <returns>Lista de Pendentes</returns>
        public List<LinhaPendentes> GetLinhasPendentes(string Nif, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var tipoFO = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.DocInterno, "D");
            var tipoRO = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.DocInterno, "C");
            var tipoFaO = DadosAcesso.GetPrimeiroTipoDoc(TipoDoc.Fatura);

            var tipoFaE = DadosAcesso.TipoDocs.FirstOrDefault(x => x.TipoIdent == TipoDoc.Fatura);
            if (tipoFaE != null)
                tipoFaO = tipoFaE.Tipo;


            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            // Same headers and result rules as the parameterless overload, with the NIF appended
            // to the path to limit the lines to that entity.
            var request = new RestRequest("api/Primavera/Documentosv2/Pendentes/LinhasDocPendentes/" + Nif, Method.GET);
            request.AddHeader("tipofa", tipoFaO);
            request.AddHeader("tipofac", tipoFO);
            request.AddHeader("tiporgc", tipoRO);
            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<LinhaPendentes>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<LinhaPendentes>();
            }

            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<LinhaPendentes>() : response2.Data.Dados;
        }

        /// <param name="Msg"></param>
        /// <returns>lista de séries de documentos</returns>
        public List<SeriesDocs> GetSeriesTipoDOC(out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            // Lists document series. Failures return an empty list, except missing access data,
            // which returns null.
            var request = new RestRequest("api/Primavera/Documentosv2/Series/Lista", Method.GET);

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<SeriesDocs>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return new List<SeriesDocs>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<SeriesDocs>();
            }
            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<SeriesDocs>() : response2.Data.Dados;
        }

        /// <summary>
        /// Recupera a lista de serie Recibo.
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns>lista de series recibos</returns>
        public List<SeriesDocs> GetSeriesTipoDOCRE(out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            // Same as GetSeriesTipoDOC against "SeriesRecibos/Lista", for receipt series.
            var request = new RestRequest("api/Primavera/Documentosv2/SeriesRecibos/Lista", Method.GET);

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<SeriesDocs>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return new List<SeriesDocs>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<SeriesDocs>();
            }
            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<SeriesDocs>() : response2.Data.Dados;
        }

        /// <summary>
        /// Lists receipt lines without values between two dates sent as yyyyMMdd headers. Missing
        /// access data or a non-OK status give null; a missing body or Dados gives an empty list.
        /// </summary>
        public List<LinhasLiq> GetLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Recibos/LinhasSemValores", Method.GET);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("datainicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("datafim", DataFim.ToString("yyyyMMdd"));

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<LinhasLiq>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<LinhasLiq>();
            }
            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<LinhasLiq>() : response2.Data.Dados;
        }

        /// <summary>
        /// Lists document lines between two dates, with the same headers and result rules as
        /// GetLinhasRecibosSemValores.
        /// </summary>
        public List<LinhaPendentes> GetLinhasDocumentos(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/LinhasDocumentos", Method.GET);

            request.RequestFormat = DataFormat.Json;
            request.AddHeader("datainicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("datafim", DataFim.ToString("yyyyMMdd"));

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<LinhaPendentes>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<LinhaPendentes>();
            }
            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<LinhaPendentes>() : response2.Data.Dados;
        }

        /// <summary>
        /// Posts the id list through WsService.POST_DadosV1; result and error handling come from
        /// WsService.
        /// </summary>
        public APIResponse<List<LinhaPendentes>> GetLinhasDocumentos(List<string> LstIdsDoc)
        {
            WsService apiServerEstagio = new WsService(DadosAcesso, "api/Primavera/Documentosv2/LinhasDocumentos/idsdoc/");
            return apiServerEstagio.POST_DadosV1<List<LinhaPendentes>>(LstIdsDoc);

        }

        /// <summary>
        /// Recuperar ultima data em que cativou a doc com base em série escolhida pelo cliente.
        /// </summary>
        public List<DataUltimoDocumento> DaUltimaDataDocumento(out string Msg, List<DocSerie> docsSeries, string tipoDoc)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            // The path suffix comes from the group the type code belongs to, tested in the order
            // FR, FA, NC, FP, each match appending its own suffix; a code in no group posts to the
            // bare path.
            var tiposFa = DadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Fatura });
            var tiposFR = DadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.FaturaRecibo });
            var tiposNC = DadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.NotaCredito });
            var tiposPF = DadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Proforma });

            var req = "api/Primavera/Documentosv2/DataUtltimodocumentoPorSerie";

            if (tiposFR.Contains(tipoDoc))
                req += "/FR";
            if (tiposFa.Contains(tipoDoc))
                req += "/FA";
            if (tiposNC.Contains(tipoDoc))
                req += "/NC";
            if (tiposPF.Contains(tipoDoc))
                req += "/FP";

            // The series list is serialized by Newtonsoft with default settings.
            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(docsSeries);

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(req, Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);
            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = apiServerEstagio.Execute<ServerRequest<List<DataUltimoDocumento>>>(request);

            // Status, body and Dados failures share one generic message and an empty list; the
            // status description is not reported.
            if (response.StatusCode != HttpStatusCode.OK || response.Data == null || response.Data.Dados == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<DataUltimoDocumento>();
            }

            Msg = response.Data.Message;
            return response.Data.Dados;
        }

        /// <summary>
        /// Lists documents the service reports as cancelled or finished. Failures give an empty
        /// list; missing access data gives null.
        /// </summary>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/EstadoDocumentos", Method.GET);

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<EstadoDocumento>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return new List<EstadoDocumento>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<EstadoDocumento>();
            }
            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<EstadoDocumento>() : response2.Data.Dados;
        }

        /// <summary>
        /// Lists document natures from "TipoDocNatureza", with the same result rules as
        /// GetDocsAnuladosOuTerminados.
        /// </summary>
        public List<TipoDocNatureza> GetNaturezaDocs(out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/TipoDocNatureza", Method.GET);

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<TipoDocNatureza>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return new List<TipoDocNatureza>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<TipoDocNatureza>();
            }
            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<TipoDocNatureza>() : response2.Data.Dados;
        }


        /// <summary>
        /// Lists the CAE codes from the service as strings, with the same result rules as
        /// GetDocsAnuladosOuTerminados.
        /// </summary>
        public List<string> GetCAE(out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/CAE", Method.GET);

            request.RequestFormat = DataFormat.Json;

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<string>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return new List<string>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<string>();
            }
            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<string>() : response2.Data.Dados;
        }


        /// <summary>
        /// Retorna o valor pendente dos documentos
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        public List<ValorPendente> ValorPendente(List<string> Ids, bool ForceReload, out string Msg)
        {
            // Returns pending amounts for the distinct ids, answering from the shared cache unless
            // ForceReload. Only uncached ids are posted to "GetValorPendente"; the reply plus
            // cached entries is stored back and returned. Example: ids A, B and C with A cached
            // post [B, C], and the reply for B and C with A appended is stored and returned.
            Msg = "";

            //remover duplicados
            Ids = Ids.Distinct().ToList();

            List<ValorPendente> lstRet = new List<ValorPendente>();

            List<string> lstIds = Ids;

            if (!ForceReload)
            {
                // Keys of the requested ids, used to pick cached values; built outside the lock
                // since ChaveCache only reads instance data.
                var hIds = new HashSet<string>(Ids.Select(ChaveCache), StringComparer.OrdinalIgnoreCase);
                lock (LockValorPendente)
                {
                    // Created lazily under the lock with a case-insensitive comparer, so ids
                    // differing only in case share one entry.
                    if (DicIdDocValorPendente == null)
                        DicIdDocValorPendente = new Dictionary<string, ValorPendente>(StringComparer.OrdinalIgnoreCase);

                    //apenas vai buscar as ids que ainda não estão adicionadas ao dicionário
                    lstIds = Ids.FindAll(IdDoc => !DicIdDocValorPendente.ContainsKey(ChaveCache(IdDoc)));
                    //preencher o valor da lista de retorno
                    lstRet = DicIdDocValorPendente.Where(x => hIds.Contains(x.Key)).Select(y => y.Value).ToList();
                }

                // When every id is cached the method returns without any network call and without
                // checking the access data.
                if (lstIds.Count == 0)
                    return lstRet;
            }

            // On a forced reload every distinct id is requested and no cached value is added to
            // the result.
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/GetValorPendente", Method.POST);
            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(lstIds);

            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = apiServerEstagio.Execute<ServerRequest<List<ValorPendente>>>(request);

            // Failures return an empty list, not null, and leave the cache unchanged.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<ValorPendente>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ValorPendente>();
            }
            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<ValorPendente>();

            var lstValorPendente = response.Data.Dados;

            // Cached values found earlier are appended after the fetched ones, so the result holds
            // fetched items first and cached ones second, not the order of Ids.
            lstValorPendente.AddRange(lstRet);

            //adiciona os registos novos ao dicionário
            lock (LockValorPendente)
            {
                // Writes only into an existing dictionary. If it was cleared since the lookup, or
                // a forced reload runs before any non-forced call created it, results are returned
                // but not cached. An existing key gets the new value.
                if (DicIdDocValorPendente != null)
                {
                    foreach (var item in lstValorPendente)
                    {
                        if (!DicIdDocValorPendente.ContainsKey(ChaveCache(item.IdDoc)))
                        {
                            DicIdDocValorPendente.Add(ChaveCache(item.IdDoc), item);
                        }
                        else
                        {
                            DicIdDocValorPendente[ChaveCache(item.IdDoc)] = item;
                        }

                    }
                }
            }

            return lstValorPendente;
        }


        /// <summary>
        /// Recupera documentos pendentes para multar
        /// </summary>
        /// <param name="di"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public List<DocumentosPendentes> GetDocumentosPendentesParaMultas(DateTime? di, DateTime? df)
        {
            // Each date filter is sent as a yyyyMMdd header only when given, with a 300000 ms
            // timeout. The message stays local, so callers see null for missing access data and an
            // empty list for other failures.
            string Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/PendentesParaMultas", Method.GET);

            if(di.HasValue)
            request.AddHeader("datainicio", di.Value.ToString("yyyyMMdd"));

            if (df.HasValue)
                request.AddHeader("datafim", df.Value.ToString("yyyyMMdd"));

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            apiServerEstagio.Timeout = 300000;
            var response2 = apiServerEstagio.Execute<ServerRequest<List<DocumentosPendentes>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;

                return new List<DocumentosPendentes>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<DocumentosPendentes>();
            }
            Msg = response2.Data.Message;
            if (response2.Data.Dados == null)
                return new List<DocumentosPendentes>();
            else
            {
                // A document whose IdDoc is empty takes the id of its first pending line;
                // documents that already have an id, or have no lines, are left as they are.
                foreach (var itemDC in response2.Data.Dados)
                {
                    if (!String.IsNullOrEmpty(itemDC.IdDoc))
                        continue;

                    if (itemDC.LinhasPendentes.Count == 0)
                        continue;

                    itemDC.IdDoc = itemDC.LinhasPendentes.First().IdDoc;
                }
                return response2.Data.Dados;
            }
        }

        /// <summary>
        /// Lists payment modes from "ModosPagamento"; failures give an empty list and missing
        /// access data null.
        /// </summary>
        public List<ModosPagamento> GetModosPagamento(ref string Msg)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/ModosPagamento", Method.GET);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<ModosPagamento>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return new List<ModosPagamento>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ModosPagamento>();
            }
            Msg = response2.Data.Message;

            if (response2.Data.Dados == null)
                return new List<ModosPagamento>();
            else
            {
                var dados = response2.Data.Dados;
                // Payment modes are reordered by the OrdModoPag setting of the general
                // configuration read through the DBFactory connection string; any error in that
                // step is swallowed and the service's order is kept.
                try
                {
                    //OrdenarModos
                    var connString = DBASE.BaseService.DBFactory.ConnectionString;
                    var gs = new Services.ConfiguracoesGeraisService(connString);
                    var cfg = gs.GetConfiguracoesGerais();
                    dados = Services.ConfiguracoesGeraisService.OrdenaModoPagamento(cfg.OrdModoPag, dados);
                }
                catch
                {

                }


                return dados;
            }
        }

        /// <summary>
        /// Lists VAT codes from "codigosIVA"; failures give an empty list and missing access data
        /// null.
        /// </summary>
        public List<CodigosIVA> GetCodigosIVA(ref string Msg)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/codigosIVA", Method.GET);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<CodigosIVA>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return new List<CodigosIVA>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<CodigosIVA>();
            }
            Msg = response2.Data.Message;
            return response2.Data.Dados == null ? new List<CodigosIVA>() : response2.Data.Dados;
        }

        /// <summary>
        /// Lists bank accounts from "ContasBancarias"; failures give an empty list and missing
        /// access data null.
        /// </summary>
        public List<ContasBancarias> GetContasBancarias(ref string Msg)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/ContasBancarias", Method.GET);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response2 = apiServerEstagio.Execute<ServerRequest<List<ContasBancarias>>>(request);
            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return new List<ContasBancarias>();
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ContasBancarias>();
            }
            Msg = response2.Data.Message;

            return response2.Data.Dados == null ? new List<ContasBancarias>() : response2.Data.Dados;
        }

        /// <summary>
        /// Posts the filter as JSON to "Historico" with a 180000 ms timeout, then gives each
        /// document its Multibanco reference, "" when none, and the Incobravel flag from the local
        /// database.
        /// </summary>
        public List<DocumentosHistorico> GetDocumentosHistorico(ref string Msg, DadosFiltro Filtro)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Documentosv2/Historico", Method.POST);
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Filtro);

            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            apiServerEstagio.Timeout = 180000;
            var response = apiServerEstagio.Execute<ServerRequest<List<DocumentosHistorico>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<DocumentosHistorico>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<DocumentosHistorico>();
            }

            Msg = response.Data.Message;

            if (response.Data.Dados == null)
                return new List<DocumentosHistorico>();
            else
            {
                var dados = response.Data.Dados;

                if (dados.Count > 0)
                {
                    // Distinct ids go to the reference lookup in one call; documents sharing an id
                    // get the same reference.
                    var lstGuids = dados.Select(x => x.Iddoc).Distinct().ToList();
                    var rs = new Services_DBASE.ReferenciasDocService();
                    var dicRefMB = rs.DaDicIdDocReferenciaMBDoDocumento(lstGuids);

                    DBASE.Services.Documentos.DocumentosGeralService dgs = new DBASE.Services.Documentos.DocumentosGeralService();
                    var lstGuidsIncob = dgs.GetIdsDocsIncobraveis();

                    foreach (var item in dados)
                    {
                        //REferenciaMB
                        var tmpRefMB = "";
                        if (dicRefMB.ContainsKey(item.Iddoc))
                        {
                            tmpRefMB = dicRefMB[item.Iddoc];
                        }

                        item.ReferenciaMB = tmpRefMB;

                        if (lstGuidsIncob.Contains(item.Iddoc))
                            item.Incobravel = true;
                    }

                }





                return dados;
            }
        }

        /// <summary>
        /// Posts the filter as JSON to "ExtratoCCGeral/v2" and, for each account, removes detail
        /// lines of ValorExcesso types and flags detail lines of uncollectible documents as
        /// Incobravel.
        /// </summary>
        public List<ContaCorrenteEstruturadaV2> GetContaCorrente(ref string Msg, DadosFiltro Filtro)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Documentosv2/ExtratoCCGeral/v2", Method.POST);
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Filtro);

            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = apiServerEstagio.Execute<ServerRequest<List<ContaCorrenteEstruturadaV2>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<ContaCorrenteEstruturadaV2>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ContaCorrenteEstruturadaV2>();
            }

            Msg = response.Data.Message;

            if (response.Data.Dados == null)
                return new List<ContaCorrenteEstruturadaV2>();
            else
            {
                var dados = response.Data.Dados;
                // Codes of the ValorExcesso types; an empty list removes nothing and keeps the
                // service's header totals.
                var tiposVec = DadosAcesso.GetTiposDocs(new List<TipoDoc> { TipoDoc.ValorExcesso });

                if (dados.Count > 0)
                {
                        DBASE.Services.Documentos.DocumentosGeralService dgs = new DBASE.Services.Documentos.DocumentosGeralService();
                        var lstGuidsIncob = dgs.GetIdsDocsIncobraveis();

                        foreach (var item in dados)
                        {
                            if (tiposVec.Count > 0)
                            {
                                // RemoveAll returns how many lines were dropped, and only a
                                // positive count rebuilds the header from the remaining lines.
                                // Example: remaining debits 100 and 30 and a credit of 50 give
                                // Debito 130, Credito 50 and Saldo 80.
                                var rmTmp = item.LinhasDetalhe.RemoveAll(x => tiposVec.Contains(x.TipoDoc));

                                //apenas atribuir valores ao cabeçalho se tiver removido algo
                                if (rmTmp > 0)
                                {
                                    item.LinhaCabecalho.Debito = item.LinhasDetalhe.Sum(x => x.Debito);
                                    item.LinhaCabecalho.Credito = item.LinhasDetalhe.Sum(x => x.Credito);
                                    item.LinhaCabecalho.Saldo = item.LinhaCabecalho.Debito - item.LinhaCabecalho.Credito;
                                }
                            }

                            foreach (var itemLinha in item.LinhasDetalhe)
                            {
                                // The flag is set on detail lines only; the header line is never
                                // flagged.
                                if (lstGuidsIncob.Contains(itemLinha.IdDoc))
                                    itemLinha.Incobravel = true;
                            }
                        }
                }





                return dados;
            }
        }

        /// <summary>
        /// Lists all settlements; failures give an empty list with Msg, missing access data null.
        /// </summary>
        public List<Liquidacao> GetLiquidacoes(ref string Msg)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Liquidacoes", Method.GET);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = apiServerEstagio.Execute<ServerRequest<List<Liquidacao>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<Liquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<Liquidacao>();
            }

            Msg = response.Data.Message;

            return response.Data.Dados == null ? new List<Liquidacao>() : response.Data.Dados;
        }

        /// <summary>
        /// Lists the settlements of one entity, whose code is appended to the path; result rules
        /// match the parameterless overload.
        /// </summary>
        public List<Liquidacao> GetLiquidacoes(ref string Msg, string CodEntidade)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/Liquidacoes/entidade/" + CodEntidade, Method.GET);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = apiServerEstagio.Execute<ServerRequest<List<Liquidacao>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<Liquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<Liquidacao>();
            }

            Msg = response.Data.Message;

            return response.Data.Dados == null ? new List<Liquidacao>() : response.Data.Dados;
        }

        /// <summary>
        /// Lists all settlement lines; failures give an empty list with Msg, missing access data
        /// null.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/LinhasLiquidacoes", Method.GET);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = apiServerEstagio.Execute<ServerRequest<List<LinhasLiquidacao>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<LinhasLiquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<LinhasLiquidacao>();
            }

            Msg = response.Data.Message;

            return response.Data.Dados == null ? new List<LinhasLiquidacao>() : response.Data.Dados;
        }

        /// <summary>
        /// Lists the settlement lines of one entity, whose code is appended to the path; result
        /// rules match the parameterless overload.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, string CodEntidade)
        {
            Msg = "";

            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Documentosv2/LinhasLiquidacoes/entidade/" + CodEntidade, Method.GET);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = apiServerEstagio.Execute<ServerRequest<List<LinhasLiquidacao>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<LinhasLiquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<LinhasLiquidacao>();
            }

            Msg = response.Data.Message;

            return response.Data.Dados == null ? new List<LinhasLiquidacao>() : response.Data.Dados;
        }

        /// <summary>
        /// Delegates to WsService.GET_Dados with the AnoLetivo value in the path; Msg is reset
        /// first and then set by WsService.
        /// </summary>
        public List<DocumentosHistorico> GetListaDocumentosAgendas(ref string Msg, int AnoLetivo)
        {
            Msg = "";

            WsService apiServerEstagio = new WsService(DadosAcesso, "api/Primavera/Documentosv2/Agendas/Anoletivo/" + AnoLetivo);
            return apiServerEstagio.GET_Dados<DocumentosHistorico>(ref Msg);
        }


        /// <summary>
        /// Saves a sales series by posting it as JSON to "SeriesVendas/gravar" and returns the
        /// saved series, or null with Msg; a readable 200 reply can still return null Dados with
        /// the service's Message.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoVenda(out string Msg, SeriesDocs InfoSerie)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var req = "api/Primavera/Documentosv2/SeriesVendas/gravar";

            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(InfoSerie);
            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(req, Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response2 = apiServerEstagio.Execute<ServerRequest<SeriesDocs>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return null;
            }

            Msg = response2.Data.Message;

            return response2.Data.Dados == null ? null : response2.Data.Dados;
        }

        /// <summary>
        /// Same request and result rules as GravaSerieDocumentoVenda against
        /// "SeriesRecibos/gravar".
        /// </summary>
        public SeriesDocs GravaSerieDocumentoRecibo(out string Msg, SeriesDocs InfoSerie)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var req = "api/Primavera/Documentosv2/SeriesRecibos/gravar";

            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(InfoSerie);
            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(req, Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response2 = apiServerEstagio.Execute<ServerRequest<SeriesDocs>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return null;
            }

            Msg = response2.Data.Message;

            return response2.Data.Dados == null ? null : response2.Data.Dados;
        }

        /// <summary>
        /// Same request and result rules as GravaSerieDocumentoVenda against
        /// "SeriesPendentes/gravar".
        /// </summary>
        public SeriesDocs GravaSerieDocumentoPendente(out string Msg, SeriesDocs InfoSerie)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var req = "api/Primavera/Documentosv2/SeriesPendentes/gravar";

            var jsonStg = Newtonsoft.Json.JsonConvert.SerializeObject(InfoSerie);
            RestClient apiServerEstagio = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(req, Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", jsonStg, ParameterType.RequestBody);

            apiServerEstagio.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response2 = apiServerEstagio.Execute<ServerRequest<SeriesDocs>>(request);

            if (response2.StatusCode != HttpStatusCode.OK)
            {
                Msg = response2.StatusDescription;
                return null;
            }

            //verificar se houve erros a nivel da chamada WS
            if (response2.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return null;
            }

            Msg = response2.Data.Message;

            return response2.Data.Dados == null ? null : response2.Data.Dados;
        }

        /// <summary>
        /// Asks through WsService.GET_Geral whether the document, whose id is appended to the path,
        /// was exported to SAF-T.
        /// </summary>
        public APIResponse<bool> DocumentoExportadoSAFT(string IdDoc)
        {
            WsService apiServerEstagio = new WsService(DadosAcesso, "api/Primavera/Documentosv2/SAFT/DocumentoExportado/" + IdDoc);

            var responseObj = apiServerEstagio.GET_Geral<bool>();

            return responseObj;
        }

        /// <summary>
        /// Asks through WsService.GET_Geral on a Documentosv4 endpoint, with the type code appended
        /// to the path, and returns the service's string result.
        /// </summary>
        public APIResponse<string> DataTipoDocumentoAUL(string TipoDoc)
        {
            WsService apiServerEstagio = new WsService(DadosAcesso, "api/Primavera/Documentosv4/Vendas/TipoAutoLiquidacao//" + TipoDoc);

            var responseObj = apiServerEstagio.GET_Geral<string>();

            return responseObj;
        }

        /// <summary>
        /// Always returns a failed response with BadRequest and a message saying the feature is not
        /// operational; nothing is sent to the service.
        /// </summary>
        public APIResponse<InfoCAE> GravaCAE(InfoCAE dados)
        {
            return new APIResponse<InfoCAE>(null, false, "Esta funcionalidade não está operacional", "", HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// JSON body of the print POSTs. Newtonsoft uses the property names as keys, so renaming
        /// one changes what the service receives. The NIF-specific branches fill valor1, valor2 and
        /// referencia1 with the stored reference and amounts; ImprimirDocumentosV2's main body also
        /// fills NumProcesso, EntidadeRef and the three map settings.
        /// </summary>
        public class ConfigPrintHelper
        {
            public string IDDoc { get; set; }
            public decimal valor1 { get; set; }
            public decimal valor2 { get; set; }
            public string referencia1 { get; set; }
            public string referencia2 { get; set; }
            public decimal cambioeurometical { get; set; }
            public int Via { get; set; }
            public bool A5 { get; set; }
            public bool ComLogotipo { get; set; }
            public string IBAN { get; set; }
            public string NumProcesso { get; set; }
            public string EntidadeRef { get; set; }
            public string MensagensMapa { get; set; }
            public bool EscondeDadosEmpresaMapa { get; set; }
            public bool MostraDebitoMapa { get; set; }
        }
    }
}
