/*
 * Connects a local billing application to a remote document web service that issues invoices,
 * receipts, credit notes, internal pending documents and document series. Each public method
 * validates its input against the document types in the access data, resolves the client's
 * external id and the remote series id, converts the local document to the service's format and
 * then posts it through WsService, or queries history, detail lines and pending amounts. PDFs come
 * back as bytes from a POST built directly with RestSharp, and lists of PDFs are merged into one.
 * Pending amounts are kept in a static, lock-guarded cache keyed by service address, tax number
 * and document id.
 */
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using IFTHENPAY;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.DBASE;
using Faturacao.DBASE.Services.Multibanco;
using Faturacao.API.V2;
using Faturacao.DBASE.Services.Agendas;
using InovarMais.Core;
using Faturacao.Helpers;
using Faturacao.Services;
using Faturacao.ExternalServices.Multibanco;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    /// <summary>
    /// Implements IDocumentosV2 over the remote service; every call uses the access data given at
    /// construction, so one instance serves one service address and one tax number.
    /// </summary>
    public class DocumentosServiceV2 : IDocumentosV2
    {
        /// <summary>
        /// Keeps the access data that supplies the service URL, the basic-auth credentials and the
        /// configured document types for every later call.
        /// </summary>
        public DocumentosServiceV2(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// Source of the service URL, Nif, Secret and the local-to-remote document type lists; no
        /// method in this class replaces it after construction.
        /// </summary>
        AcessoServico _dadosAcesso;

        /// <summary>
        /// This cache of pending amounts per document id is static, so every instance shares it;
        /// its keys include the access data, and every access is made under LockValorPendente.
        /// CriaRecibo and EstornarRecibo discard it because creating or reversing a receipt
        /// changes what is still owed.
        /// </summary>
        private static Dictionary<string, ValorPendente> DicIdDocValorPendente;

        /// <summary>
        /// Guards every read and write of the static pending-amount cache, because instances on
        /// different threads share it.
        /// </summary>
        private static readonly object LockValorPendente = new object();

        /// <summary>
        /// Drops the whole cache instead of single entries; the next ValorPendente call that does
        /// not force a reload builds a new empty dictionary, and every id is then fetched again.
        /// </summary>
        private static void LimpaCacheValorPendente()
        {
            lock (LockValorPendente)
            {
                if (DicIdDocValorPendente != null)
                {
                    DicIdDocValorPendente.Clear();
                    DicIdDocValorPendente = null;
                }
            }
        }

        /// <summary>
        /// Builds the cache key from the service URL, the Nif and the document id, e.g. URL "U",
        /// Nif "N" and id "45" give "U|N|45". Two services or tax numbers therefore never share an
        /// entry for the same document id.
        /// </summary>
        private string ChaveCache(string idDoc)
        {
            return _dadosAcesso.WsUrl + "|" + _dadosAcesso.Nif + "|" + idDoc;
        }

        /// <summary>
        /// Takes the billing Nif from the client only when a client is present, otherwise an empty
        /// string, and then delegates to the id-based overload.
        /// </summary>
        public byte[] ImprimirDocumentos(Documento Doc, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            Msg = "";
            string nifEnt = Doc.Cliente != null ? Doc.Cliente.NIFFaturacao : "";
            return ImprimirDocumentos(Doc.IDdoc, Doc.TipoDocumento, A5, ComLogotipo, IBAN, cnnIdent, IdVia, taxaEuroMetical, ref Msg, nifEnt);
        }

        /// <summary>
        /// Returns the PDF bytes of one document, or null with Msg set when no access data is
        /// configured. Only document types listed as invoices get bank accounts and a payment
        /// reference in the print request; all other types are sent with both lists empty.
        /// </summary>
        public byte[] ImprimirDocumentos(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg, string nifEnt)
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            // The PDF is fetched with a raw RestSharp client, not WsService, because the response
            // is binary data and not a JSON envelope.
            RestClient client = new RestClient(_dadosAcesso.WsUrl);

            List<InfoIban> listaIbans = new List<InfoIban>();

            List<GenericMBConfig> lstEntInfoMB = new List<GenericMBConfig>();

            var docFaturas = _dadosAcesso.GetTiposDocsFaturas();
            if (docFaturas.Contains(tipoDocumento))
            {
                // Two specific Nif values get an IBAN list fixed in code; for every other Nif the
                // list comes from the general configuration in the central database.
                if (_dadosAcesso.Nif == "5000000000")
                {
                    listaIbans.Add(new InfoIban("Yetu", "AO06.0000.0000.0000.0000.0000.1"));
                    listaIbans.Add(new InfoIban("Standard Bank", "AO06.0000.0000.0000.0000.0000.2"));
                    listaIbans.Add(new InfoIban("BAI", "AO06.0000.0000.0000.0000.0000.3"));
                    listaIbans.Add(new InfoIban("Atlântico", "AO06.0000.0000.0000.0000.0000.4"));
                    listaIbans.Add(new InfoIban("Económico", "AO06.0000.0000.0000.0000.0000.5"));
                }
                else if (_dadosAcesso.Nif == "500000000")
                {
                    listaIbans.Add(new InfoIban("", "PT50000000000000000000000"));
                }
                else
                {
                    string cnn = InovarMais.Core.SQL.GetConnectionString(InovarMais.Core.Shared.BdItem.Central);
                    var s = new Faturacao.Services.ConfiguracoesGeraisService(cnn);
                    var cfg = s.GetConfiguracoesGerais();
                    // The list stays empty when the configuration or its IBAN list is missing, so
                    // the PDF is still requested, only without bank accounts.
                    if (cfg != null && cfg.LstIBANs != null)
                        listaIbans = cfg.LstIBANs;
                }

                // Payment reference data is gathered only for invoice types, with the document id
                // passed to GetReferenciasDocumento.
                lstEntInfoMB = GetReferenciasDocumento(connIdent, idDocumento);
            }

            // Only the id, the copy number, the IBANs and the payment reference entries are
            // serialized into the request body; the id is also repeated in the query string.
            var docPrint = new { ID = idDocumento, Via = IdVia, lstIBan = listaIbans, lstEntInfoMB };

            RestRequest request = new RestRequest("FaturacaoAPI/Documentos/DocToPDF?ID=" + idDocumento, Method.POST);

            var dataJson = JsonConvert.SerializeObject(docPrint);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", dataJson, ParameterType.RequestBody);
            client.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            // Uses the Nif and Secret as HTTP basic credentials; whatever DownloadData returns,
            // including null, is passed straight back to the caller.
            return client.DownloadData(request);
        }

        /// <summary>
        /// Returns at most one payment reference entry for a document, and an empty list whenever
        /// none should be printed. The checks run in order: a payment service must be configured,
        /// the responsible party must not pay by direct debit, the service must have an entity, and
        /// a reference must already exist for the document.
        /// </summary>
        private List<GenericMBConfig> GetReferenciasDocumento(string connIdent, string idDocumento)
        {
            List<GenericMBConfig> result = new List<GenericMBConfig>();

            var cfg = new ConfigMultibancoService();
            var m = cfg.GetService();
            if (m == null)
                return result;

            AgendaService agenda = new AgendaService();
            var resp = agenda.GeResponsavelDoDocumento(idDocumento);

            Mandatos mandatoCliente = null;
            // A responsible party without a Nif is treated as not paying by direct debit, so the
            // reference may still be printed.
            if (resp != null && !string.IsNullOrEmpty(resp.Nif))
            {
                var servMand = new MandatosCliente(connIdent);
                mandatoCliente = servMand.GetNIFAtivo(resp.Nif);

                bool pagtoDD = false;
                // Direct debit counts only with an active mandate for that Nif, and then when
                // PagtmoDD is either unset or true; an active mandate with PagtmoDD false leaves
                // the reference printable.
                if (mandatoCliente != null)
                {
                    if (!resp.PagtmoDD.HasValue)
                    {
                        pagtoDD = true;
                    }
                    else
                    {
                        if (resp.PagtmoDD.Value)
                        {
                            pagtoDD = true;
                        }
                    }
                }
                if (!pagtoDD)
                {
                    mandatoCliente = null;
                }
            }

            // When direct debit applies, no reference is shown, since the amount is collected
            // through the mandate.
            if (mandatoCliente != null)
                return result;

            string entidade = m.GetEntidade();
            if (string.IsNullOrEmpty(entidade))
                return result;

            var serv = new ReferenciasDocService();
            var refGeradas = serv.DaInfoReferenciaMBDoDocumento(idDocumento);
            if (refGeradas == null)
                return result;

            string refGerada = refGeradas.ReferenciaGerada;
            // An entity saved with the generated reference wins over the service's current entity,
            // so older references keep the entity they were issued under.
            if (!string.IsNullOrEmpty(refGeradas.Entidade))
                entidade = refGeradas.Entidade;

            result.Add(new GenericMBConfig(entidade, refGerada, refGeradas.ValorTotalReferenciaGerada));

            return result;

        }

        /// <summary>
        /// Maps a receipt to the id-based overload using its id, type, via and entity Nif.
        /// </summary>
        public byte[] ImprimirRecibo(Domain.Recibos Rec, bool A5, bool ComLogotipo, int IdVia)
        {
            return ImprimirRecibo(Rec.Id, A5, ComLogotipo, Rec.TipoDoc, IdVia, Rec.NifEntidade);
        }

        /// <summary>
        /// Receipts reuse the document PDF endpoint with an empty document type and empty IBAN and
        /// connection, so the invoice branch adds bank accounts and references only if an empty
        /// string is among the invoice types; any message is discarded.
        /// </summary>
        public byte[] ImprimirRecibo(string idDoc, bool A5, bool ComLogotipo, string tipoDoc, int IdVia, string nifEnt)
        {
            string Msg = "";
            return ImprimirDocumentos(idDoc, "", A5, ComLogotipo, "", "", IdVia, 0, ref Msg, nifEnt);
        }

        /// <summary>
        /// Creates a sale document remotely and returns it filled with the remote id, number and
        /// dates. Validation runs in order: credit-note references, client, document type, series,
        /// and for an invoice-receipt the payment mode; the first failure returns a BadRequest
        /// response with nothing sent to the service.
        /// </summary>
        public APIResponse<Documento> CriaDocumento(Documento Doc, string conIdent, string utilizador)
        {
            APIResponse<Documento> retornoAPI = new APIResponse<Documento>();

            var tiposNotaCredito = _dadosAcesso.GetTiposDocsNotaCredito();
            // Every line of a credit note must point to the same invoice. Lines pointing to ids 7,
            // 7 and 7 give one distinct id and RefDocOrig becomes "7"; lines pointing to 7 and 9
            // are rejected, and so is a note with no lines.
            if (tiposNotaCredito.Contains(Doc.TipoDocumento))
            {
                var lstDocRefCred = Doc.LinhasDoc.Select(x => x.IDDoc).Distinct().ToList();
                if (lstDocRefCred.Count == 0)
                {
                    retornoAPI.SetValores(null, false, "A nota de crédito precisa de ter referência a uma fatura", "", System.Net.HttpStatusCode.BadRequest);
                    return retornoAPI;
                }

                if (lstDocRefCred.Count > 1)
                {
                    retornoAPI.SetValores(null, false, "Só é permitido fazer referência produtos de uma fatura na nota de crédito", "", System.Net.HttpStatusCode.BadRequest);
                    return retornoAPI;
                }

                Doc.RefDocOrig = lstDocRefCred.First();

            }

            string Msg = "";
            // The client needs at least a Nif or an entity code, because one of them is used to
            // find the client when the external id is missing.
            if (string.IsNullOrEmpty(Doc.Cliente.Nif) && string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
            {
                retornoAPI.SetValores(null, false, "Cliente inválido", "", System.Net.HttpStatusCode.BadRequest);
                return retornoAPI;
            }

            DadosCliente cli = Doc.Cliente;
            // When the client has no external id yet, it is looked up by entity code first and by
            // Nif only if the code is empty; the client found replaces the one on the document
            // only for the id used in the conversion.
            if (string.IsNullOrEmpty(cli.IDclienteExterno))
            {
                var cliServ = new ClientesService(_dadosAcesso);
                if (!string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
                    cli = cliServ.GetCliente(Doc.Cliente.CodEntidade, out Msg);
                else
                    cli = cliServ.GetClienteNif(Doc.Cliente.Nif, out Msg);                
                if (cli == null)
                {
                    retornoAPI.SetValores(null, false, "Cliente não está gravado no sistema de faturação", "", System.Net.HttpStatusCode.BadRequest);
                    return retornoAPI;
                }
            }
            

            // The map translates the local document type code into the remote type enum; a local
            // type missing from it cannot be issued.
            var mapTipoDoc = SeriesDocs.GetTipoDocInovar_SIGE(_dadosAcesso);
            if (!mapTipoDoc.ContainsKey(Doc.TipoDocumento))
            {
                retornoAPI.SetValores(null, false, "Tipo de documento inválido", "", System.Net.HttpStatusCode.BadRequest);
                return retornoAPI;
            }

            // The series is resolved remotely from its code, the local type and the remote type; a
            // null answer means the service did not know it or did not reply.
            long? idSerie = GetIdSerie(Doc.TipoDocumento, Doc.Serie, mapTipoDoc[Doc.TipoDocumento]);
            if (!idSerie.HasValue)
            {
                retornoAPI.SetValores(null, false, "Série inválida", "", System.Net.HttpStatusCode.BadRequest);
                return retornoAPI;
            }

            // A document dated today gets the current time, so same-day documents keep their
            // creation order; any other date is sent unchanged.
            if (Doc.DataDoc == DateTime.Today)
                Doc.DataDoc = DateTime.Now;

            // The due date is never earlier than the document date, e.g. a due date two days
            // before DataDoc is moved up to DataDoc.
            if (Doc.DataVencimento < Doc.DataDoc)
                Doc.DataVencimento = Doc.DataDoc;

            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/CriarDocumento");
            var docSigo = Doc.ToSIGE(Utils.TryLong(cli.IDclienteExterno), idSerie.Value, _dadosAcesso);

            #region Criar Recibo Automatico (Fatura-Recibo)
            // For an invoice-receipt the payment is posted with the document as one treasury line
            // for the whole total. When the rounded total is zero or below, no payment mode is
            // needed and no treasury line is added.
            if (docSigo.IsFaturaRecibo)
            {
                long idModoPag = 0;
                double totalDoc = Utils.Arredonda(Doc.TotalDocumento, 2);
                if (totalDoc > 0)
                {
                    var lstModos = this.GetModosPagamento(ref Msg);
                    // Payment modes are matched by local movement code, and the mode's external id
                    // becomes the remote payment-mode id.
                    var modo = lstModos.Find(x => x.CodMov == Doc.ModoPag);
                    if (modo == null)
                    {
                        retornoAPI.SetValores(null, false, "Modo de pagamento inválido", "", System.Net.HttpStatusCode.BadRequest);
                        return retornoAPI;
                    }
                    idModoPag = Utils.TryLong(modo.IdExterno);

                    docSigo.LinhasTesouraria = new List<Domain.SIGE.LinhaTesouraria>();
                    var linha = new Domain.SIGE.LinhaTesouraria(idModoPag, 0, 0, (decimal)totalDoc, String.Empty);
                    docSigo.LinhasTesouraria.Add(linha);
                }
            }
            #endregion

            // The original document reference is sent as a nullable long, so a credit note carries
            // the id of the single invoice found above.
            if (!String.IsNullOrEmpty(Doc.RefDocOrig))
                docSigo.refDocumento = Utils.TryLongNull(Doc.RefDocOrig);
            var r = service.POST_DadosV2<SIGEResponse<Documento.SIGE>>(docSigo);
            // No envelope means the call itself failed, so the transport message and status are
            // returned; an envelope with Ok false is a business rejection and is returned as
            // BadRequest.
            if (r.Dados == null)
            {
                retornoAPI.SetValores(null, false, r.Message, "", r.StatusCode);
                return retornoAPI;

            }

            if (!r.Dados.Ok)
            {
                retornoAPI.SetValores(null, false, r.Dados.Message, "", System.Net.HttpStatusCode.BadRequest);
                return retornoAPI;
            }
            else
            {
                // The total is taken from the service's answer, not the local value, because the
                // service computes the final amounts.
                Doc.TotalDocumento = r.Dados.Value.Total;

                Doc.TipoDocExterno = Doc.TipoDocumento;
                // The payment reference is created after the document exists remotely, since it
                // needs the remote id, number and total.
                CheckCriaReferencia(Doc, conIdent, utilizador, r.Dados.Value);
                Doc.SetDadosGravacao(r.Dados.Value.DocumentoID.ToString(), r.Dados.Value.Numero, "", r.Dados.Value.DataDoc, r.Dados.Value.DataCriacao, "");

                retornoAPI.SetValores(Doc, true, "Documento criado com sucesso", "", System.Net.HttpStatusCode.OK);
                return retornoAPI;
            }

        }

        /// <summary>
        /// Creates a payment reference for a newly saved document when the configured payment
        /// service uses the new IFTHENPAY configuration type and the client has no active mandate.
        /// Any exception is swallowed, so a reference failure never undoes or fails the document
        /// creation.
        /// </summary>
        private void CheckCriaReferencia(Documento doc, string conIdent, string utilizador, Documento.SIGE docSige)
        {
            try
            {
                ConfigMultibancoService cfg = new ConfigMultibancoService();
                IReferenciasMultibanco refMB = cfg.GetService();
                if (refMB != null)
                {
                    // The provider is recognised by comparing the runtime type of its
                    // configuration object with a fresh IFTHENPAYConfigNew; any other provider
                    // creates no reference here.
                    if (refMB.GetObjectConfigStruct().GetType() == new IFTHENPAYConfigNew().GetType())
                    {
                        Mandatos mandatoCliente = null;
                        // Unlike GetReferenciasDocumento, only an active mandate is checked here,
                        // not the PagtmoDD flag; a client without a Nif is looked up nowhere and
                        // always gets a reference.
                        if (!string.IsNullOrEmpty(doc.Cliente.Nif))
                        {
                            var servMand = new MandatosCliente(conIdent);
                            mandatoCliente = servMand.GetNIFAtivo(doc.Cliente.Nif);
                        }

                        if (mandatoCliente == null)
                            refMB.CriarReferencia(docSige.DataDoc, docSige.DocumentoID.ToString(), doc.Serie, docSige.Total, docSige.Numero, doc.TipoDocumento, utilizador, null, "");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates an internal pending document with exactly one line, creating its series on the
        /// fly when it does not exist remotely. Returns null with Msg set on any failure, or the
        /// document filled with the remote id and number.
        /// </summary>
        public Documento CriaPendente(Documento Doc, out string Msg)
        {
            Msg = "";

            // An empty series defaults to the four-digit year of DataDoc, so each year gets its
            // own series code.
            if (Doc.Serie == "")
                Doc.Serie = Doc.DataDoc.Year.ToString();

            if (string.IsNullOrEmpty(Doc.Cliente.Nif) && string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
            {
                Msg = "Cliente inválido";
                return null;
            }

            DadosCliente cli = Doc.Cliente;
            if (string.IsNullOrEmpty(cli.IDclienteExterno))
            {
                var cliServ = new ClientesService(_dadosAcesso);
                if (!string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
                    cli = cliServ.GetCliente(Doc.Cliente.CodEntidade, out Msg);
                else
                    cli = cliServ.GetClienteNif(Doc.Cliente.Nif, out Msg);
                if (cli == null)
                {
                    Msg = "Cliente não está gravado no sistema de faturação";
                    return null;
                }
            }

            // Collects the credit-nature ("C") codes among internal document types and
            // current-account types; a document of one of these types is sent as an internal
            // reversal, any other as a plain internal document.
            var tipo = _dadosAcesso.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.DocInterno);
            var documentosContaCorrente = tipo.FindAll(x => x.Natureza == "C").Select(x => x.CodTipoDoc).ToList();
            documentosContaCorrente.AddRange(_dadosAcesso.TipoDocsCC.FindAll(x => x.Natureza == "C").Select(x => x.Documento));


            SeriesDocs.SIGE.TiposDoc tipoDoc = documentosContaCorrente.Contains(Doc.TipoDocumento) ? SeriesDocs.SIGE.TiposDoc.DocumentoInternoEstorno : SeriesDocs.SIGE.TiposDoc.DocumentoInterno;
            long? idSerie = GetIdSerie(Doc.TipoDocumento, Doc.Serie, tipoDoc);
            // A missing or zero series id triggers the creation of a series valid from January 1
            // to December 31 of the document's year, named "Série " followed by the series code.
            if (!idSerie.HasValue || idSerie.Value == 0)
            {
                string siglaSerie = "Série " + Doc.Serie;
                DateTime d1 = new DateTime(Doc.DataDoc.Year, 1, 1);
                DateTime d2 = new DateTime(Doc.DataDoc.Year, 12, 31);

                var serieCriada = this.GravaSerieDocumentoPendente(out Msg, new SeriesDocs(Doc.TipoDocumento, siglaSerie, siglaSerie, Doc.Serie, d1, d2, siglaSerie, "", ""));
                if (serieCriada == null || string.IsNullOrEmpty(serieCriada.IdExterno))
                {
                    Msg = "Série inválida";
                    return null;
                }
                // The new series' external id is used from here on; it is parsed with TryLongNull
                // and used directly as the series id.
                idSerie = Utils.TryLongNull(serieCriada.IdExterno);
            }


            if (Doc.DataDoc == DateTime.Today)
                Doc.DataDoc = DateTime.Now;

            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/CriarDocumento");

            var docSigo = Doc.ToSIGE(Utils.TryLong(cli.IDclienteExterno), idSerie.Value, _dadosAcesso);
            // Only a single-line document is accepted, because that one line becomes the
            // document's value line.
            if (docSigo.ProdutoList.Count == 0 || docSigo.ProdutoList.Count > 1)
            {
                Msg = "Só é permitido ter uma linha para criar o documento";
                return null;
            }

            var Linha = docSigo.ProdutoList.First();
            // The single product line is turned into a description and value pair, and the product
            // list is emptied so the service receives only the value line.
            docSigo.LinhaValor = new Documento.SIGE.LinhaValorDesc(Linha.Descricao, Linha.Price);
            docSigo.ProdutoList.Clear();
            var r = service.POST_DadosV2<SIGEResponse<Documento.SIGE>>(docSigo);
            if (r.Dados == null)
            {
                Msg = r.Message;
                return null;
            }

            if (!r.Dados.Ok)
            {
                Msg = r.Dados.Message;
                return null;
            }
            else
            {
                Doc.TotalDocumento = r.Dados.Value.Total;

                Doc.TipoDocExterno = Doc.TipoDocumento;
                Doc.SetDadosGravacao(r.Dados.Value.DocumentoID.ToString(), r.Dados.Value.Numero, "", r.Dados.Value.DataDoc, r.Dados.Value.DataCriacao, "");

                Msg = "Documento criado com sucesso";
                return Doc;
            }

        }

        /// <summary>
        /// Creates a treasury document with one line and, for a positive amount, one payment line;
        /// unlike CriaPendente it needs an entity code and an existing series and never creates
        /// one.
        /// </summary>
        public Documento CriaDocumentoTesouraria(Documento Doc, out string Msg)
        {
            Msg = "";
            if (string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
            {
                Msg = "Cliente inválido";
                return null;
            }

            DadosCliente cli = Doc.Cliente;
            if (string.IsNullOrEmpty(cli.IDclienteExterno))
            {
                var cliServ = new ClientesService(_dadosAcesso);
                if (!string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
                    cli = cliServ.GetCliente(Doc.Cliente.CodEntidade, out Msg);
                else
                    cli = cliServ.GetClienteNif(Doc.Cliente.Nif, out Msg);
                if (cli == null)
                {
                    Msg = "Cliente não está gravado no sistema de faturação";
                    return null;
                }
            }


            var mapTipoDoc = SeriesDocs.GetTipoDocInovar_SIGE(_dadosAcesso);
            if (!mapTipoDoc.ContainsKey(Doc.TipoDocumento))
            {
                Msg = "tipo de documento inválido";
                return null;
            }

            var tipoDocSige = mapTipoDoc[Doc.TipoDocumento];
            long? idSerie = GetIdSerie(Doc.TipoDocumento, Doc.Serie, tipoDocSige);
            // A null or zero series id is rejected here, whereas CriaDocumento accepts zero.
            if (!idSerie.HasValue || idSerie.Value == 0)
            {
                Msg = "Série inválida";
                return null;
            }


            if (Doc.DataDoc == DateTime.Today)
                Doc.DataDoc = DateTime.Now;

            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/CriarDocumento");
            var docSigo = Doc.ToSIGE(Utils.TryLong(cli.IDclienteExterno), idSerie.Value, _dadosAcesso);
            if (docSigo.ProdutoList.Count == 0 || docSigo.ProdutoList.Count > 1)
            {
                Msg = "Só é permitido ter uma linha para criar o documento";
                return null;
            }

            var Linha = docSigo.ProdutoList.First();
            docSigo.LinhaValor = new Documento.SIGE.LinhaValorDesc(Linha.Descricao, Linha.Price);
            docSigo.ProdutoList.Clear();

            // A payment line is added only for a positive line price, e.g. a price of 30 becomes a
            // treasury line of 30 with the chosen payment mode; a zero or negative price is sent
            // without payment lines and needs no valid payment mode.
            if (Linha.Price > 0)
            {
                long idModoPag = 0;
                var lstModos = this.GetModosPagamento(ref Msg);
                var modo = lstModos.ToList().Find(x => x.CodMov == Doc.ModoPag);
                if (modo == null)
                {
                    Msg = "Modo de pagamento inválido";
                    return null;
                }
                idModoPag = Utils.TryLong(modo.IdExterno);

                docSigo.LinhasTesouraria = new List<Domain.SIGE.LinhaTesouraria>();
                var linha = new Domain.SIGE.LinhaTesouraria(idModoPag, 0, 0, (decimal)Linha.Price, "");
                docSigo.LinhasTesouraria.Add(linha);
            }

            var r = service.POST_DadosV2<SIGEResponse<Documento.SIGE>>(docSigo);
            if (r.Dados == null)
            {
                Msg = r.Message;
                return null;
            }

            if (!r.Dados.Ok)
            {
                Msg = r.Dados.Message;
                return null;
            }
            else
            {
                Doc.TotalDocumento = r.Dados.Value.Total;

                Doc.TipoDocExterno = Doc.TipoDocumento;
                Doc.SetDadosGravacao(r.Dados.Value.DocumentoID.ToString(), r.Dados.Value.Numero, "", r.Dados.Value.DataDoc, r.Dados.Value.DataCriacao, "");

                Msg = "Documento criado com sucesso";
                return Doc;
            }

        }

        /// <summary>
        /// Creates a receipt, or a refund for payment-type documents, that settles the given
        /// documents, all of which must belong to one client. Returns the new receipt filled with
        /// remote data and the client's Nif and codes, or null with Msg set.
        /// </summary>
        public Documento CriaRecibo(List<Documento> LstDoc, string ModoPag, string serie, string TipoDoc, out string Msg, string ContaBancaria, DateTime DataDocumento, string utilizador,
            string Observacoes, string numCheque)
        {
            #region Validar tipoDoc
            // Advance-settlement types are rejected before any other check.
            HashSet<string> tiposPagtosAdiantamentos = _dadosAcesso.GetTiposDocs(new List<TipoDoc>() { Faturacao.ExternalServices.TipoDoc.RegularizacaoAdiantamento });
            if (tiposPagtosAdiantamentos.Contains(TipoDoc))
            {
                Msg = "Tipo de documento não permitido neste momento";
                return null;
            }
            #endregion

            HashSet<string> tiposPagtos = _dadosAcesso.GetTiposDocs(new List<TipoDoc>() { Faturacao.ExternalServices.TipoDoc.PagamentoCliente });
            bool isNotaPagto = tiposPagtos.Contains(TipoDoc);

            // Only documents with an entity code count, so a list whose documents have no codes is
            // refused, and two different codes are refused as mixed clients.
            List<string> entidades = LstDoc.FindAll(x => !String.IsNullOrEmpty(x.Cliente.CodEntidade)).Select(x => x.Cliente.CodEntidade).Distinct().ToList();
            if (entidades.Count == 0)
            {
                Msg = "Não foi possivel criar o recibo";
                return null;
            }

            if (entidades.Count > 1)
            {
                Msg = "O recibo não pode conter documentos de clientes diferentes";
                return null;
            }

            string codEnt = LstDoc.First().Cliente.CodEntidade;
            var cliServ = new ClientesService(_dadosAcesso);
            Msg = "";
            DadosCliente cli = null;
            // If the first document has no entity code, the client is found by that document's Nif
            // instead.
            if (!String.IsNullOrEmpty(codEnt))
                cli = cliServ.GetCliente(codEnt, out Msg);
            else
                cli = cliServ.GetClienteNif(LstDoc.First().Cliente.Nif, out Msg);
            if (cli == null)
                return null;

            #region Validar Serie
            var mapTipoDoc = SeriesDocs.GetTipoDocInovar_SIGE(_dadosAcesso);
            if (!mapTipoDoc.ContainsKey(TipoDoc))
            {
                Msg = "Tipo de documento inválido";
                return null;
            }

            var tipoDoc = mapTipoDoc[TipoDoc];

            long? idSerie = GetIdSerie(TipoDoc, serie, tipoDoc);
            if (!idSerie.HasValue)
            {
                Msg = "Série inválida";
                return null;
            }
            #endregion

            // A refund accepts only non-positive totals and flips their sign, so totals -20 and -5
            // become 20 and 5 on the caller's own documents and the receipt total is 25. A single
            // positive total rejects the whole list.
            if (isNotaPagto)
            {
                if (LstDoc.Exists(x => x.TotalDocumento > 0))
                {
                    Msg = "Este tipo de documento só permite documentos com sinal negativo no total";
                    return null;
                }
                else
                    LstDoc.ForEach(x => x.TotalDocumento = -x.TotalDocumento);
            }

            // Totals are summed and rounded to two decimals, e.g. 10.10 and 5.25 give 15.35.
            double TotalDoc = Math.Round(LstDoc.Sum(x => x.TotalDocumento), 2);

            long idModoPag = 0;
            // A payment mode is needed only for a positive total; at zero or below the
            // payment-mode id stays 0.
            if (TotalDoc > 0)
            {
                var lstModos = this.GetModosPagamento(ref Msg);
                var modo = lstModos.ToList().Find(x => x.CodMov == ModoPag);
                if (modo == null)
                {
                    Msg = "Modo de pagamento inválido";
                    return null;
                }
                idModoPag = Utils.TryLong(modo.IdExterno);
            }

            // The pending-amount cache is emptied before the call, so later reads fetch fresh
            // values whether or not the receipt is created.
            LimpaCacheValorPendente();


            string nomeMetodo = "FaturacaoAPI/Documentos/CriarRecibo";
            // Refunds go to a different endpoint than receipts, chosen by the same flag that
            // flipped the signs.
            if (isNotaPagto)
                nomeMetodo = "FaturacaoAPI/Documentos/CriarRestituicao";
            WsService service = new WsService(_dadosAcesso, nomeMetodo);


            // The receipt starts from the first document's client and no lines; the settled
            // documents travel separately to ToSIGERecibo.
            var DocRecibo = new Documento(LstDoc.First().Cliente, new List<LinhasDocumento>());
            DocRecibo.TipoDocumento = TipoDoc;
            DocRecibo.Serie = serie;
            DocRecibo.Obs = Observacoes;
            if (DataDocumento == DateTime.Today)
                DataDocumento = DateTime.Now;
            DocRecibo.DataDoc = DataDocumento;
            // The bank account is parsed from its string id with TryLong, and the refund flag is
            // passed on so the conversion knows which kind it builds.
            var reciboObj = DocRecibo.ToSIGERecibo(Utils.TryLong(cli.IDclienteExterno), idSerie.Value, idModoPag, LstDoc, _dadosAcesso, Utils.TryLong(ContaBancaria), numCheque, isNotaPagto);
            var r = service.POST_DadosV2<SIGEResponse<Documento.SIGE>>(reciboObj);
            if (r.Dados == null)
            {
                Msg = r.Message;
                return null;
            }

            if (!r.Dados.Ok)
            {
                Msg = r.Dados.Message;
                return null;
            }
            else
            {
                DocRecibo.TotalDocumento = r.Dados.Value.Total;

                DocRecibo.TipoDocExterno = TipoDoc;
                DocRecibo.SetDadosGravacao(r.Dados.Value.DocumentoID.ToString(), r.Dados.Value.Numero, "", r.Dados.Value.DataDoc, r.Dados.Value.DataCriacao, "");
                // The client data from the lookup is copied onto the receipt's client object, so
                // the caller gets its Nif, entity code and billing Nif.
                DocRecibo.Cliente.Nif = cli.Nif;
                DocRecibo.Cliente.CodEntidade = cli.CodEntidade;
                DocRecibo.Cliente.NIFFaturacao = cli.NIFFaturacao;

                return DocRecibo;
            }
        }

        /// <summary>
        /// Downloads a SAF-T file for a date range in two steps: a POST asks the service to
        /// generate it and returns a URL, then a GET with the same basic credentials fetches the
        /// bytes. The file name follows SAFT_dd-MM-yyyy_dd-MM-yyyy.xml for the start and end dates.
        /// </summary>
        public byte[] CriarSAFT(DateTime DataInicial, DateTime DataFinal, int Tipo, out string Msg, out string NomeFicheiro, bool saftRecibos)
        {
            Msg = "";
            NomeFicheiro = string.Format("SAFT_{0}_{1}.xml", DataInicial.ToString("dd-MM-yyyy"), DataFinal.ToString("dd-MM-yyyy"));

            // The receipts-only variant returns null with a message and makes no remote call.
            if (saftRecibos)
            {
                Msg = "Opção ainda não está disponivel";
                return null;
            }

            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GerarSAFT");
            var card = new { DataInicial, DataFinal, GerarSaftRecibo = true, baseUrl = "" };
            var geraSAFT = service.POST_DadosV2<SIGEResponse<string>>(card);
            if (geraSAFT.Dados == null)
            {
                Msg = "Não foi possivel descarregar o SAFT";
                return null;
            }

            if (!geraSAFT.Dados.Ok)
            {
                Msg = geraSAFT.Dados.Message;
                return null;
            }
            // The URL returned by the generation call is used as the client base address, and the
            // request has no resource path.
            RestClient client = new RestClient(geraSAFT.Dados.Value);
            client.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);

            RestRequest request = new RestRequest(Method.GET);
            var bytes = client.DownloadData(request);
            return bytes;
        }

        /// <summary>
        /// Maps request guids to the documents they produced by asking the service which document
        /// id each guid created, then reading those documents from history. Guids without a
        /// document, or whose document is missing from history, are left out.
        /// </summary>
        public List<DocRequestInfo> VerificarPedidos(List<GuidPedidos> ListaGuids, bool Mocambique)
        {
            List<DocRequestInfo> retorno = new List<DocRequestInfo>();

            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDCGuidIdDocumentoRecuperacao");
            var lstGuids = ListaGuids.Select(x => x.Guid).ToList();
            var r = service.POST_DadosV2<SIGEResponse<Dictionary<string, long>>>(lstGuids);
            if (r.Dados == null || r.Dados.Value.Count == 0)
                return retorno;


            var lstIdDocumentos = r.Dados.Value.Select(x => x.Value.ToString()).ToList();
            var dadosFiltro = new DadosFiltro(lstIdDocumentos);
            Dictionary<string, DocumentosHistorico> dicDocs = new Dictionary<string, DocumentosHistorico>();
            string msg = "";
            var lstDocs = this.GetDocumentosHistorico(ref msg, dadosFiltro);
            // Duplicate history rows for one document id keep only the first, which after
            // GetDocumentosHistorico's sort is the earliest introduced.
            foreach (var doc in lstDocs)
            {
                if (!dicDocs.ContainsKey(doc.Iddoc))
                    dicDocs.Add(doc.Iddoc, doc);
            }

            foreach (var item in r.Dados.Value.Keys)
            {
                var iddoc = r.Dados.Value[item].ToString();
                if (!dicDocs.ContainsKey(iddoc))
                    continue;

                var doc = dicDocs[iddoc];
                retorno.Add(new DocRequestInfo(item, iddoc, doc.TipoDoc, doc.Serie, doc.NumDoc, doc.ValorTotal, "", true));
            }

            return retorno;
        }

        /// <summary>
        /// Merges the PDFs of several sale documents into one; returns null for an empty list.
        /// </summary>
        public byte[] ImprimirListaDocumentosVenda(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            List<Stream> retorno = this.ImprimirListaDocumentosVendaS(LstDocs, IdVia, A5, ComLogotipo, IBAN, cnnIdent, txaEuroMetical);
            if (retorno.Count > 0)
                return Utils.JuntarVariosPDFsNumSo(retorno);

            return null;
        }

        /// <summary>
        /// One PDF stream per document, in list order; a single document that fails to print throws
        /// and cancels the whole batch, so no partial set is returned.
        /// </summary>
        public List<Stream> ImprimirListaDocumentosVendaS(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            List<Stream> retorno = new List<Stream>();
            foreach (var item in LstDocs)
            {
                string Msg = "";
                byte[] docPDF = ImprimirDocumentos(item, A5, ComLogotipo, IBAN, cnnIdent, IdVia, txaEuroMetical, ref Msg);
                if (docPDF == null)
                    throw new Exception("O ocorreu um erro ao imprimir. A impressão será cancelada, por favor tente novamente.");

                Stream ms = new MemoryStream(docPDF);
                retorno.Add(ms);
            }

            return retorno;
        }

        /// <summary>
        /// Unlike the sale list, a receipt whose PDF fails is skipped and the rest are still
        /// merged; null is returned only when none printed.
        /// </summary>
        public byte[] ImprimirListaDocumentosRecibo(List<Domain.Recibos> LstDocs, int IdVia, bool A5, bool ComLogotipo)
        {
            List<Stream> retorno = new List<Stream>();
            foreach (var item in LstDocs)
            {
                byte[] docPDF = ImprimirRecibo(item, A5, ComLogotipo, IdVia);
                if (docPDF == null)
                    continue;
                Stream ms = new MemoryStream(docPDF);
                retorno.Add(ms);
            }

            if (retorno.Count > 0)
                return Utils.JuntarVariosPDFsNumSo(retorno);

            return null;
        }

        /// <summary>
        /// Looks up the liquidations of one document through WsFaturacaoDocumentosV3 and returns
        /// the first receipt as a DocumentoLiquidacao, or null when there is none.
        /// </summary>
        public DocumentoLiquidacao RecuperaAUL_FaturaRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            Msg = "";
            var serv = new WsFaturacaoDocumentosV3(_dadosAcesso);
            var r = serv.GetLiquidacoesDocumento(ref Msg, new List<string>() { Doc.IDdoc });
            if (r.Count == 0)
                return null;
            else
            {
                var rec = r.First();
                return new DocumentoLiquidacao()
                {
                    DataDoc = rec.Recibo.DataDoc,
                    IDdoc = rec.Recibo.IdRecibo,
                    Numero = rec.Recibo.NumDoc,
                    Serie = rec.Recibo.Serie,
                    TipoDocumento = rec.Recibo.TipoDoc,
                    TotalDocumento = rec.Recibo.Valor,
                    DescricaoDoc = rec.Recibo.GetNomeDoc()
                };
            }
        }

        public Documento GetDadosDocumento(string CodTipoDoc, string Serie, int Numero, out string Msg)
        {
            Msg = "";
            return null;
        }

        /// <summary>
        /// Builds an account statement from document history, for one client when NIF is given or
        /// for all clients otherwise. An unknown NIF gives an empty list, not an error.
        /// </summary>
        public List<ExtratoDocumentosContaCorrente> GetExtratoDocumentosContaCorrente(string NIF, DateTime DataInicio, DateTime DataFim, out string Msg, bool ignoraDetalhesLiq, bool incluirProForma)
        {
            List<ExtratoDocumentosContaCorrente> retorno = new List<ExtratoDocumentosContaCorrente>();

            Msg = "";
            bool todosClientes = true;
            List<string> LstEntidades = null;
            if (!String.IsNullOrEmpty(NIF))
            {
                ClientesService cliServ = new ClientesService(_dadosAcesso);
                string msg = "";
                var cli = cliServ.GetClienteNif(NIF, out msg);
                if (cli == null)
                    return retorno;

                // The filter takes entity codes, so the NIF is replaced by the client's entity
                // code found above.
                LstEntidades = new List<string>();
                LstEntidades.Add(cli.CodEntidade);
                todosClientes = false;
            }

            List<string> LstTipos = new List<string>();
            // Types include every configured document type, with proformas dropped unless
            // requested, plus every current-account type; Distinct removes codes present in both
            // lists.
            if (incluirProForma)
            {
                LstTipos = _dadosAcesso.TipoDocs.Select(x => x.CodTipoDoc).ToList();
            }
            else
            {
                LstTipos = _dadosAcesso.TipoDocs.FindAll(x => x.TipoIdent != TipoDoc.Proforma).Select(x => x.CodTipoDoc).ToList();                
            }
            LstTipos.AddRange(_dadosAcesso.TipoDocsCC.Select(x => x.Documento));
            LstTipos = LstTipos.Distinct().ToList();

            List<DocumentosHistorico> docsConta = GetDocumentosHistorico(ref Msg, new DadosFiltro(LstEntidades, DataInicio, DataFim, todosClientes, LstTipos, null, DadosFiltro.DataPesquisa.DataDoc));
            bool clientesVerPorCodigo = FaturacaoService.hClientesVerPorCodigo.Contains(_dadosAcesso.Nif);
            foreach (var item in docsConta)
            {
                string ent = item.Entidade;
                // Tax numbers listed in hClientesVerPorCodigo show clients by entity code; all
                // others show them by NIF in the statement's entity column.
                if (!clientesVerPorCodigo)
                    ent = item.NIF;
                retorno.Add(new ExtratoDocumentosContaCorrente(item.Iddoc, item.DataDoc, item.DataVenc, DateTime.MinValue, item.GetNomeDoc(), item.ValorTotal, item.ValorPendente, ent,
                    item.NumDoc, item.TipoDoc, item.Serie, item.NomeEnt, item.ModoPag, item.filial, item.ValorDesconto, item.Anulado, new List<DateTime>(), item.Entidade, item.NIF));
            }



            return retorno;
        }



        /// <summary>
        /// Voiding a receipt is the same remote cancel call as any other document.
        /// </summary>
        public bool AnularRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            return this.AnulaDoc(Doc.IDdoc, out Msg);
        }

        public APIResponse<Documento> EstornarRecibo(DocumentoLiquidacao Doc)
        {
            LimpaCacheValorPendente();

            APIResponse<Documento> retornoAPI = new APIResponse<Documento>();
            return retornoAPI;
        }

        /// <summary>
        /// Cancels a document remotely by its numeric id, which is parsed with TryLong. Returns
        /// false with the transport message, or with the service's message on rejection.
        /// </summary>
        public bool AnulaDoc(string _idDoc, out string Msg)
        {
            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/CancelarDocumento");
            var values = new { DocumentoID = Utils.TryLong(_idDoc) };
            Msg = "";
            var r = service.POST_DadosV2<SIGEResponse<Documento.SIGE>>(values);
            if (r.Dados == null)
            {
                Msg = r.Message;
                return false;
            }

            if (!r.Dados.Ok)
            {
                Msg = r.Dados.Message;
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Launch notes are cancelled through the same call as other documents.
        /// </summary>
        public bool AnulaNotaLancamento(string _idDoc, out string Msg)
        {
            return this.AnulaDoc(_idDoc, out Msg);
        }

        /// <summary>
        /// Returns the detail lines of every internal document for all clients, or an empty list
        /// when there are none or the detail call gives no data.
        /// </summary>
        public List<LinhaPendentes> GetLinhasPendentes(out string Msg)
        {
            Msg = "";


            var lstTiposDoc = _dadosAcesso.GetTiposDocInternos().ToList();
            var dadosFiltro = new DadosFiltro(new List<string>(), true, lstTiposDoc);
            var lstDoc = this.GetDocumentosHistorico(ref Msg, dadosFiltro);
            if (lstDoc.Count == 0)
                return new List<LinhaPendentes>();

            var retorno = this.GetLinhasDocumentos(lstDoc);
            if (retorno == null || retorno.Dados == null)
                return new List<LinhaPendentes>();

            return retorno.Dados;

        }

        /// <summary>
        /// Same as the overload above but for one Nif, passed as the only entry of the filter list
        /// with the all-clients flag off; an empty Nif returns an empty list without any remote
        /// call.
        /// </summary>
        public List<LinhaPendentes> GetLinhasPendentes(string Nif, out string Msg)
        {
            Msg = "";
            if (string.IsNullOrEmpty(Nif))
                return new List<LinhaPendentes>();


            var lstTiposDoc = _dadosAcesso.GetTiposDocInternos().ToList();
            var dadosFiltro = new DadosFiltro(new List<string>() { Nif }, false, lstTiposDoc);
            var lstDoc = this.GetDocumentosHistorico(ref Msg, dadosFiltro);
            var retorno = this.GetLinhasDocumentos(lstDoc);
            if (retorno == null || retorno.Dados == null)
                return new List<LinhaPendentes>();

            return retorno.Dados;
        }

        /// <summary>
        /// Lists remote series for the given local types with one GET per mappable type. Types
        /// missing from the map are skipped, and a failed call adds its message to Msg and moves
        /// on.
        /// </summary>
        public List<SeriesDocs.SIGEsimplificado> GetSeries(out string Msg, List<string> lstTipos)
        {
            List<SeriesDocs.SIGEsimplificado> dadosRetorno = new List<SeriesDocs.SIGEsimplificado>();
            var map = SeriesDocs.GetTipoDocInovar_SIGE(_dadosAcesso);
            WsService serv = null;
            Msg = "";
            HashSet<long> seriesUsadas = new HashSet<long>();
            foreach (var tipoDocInovar in lstTipos)
            {
                if (!map.ContainsKey(tipoDocInovar))
                    continue;
                serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetSeries?TipoDocumento=" + (long)map[tipoDocInovar]);

                var r = serv.GET_GeralV2<SIGEResponse<List<SeriesDocs.SIGEsimplificado>>>();
                if (r.Dados == null || !r.Success)
                {
                    Msg += r.Message + Environment.NewLine;
                    continue;
                }

                // Several local types can map to the same remote type, so the same series comes
                // back more than once; seriesUsadas keeps the first, and series whose own type was
                // not requested are dropped.
                foreach (var item in r.Dados.Value)
                {
                    if (seriesUsadas.Contains(item.Id))
                        continue;

                    if (!lstTipos.Contains(item.TipoDocumento))
                        continue;

                    dadosRetorno.Add(item);
                    seriesUsadas.Add(item.Id);
                }
            }

            return dadosRetorno;
        }

        /// <summary>
        /// Looks up the remote series id by series code, local type code and remote type number in
        /// the query string. Returns null when there is no envelope, otherwise the envelope's
        /// value, which may itself be null.
        /// </summary>
        private long? GetIdSerie(string tipoDoc, string serie, SeriesDocs.SIGE.TiposDoc tipo)
        {
            string Form = string.Format("FaturacaoAPI/Documentos/GetIDSerieBySiglaCodigoTipo?sigla={0}&codigoDocumento={1}&tipoDocumento={2}", serie, tipoDoc, (int)tipo);
            WsService serv2 = new WsService(_dadosAcesso, Form);

            var p = serv2.GET_GeralV2<SIGEResponse<long?>>();
            return p.Dados == null ? null : p.Dados.Value;
        }

        /// <summary>
        /// Series for sale documents of the invoice, debit note, credit note, invoice-receipt and
        /// proforma kinds, converted with the remote id as external id.
        /// </summary>
        public List<SeriesDocs> GetSeriesTipoDOC(out string Msg)
        {
            List<SeriesDocs> dadosRetorno = new List<SeriesDocs>();
            var tiposDoc = _dadosAcesso.TipoDocs.FindAll(x => x.Modulo == ModuloFaturacao.Vendas &&
                         (x.TipoIdent == TipoDoc.Fatura || x.TipoIdent == TipoDoc.NotaDebito || x.TipoIdent == TipoDoc.NotaCredito || x.TipoIdent == TipoDoc.FaturaRecibo ||
                         x.TipoIdent == TipoDoc.Proforma));

            List<string> tipos = tiposDoc.Select(x => x.CodTipoDoc).ToList();

            List<SeriesDocs.SIGEsimplificado> lstSeriesSige = GetSeries(out Msg, tipos);

            foreach (var item in lstSeriesSige)
                dadosRetorno.Add(item.ToSerieDocs(item.Id.ToString()));
            return dadosRetorno;


        }

        /// <summary>
        /// Series for current-account receipts and advance settlements, converted the same way as
        /// the sale series.
        /// </summary>
        public List<SeriesDocs> GetSeriesTipoDOCRE(out string Msg)
        {
            List<SeriesDocs> dadosRetorno = new List<SeriesDocs>();

            var tiposDoc = _dadosAcesso.TipoDocs.FindAll(x => (x.TipoIdent == TipoDoc.Recibo || x.TipoIdent == TipoDoc.RegularizacaoAdiantamento) &&
                                                              x.Modulo == ModuloFaturacao.ContaCorrente);

            List<string> tipos = tiposDoc.Select(x => x.CodTipoDoc).ToList();

            List<SeriesDocs.SIGEsimplificado> lstSeriesSige = GetSeries(out Msg, tipos);

            foreach (var item in lstSeriesSige)
                dadosRetorno.Add(item.ToSerieDocs(item.Id.ToString()));

            return dadosRetorno;
        }

        /// <summary>
        /// Returns receipt settlement lines in a date range with the receipt's entity, type and
        /// number from history; the amounts are not filled in.
        /// </summary>
        public List<LinhasLiq> GetLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            Msg = "";
            List<LinhasLiq> retorno = new List<LinhasLiq>();
            var LstTipos = _dadosAcesso.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Recibo).Select(x => x.CodTipoDoc).ToList();
            var dadosFiltro = new DadosFiltro(null, DataInicio, DataFim, true, LstTipos, null, DadosFiltro.DataPesquisa.DataDoc);

            var lstDoc = this.GetDocumentosHistorico(ref Msg, dadosFiltro);
            if (lstDoc.Count == 0)
                return retorno;

            // Indexing by id drops duplicate history rows, keeping the last one for each receipt.
            Dictionary<string, DocumentosHistorico> dic = new Dictionary<string, DocumentosHistorico>();
            foreach (var item in lstDoc)
            {
                var doc = item;
                dic[doc.Iddoc] = doc;
            }

            var lstKeys = dic.Keys.ToList();

            DocumentosServiceV3 serv = new DocumentosServiceV3(_dadosAcesso);
            // Receipt ids go to the service in groups with size argument 1000; a line whose
            // receipt is not in the index keeps empty entity and type and number 0.
            var lstSplitted = Utils.GetSplittedList(lstKeys, 1000);
            foreach (var item in lstSplitted)
            {
                var retServ = serv.GetLinhasLiquidacoes(ref Msg, item);
                foreach (var item2 in retServ)
                {
                    string ent = "";
                    string tipoDoc = "";
                    int numDoc = 0;
                    string idHist = "";
                    if (dic.ContainsKey(item2.IdRecibo))
                    {
                        var doc = dic[item2.IdRecibo];
                        ent = doc.Entidade;
                        tipoDoc = doc.TipoDoc;
                        numDoc = doc.NumDoc;
                        idHist = doc.ID;
                    }

                    retorno.Add(new LinhasLiq()
                    {
                        Entidade = ent,
                        id = item2.IdRecibo,
                        Serie = item2.Serie,
                        TipoDoc = tipoDoc,
                        NumDoc = numDoc,
                        IdHistorico = idHist,
                        SerieOrig = item2.SerieOrig,
                        NumDocOrig = item2.NumDocOrig,
                        TipoDocOrig = item2.TipoDocOrig,
                    });
                }
            }

            return retorno;
        }

        /// <summary>
        /// Detail lines of all sale documents in a date range; the filter uses the date mode
        /// Nenhum, unlike the statement, which filters on document date.
        /// </summary>
        public List<LinhaPendentes> GetLinhasDocumentos(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            Msg = "";
            var tipoDocs = _dadosAcesso.TipoDocs.FindAll(x => x.Modulo == ModuloFaturacao.Vendas);
            List<string> LstTipos = tipoDocs.Select(x => x.CodTipoDoc).ToList();
            var dadosFiltro = new DadosFiltro(null, DataInicio, DataFim, true, LstTipos, null, DadosFiltro.DataPesquisa.Nenhum);

            var lstDoc = this.GetDocumentosHistorico(ref Msg, dadosFiltro);
            if (lstDoc.Count == 0)
                return new List<LinhaPendentes>();


            var retorno = this.GetLinhasDocumentos(lstDoc);
            // Any chunk failure makes Success false, and then the whole result is discarded here
            // even though other chunks returned lines.
            if (retorno.Dados == null || !retorno.Success)
                return new List<LinhaPendentes>();

            return retorno.Dados;
        }

        /// <summary>
        /// Fetches the detail lines of history documents and tags each line with its document's
        /// type, series, number, entity and Nif. Ids that parse to 0 are skipped; a list with no
        /// usable id returns an empty BadRequest response.
        /// </summary>
        private APIResponse<List<LinhaPendentes>> GetLinhasDocumentos(List<DocumentosHistorico> lstDoc)
        {
            APIResponse<List<LinhaPendentes>> retorno = new APIResponse<List<LinhaPendentes>>();
            List<long> lstDocSIGE = new List<long>();
            Dictionary<string, DocumentosHistorico> dicIdDocPai = new Dictionary<string, DocumentosHistorico>();
            foreach (var item in lstDoc)
            {
                var idDoc = Utils.TryLong(item.Iddoc);
                if (idDoc == 0)
                    continue;

                lstDocSIGE.Add(idDoc);
                dicIdDocPai[item.Iddoc] = item;
            }

            if (lstDocSIGE.Count == 0)
            {
                retorno.SetValores(new List<LinhaPendentes>(), false, "", "", System.Net.HttpStatusCode.BadRequest);
                return retorno;
            }

            // Ids are posted in groups with size argument 2000; a failed group adds its message to
            // a set, so identical errors are reported once, and the other groups still contribute.
            var lstSplitted = Utils.GetSplittedList(lstDocSIGE, 2000);
            var dadosRetorno = new List<LinhaPendentes>();
            var lstErros = new HashSet<string>();
            foreach (var item in lstSplitted)
            {
                WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDetalhes");
                var r = serv.POST_DadosV2<SIGEResponse<List<LinhaPendentes.SIGE>>>(item);
                if (r.Dados == null)
                {
                    lstErros.Add(r.Message);
                    continue;
                }

                if (r.Dados.Value == null || !r.Dados.Ok)
                {
                    lstErros.Add(r.Dados.Message);
                    continue;
                }

                foreach (var item2 in r.Dados.Value)
                {
                    string tipoDoc = "";
                    string serie = "";
                    string numDoc = "";
                    string ent = "";
                    string nif = "";
                    // A returned line whose document is not in the index keeps empty header fields
                    // instead of being dropped.
                    if (dicIdDocPai.ContainsKey(item2.DocumentoID.ToString()))
                    {
                        string iddoc = item2.DocumentoID.ToString();
                        var doc = dicIdDocPai[iddoc];
                        tipoDoc = doc.TipoDoc;
                        serie = doc.Serie;
                        numDoc = doc.NumDoc.ToString();
                        ent = doc.Entidade;
                        nif = doc.NIF;
                    }
                    dadosRetorno.Add(item2.ToLinhaPendendes(ent, nif, tipoDoc, serie, numDoc));
                }
            }

            string Msg = "";
            bool Success = true;
            if (lstErros.Count > 0)
            {
                Msg = string.Join(Environment.NewLine, lstErros);
                Success = false;
            }

            // The status is always OK; partial failure is shown only by Success false and the
            // joined messages, with the lines that did arrive.
            retorno.SetValores(dadosRetorno, Success, Msg, "", System.Net.HttpStatusCode.OK);
            return retorno;
        }


        /// <summary>
        /// Same chunked detail fetch for raw id strings, with no header data available, so every
        /// line's type, series, number, entity and Nif are empty.
        /// </summary>
        public APIResponse<List<LinhaPendentes>> GetLinhasDocumentos(List<string> LstIdsDoc)
        {
            APIResponse<List<LinhaPendentes>> retorno = new APIResponse<List<LinhaPendentes>>();
            List<long> lstDocSIGE = new List<long>();
            foreach (var item in LstIdsDoc)
            {
                var idDoc = Utils.TryLong(item);
                if (idDoc == 0)
                    continue;

                lstDocSIGE.Add(idDoc);
            }

            if (lstDocSIGE.Count == 0)
            {
                retorno.SetValores(new List<LinhaPendentes>(), false, "", "", System.Net.HttpStatusCode.BadRequest);
                return retorno;
            }

            var lstSplitted = Utils.GetSplittedList(lstDocSIGE, 2000);
            var dadosRetorno = new List<LinhaPendentes>();
            var lstErros = new HashSet<string>();
            foreach (var item in lstSplitted)
            {
                WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDetalhes");
                var r = serv.POST_DadosV2<SIGEResponse<List<LinhaPendentes.SIGE>>>(item);
                if (r.Dados == null)
                {
                    lstErros.Add(r.Message);
                    continue;
                }

                if (r.Dados.Value == null || !r.Dados.Ok)
                {
                    lstErros.Add(r.Dados.Message);
                    continue;
                }

                foreach (var item2 in r.Dados.Value)
                    dadosRetorno.Add(item2.ToLinhaPendendes("", "", "", "", ""));
            }

            string Msg = "";
            bool Success = true;
            if (lstErros.Count > 0)
            {
                Msg = string.Join(Environment.NewLine, lstErros);
                Success = false;
            }

            retorno.SetValores(dadosRetorno, Success, Msg, "", System.Net.HttpStatusCode.OK);
            return retorno;
        }

        public List<DataUltimoDocumento> DaUltimaDataDocumento(out string Msg, List<DocSerie> docsSeries, string tipoDoc)
        {
            Msg = "";
            return new List<DataUltimoDocumento>();
        }

        /// <summary>
        /// Reads all invoice and invoice-receipt documents and keeps only voided ones; each is
        /// reported with its display name, id and the voided flag.
        /// </summary>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(out string Msg)
        {
            Msg = "";
            List<EstadoDocumento> retorno = new List<EstadoDocumento>();
            DocumentosServiceV2 serv = new DocumentosServiceV2(_dadosAcesso);
            var lstCC = _dadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Fatura, TipoDoc.FaturaRecibo }).ToList();


            var dadosFiltro = new DadosFiltro(null, true, lstCC);

            var ret = serv.GetDocumentosHistorico(ref Msg, dadosFiltro);
            ret.RemoveAll(x => !x.Anulado);

            foreach (var doc in ret)
                retorno.Add(new EstadoDocumento(doc.GetNomeDoc(), doc.Iddoc, "", doc.Anulado));

            return retorno;
        }

        /// <summary>
        /// Lists the nature of every configured document type followed by every current-account
        /// type, so a code present in both appears twice.
        /// </summary>
        public List<TipoDocNatureza> GetNaturezaDocs(out string Msg)
        {
            Msg = "";
            List<TipoDocNatureza> retorno = new List<TipoDocNatureza>();
            foreach (var item in _dadosAcesso.TipoDocs)
            {
                retorno.Add(new TipoDocNatureza(item.CodTipoDoc, item.Descr, item.Natureza));
            }

            foreach (var item in _dadosAcesso.TipoDocsCC)
            {
                retorno.Add(new TipoDocNatureza(item.Documento, item.Descricao, item.Natureza));
            }

            return retorno;
        }


        /// <summary>
        /// Returns only the activity codes; no envelope or an empty list gives an empty result.
        /// </summary>
        public List<string> GetCAE(out string Msg)
        {
            Msg = "";
            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetCAEs");

            var r = serv.GET_GeralV2<SIGEResponse<List<InfoCAE>>>();
            if (r.Dados == null)
                return new List<string>();

            if (r.Dados.Value == null || r.Dados.Value.Count == 0)
                return new List<string>();

            return r.Dados.Value.Select(x => x.Codigo).ToList();
        }

        /// <summary>
        /// Returns pending and total amounts for document ids, served from the shared cache unless
        /// ForceReload is set. Ids are deduplicated first, e.g. ["10", "10", "11"] becomes ["10",
        /// "11"]; with "10" cached only "11" is fetched, and the result is the fresh 11 followed by
        /// the cached 10.
        /// </summary>
        public List<ValorPendente> ValorPendente(List<string> Ids, bool ForceReload, out string Msg)
        {
            Msg = "";
            Ids = Ids.Distinct().ToList();
            List<ValorPendente> retorno = new List<ValorPendente>();
            List<string> lstSemPend = Ids;

            if (!ForceReload)
            {
                // Key matching ignores case, so ids differing only in letter case share one entry.
                var hIds = new HashSet<string>(Ids.Select(ChaveCache), StringComparer.OrdinalIgnoreCase);
                lock (LockValorPendente)
                {
                    // The dictionary is created lazily on the first cached read after a clear.
                    if (DicIdDocValorPendente == null)
                        DicIdDocValorPendente = new Dictionary<string, ValorPendente>(StringComparer.OrdinalIgnoreCase);

                    lstSemPend = Ids.FindAll(IdDoc => !DicIdDocValorPendente.ContainsKey(ChaveCache(IdDoc)));
                    retorno = DicIdDocValorPendente.Where(x => hIds.Contains(x.Key)).Select(y => y.Value).ToList();
                }

                // When every id is cached, no remote call is made at all.
                if (lstSemPend.Count == 0)
                    return retorno;
            }

            List<ValorPendente> retAUX = new List<ValorPendente>();
            List<long> lst = new List<long>();
            // Only the misses are sent here, or every requested id on a forced reload. An id that
            // does not parse to a positive long is dropped, so "abc" and "0" never reach the service.
            foreach (var id in lstSemPend)
            {
                var idPend = Utils.TryLong(id);
                if (idPend > 0)
                    lst.Add(idPend);
            }
            var serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDocumentosPorPagarDocumentos");
            var retSige = serv.POST_DadosV2<SIGEResponse<List<DocumentosHistorico.SIGE>>>(lst);
            // Msg holds the transport message; on failure only the freshly fetched list is
            // returned, which is empty, so cached hits found above are not returned either.
            Msg = retSige.Message;
            if (retSige.Dados == null || retSige.Dados.Value == null)
                return retAUX;

            if (!retSige.Dados.Ok)
                return retAUX;

            foreach (var item in retSige.Dados.Value)
            {
                ValorPendente vp = new ValorPendente();
                vp.IdDoc = item.DocumentoID.ToString();
                vp.Pendente = item.ValorPorPagar;
                // TotalDocumento reads Total.Value, so each returned item must carry a total.
                vp.TotalDocumento = item.Total.Value;
                retAUX.Add(vp);
            }
            // Fresh values are written to the cache below, and the cached ones are appended after
            // them.

            lock (LockValorPendente)
            {
                // Results are stored only when the dictionary exists; after a forced reload with
                // no earlier cached read, or after a clear, nothing is kept.
                if (DicIdDocValorPendente != null)
                {
                    foreach (var item in retAUX)
                    {
                        var vp = item;
                        if (!DicIdDocValorPendente.ContainsKey(ChaveCache(vp.IdDoc)))
                            DicIdDocValorPendente.Add(ChaveCache(vp.IdDoc), vp);
                        else
                            DicIdDocValorPendente[ChaveCache(vp.IdDoc)] = vp;
                    }
                }
            }
            retAUX.AddRange(retorno);

            return retAUX;
        }

        /// <summary>
        /// Returns the client's pending invoices with their detail lines for fines, reading
        /// pendings from a fixed start date to one year from now; di and df do not narrow this
        /// range.
        /// </summary>
        public List<DocumentosPendentes> GetDocumentosPendentesParaMultas(DateTime? di, DateTime? df)
        {
            var serv = new ClientesService(_dadosAcesso);


            DateTime P_DataFim = DateTime.Now.AddYears(1);
            DateTime P_DataInicio = new DateTime(2000, 1, 1);

            string m = "";
            var retorno = serv.GetPendentes(out m, P_DataInicio, P_DataFim);

            var infoTipos = _dadosAcesso.GetTiposDocsFaturas();
            // Only invoice types are kept; with none left, no detail lines are requested.
            var listaPrincipal = retorno.FindAll(x => infoTipos.Contains(x.TipoDoc));
            if (listaPrincipal.Count == 0)
                return new List<DocumentosPendentes>();

            var lstIds = listaPrincipal.Select(x => x.IdDoc).Distinct().ToList();
            var lstDocs = this.GetLinhasDocumentos(lstIds);
            var dicPend = new Dictionary<string, List<LinhaPendentes>>();
            foreach (var item in lstDocs.Dados)
            {
                // Lines with this one product reference are left out of every document's pending
                // lines.
                if (item.Referencia == "PR0006")
                    continue;

                if (!dicPend.ContainsKey(item.IdDoc))
                    dicPend.Add(item.IdDoc, new List<LinhaPendentes>());
                dicPend[item.IdDoc].Add(item);
            }
            // Each kept document always gets a list, empty when no lines came back for it.
            foreach (var item in listaPrincipal)
            {
                item.LinhasPendentes = new List<LinhaPendentes>();
                if (dicPend.ContainsKey(item.IdDoc))
                    item.LinhasPendentes = dicPend[item.IdDoc];
            }

            return listaPrincipal;
        }

        /// <summary>
        /// Msg holds the transport message when there is no envelope and the service's own message
        /// otherwise; no envelope gives an empty list.
        /// </summary>
        public List<ModosPagamento> GetModosPagamento(ref string Msg)
        {
            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetModosPagamento");

            var r = serv.GET_GeralV2<SIGEResponse<List<ModosPagamento.SIGE>>>();
            Msg = r.Message;
            if (r.Dados == null)
                return new List<ModosPagamento>();

            Msg = r.Dados.Message;
            return ModosPagamento.SIGE.ToModosPagamento(r.Dados.Value);
        }

        /// <summary>
        /// Reads the VAT codes from the products endpoint, with the same message rules as
        /// GetModosPagamento.
        /// </summary>
        public List<CodigosIVA> GetCodigosIVA(ref string Msg)
        {
            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetIva");

            var r = serv.GET_GeralV2<SIGEResponse<List<CodigosIVA.SIGE>>>();
            Msg = r.Message;
            if (r.Dados == null)
                return new List<CodigosIVA>();

            Msg = r.Dados.Message;
            return CodigosIVA.SIGE.ToCodigosIVA(r.Dados.Value);
        }

        /// <summary>
        /// Converts each remote bank entry to a ContasBancarias, with the same message rules as the
        /// other lookups.
        /// </summary>
        public List<ContasBancarias> GetContasBancarias(ref string Msg)
        {
            List<ContasBancarias> retorno = new List<ContasBancarias>();
            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetBancos");

            var r = serv.GET_GeralV2<SIGEResponse<List<ContasBancarias.SIGE>>>();
            Msg = r.Message;
            if (r.Dados == null)
                return new List<ContasBancarias>();

            Msg = r.Dados.Message;
            foreach (var item in r.Dados.Value)
                retorno.Add(item.ToContaBancaria());

            return retorno;
        }

        /// <summary>
        /// Central history query used by most readers here; results come sorted by introduction
        /// date, so the earliest introduced row comes first.
        /// </summary>
        public List<DocumentosHistorico> GetDocumentosHistorico(ref string Msg, DadosFiltro Filtro)
        {
            List<DocumentosHistorico> dadosRetorno = new List<DocumentosHistorico>();

            // Moves the end date to 23:59:59 of its day on the caller's filter object, so
            // documents later that day match, e.g. an end at midnight covers the whole day.
            Filtro.DataFim = new DateTime(Filtro.DataFim.Year
                                         , Filtro.DataFim.Month
                                         , Filtro.DataFim.Day
                                         , 23, 59, 59);

            Msg = "";

            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetHistoricoDocumentos");

            var data = Filtro.ToSige();
            var r = serv.POST_DadosV2<SIGEResponse<List<DocumentosHistorico.SIGE>>>(data);
            Msg = r.Message;
            if (r.Dados == null || r.Dados.Value == null)
                return dadosRetorno;

            Msg = r.Dados.Message;
            foreach (var item in r.Dados.Value)
                dadosRetorno.Add(item.ToDocumentoHistorico());

            dadosRetorno = dadosRetorno.OrderBy(x => x.DataIntroducao).ToList();
            return dadosRetorno;
        }

        /// <summary>
        /// Builds the current account from the local database through FaturacaoService, not the web
        /// service, restricted to the first entity of the filter unless the filter says to ignore
        /// it.
        /// </summary>
        public List<ContaCorrenteEstruturadaV2> GetContaCorrente(ref string Msg, DadosFiltro Filtro)
        {
            Msg = "";
            var f = new FaturacaoService();

            string codEnt = "";
            if (Filtro.LstEntidades != null && Filtro.LstEntidades.Count > 0 && !Filtro.IgnorarLstEntidades)
                codEnt = Filtro.LstEntidades.First();
            var retServ = f.GetContaCorrenteGeral(Faturacao.DBASE.BaseService.DBFactory.ConnectionString, codEnt, Filtro.DataInicio, Filtro.DataFim, false, true);
            List<ContaCorrenteEstruturadaV2> retorno = new List<ContaCorrenteEstruturadaV2>();
            foreach (var item in retServ)
            {
                var linGeral = new ContaCorrenteEstruturadaV2();
                linGeral.LinhaCabecalho = new LinhaPrincipalContaCorrente((decimal)item.LinhaCabecalho.Credito, (decimal)item.LinhaCabecalho.Debito, (decimal)item.LinhaCabecalho.Saldo, item.LinhaCabecalho.NifCliente, item.LinhaCabecalho.NomeCliente);
                linGeral.LinhasDetalhe = new List<LinhaContaCorrente>();
                foreach (var itemServ in item.LinhasDetalhe)
                {
                    // A detail line without a document date gets DateTime.MinValue.
                    DateTime d = DateTime.MinValue;
                    if (itemServ.DataDoc.HasValue)
                        d = itemServ.DataDoc.Value;

                    linGeral.LinhasDetalhe.Add(new LinhaContaCorrente((decimal)itemServ.Credito, (decimal)itemServ.Debito, (decimal)itemServ.Saldo, itemServ.Documento, d, itemServ.TipoDoc, itemServ.Serie, itemServ.Numero, itemServ.IdDoc, itemServ.Pendente, itemServ.Incobravel));
                }
                retorno.Add(linGeral);
            }

            return retorno;
        }

        /// <summary>
        /// Lists every receipt in history as a Liquidacao for all clients.
        /// </summary>
        public List<Liquidacao> GetLiquidacoes(ref string Msg)
        {
            Msg = "";

            var LstTipos = _dadosAcesso.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Recibo).Select(x => x.CodTipoDoc).ToList();
            var dadosFiltro = new DadosFiltro(null, true, LstTipos);
            var lstDoc = this.GetDocumentosHistorico(ref Msg, dadosFiltro);
            List<Liquidacao> retorno = new List<Liquidacao>();
            foreach (var item in lstDoc)
            {
                retorno.Add(new Liquidacao(item.NomeEnt, item.NIF, item.Iddoc, item.Entidade, item.DataDoc, item.TipoDoc, item.Serie, item.NumDoc, item.ValorTotal, item.DataUltimaActualizacao, item.ModoPag, "", item.DataIntroducao));
            }
            return retorno;
        }

        /// <summary>
        /// Receipts restricted to the given ids; a null or empty list returns an empty result
        /// without any remote call.
        /// </summary>
        public List<Liquidacao> GetLiquidacoesIds(List<string> idsRecibo)
        {
            string Msg = "";
            List<Liquidacao> retorno = new List<Liquidacao>();
            if (idsRecibo == null || idsRecibo.Count == 0)
                return retorno;

            var LstTipos = _dadosAcesso.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Recibo).Select(x => x.CodTipoDoc).ToList();
            var dadosFiltro = new DadosFiltro(null, true, LstTipos, idsRecibo);
            var lstDoc = this.GetDocumentosHistorico(ref Msg, dadosFiltro);
            foreach (var item in lstDoc)
            {
                retorno.Add(new Liquidacao(item.NomeEnt, item.NIF, item.Iddoc, item.Entidade, item.DataDoc, item.TipoDoc, item.Serie, item.NumDoc, item.ValorTotal, item.DataUltimaActualizacao, item.ModoPag, "", item.DataIntroducao));
            }
            return retorno;
        }

        /// <summary>
        /// Receipts for one entity code, with the all-clients flag off.
        /// </summary>
        public List<Liquidacao> GetLiquidacoes(ref string Msg, string CodEntidade)
        {
            Msg = "";

            var LstTipos = _dadosAcesso.TipoDocs.FindAll(x => x.TipoIdent == TipoDoc.Recibo).Select(x => x.CodTipoDoc).ToList();
            var dadosFiltro = new DadosFiltro(new List<string>() { CodEntidade }, false, LstTipos);
            var lstDoc = this.GetDocumentosHistorico(ref Msg, dadosFiltro);
            List<Liquidacao> retorno = new List<Liquidacao>();
            foreach (var item in lstDoc)
            {
                retorno.Add(new Liquidacao(item.NomeEnt, item.NIF, item.Iddoc, item.Entidade, item.DataDoc, item.TipoDoc, item.Serie, item.NumDoc, item.ValorTotal, item.DataUltimaActualizacao, item.ModoPag, "", item.DataIntroducao));
            }
            return retorno;
        }

        /// <summary>
        /// Settlement lines for every receipt, each stamped with its receipt's date; receipts are
        /// indexed by id first, so each id is sent once, in groups with size argument 2000.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg)
        {
            Msg = "";
            var lst = this.GetLiquidacoes(ref Msg);
            if (lst == null || lst.Count == 0)
                return new List<LinhasLiquidacao>();

            Dictionary<string, Liquidacao> dicLiqs = new Dictionary<string, Liquidacao>();
            foreach (var item in lst)
            {
                dicLiqs[item.IdRecibo] = item;
            }

            var lstKeys = dicLiqs.Keys.ToList();
            var dServ = new DocumentosServiceV3(_dadosAcesso);
            List<LinhasLiquidacao> lstRetorno = new List<LinhasLiquidacao>();
            var lstSplitted = Utils.GetSplittedList(lstKeys, 2000);
            foreach (var itemLst in lstSplitted)
            {
                var serv = dServ.GetLinhasLiquidacoes(ref Msg, itemLst);
                lstRetorno.AddRange(serv);
            }
            foreach (var item in lstRetorno)
            {
                if (dicLiqs.ContainsKey(item.IdRecibo))
                    item.DataRecibo = dicLiqs[item.IdRecibo].DataDoc;
            }

            return lstRetorno;
        }

        /// <summary>
        /// Settlement lines for one entity's receipts in a single call without grouping; DataRecibo
        /// is not stamped here.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, string CodEntidade)
        {
            Msg = "";
            var lst = this.GetLiquidacoes(ref Msg, CodEntidade);
            if (lst == null || lst.Count == 0)
                return new List<LinhasLiquidacao>();

            List<string> idRecs = lst.Select(x => x.IdRecibo).ToList();

            var dServ = new DocumentosServiceV3(_dadosAcesso);
            var serv = dServ.GetLinhasLiquidacoes(ref Msg, idRecs);
            return serv;
        }

        public List<DocumentosHistorico> GetListaDocumentosAgendas(ref string Msg, int AnoLetivo)
        {
            Msg = "";
            return new List<DocumentosHistorico>();
        }

        /// <summary>
        /// Resolves the remote id of a document type by asking for all remote types of its kind and
        /// matching the name exactly against the local code. Unmapped codes, empty replies and no
        /// match all give null.
        /// </summary>
        public long? GetIdTipoDoc(string tipoDoc)
        {
            var map = SeriesDocs.GetTipoDocInovar_SIGE(_dadosAcesso);
            if (!map.ContainsKey(tipoDoc))
                return null;

            var tipoSige = (int)map[tipoDoc];

            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetIDTipoDocumentoByTipo?tipoDocumento=" + tipoSige);

            var r = serv.GET_GeralV2<SIGEResponse<List<NamedItem>>>();
            if (r.Dados == null)
                return null;

            if (r.Dados.Value == null || r.Dados.Value.Count == 0)
                return null;

            var idTipo = r.Dados.Value.Find(x => x.Name == tipoDoc);
            if (idTipo == null)
                return null;

            return idTipo.ID;



        }

        /// <summary>
        /// Saves a series remotely and writes the returned id into InfoSerie.IdExterno; the same
        /// object is returned, and it keeps its old IdExterno if the service gives no id.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoVenda(out string Msg, SeriesDocs InfoSerie)
        {
            Msg = "";

            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/SaveSerie");
            var toSige = InfoSerie.ToSIGECompleto(_dadosAcesso);
            var r = serv.POST_DadosV2<SIGEResponse<long?>>(toSige);
            if (r.Dados == null)
            {
                Msg = "Ocorreu um erro inesperado";
                return null;
            }

            Msg = r.Dados.Message;

            if (!r.Dados.Ok)
                return null;

            if (r.Dados.Value.HasValue)
                InfoSerie.IdExterno = r.Dados.Value.ToString();

            return InfoSerie;

        }

        /// <summary>
        /// Same save call as GravaSerieDocumentoVenda; receipt series need no extra adjustment.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoRecibo(out string Msg, SeriesDocs InfoSerie)
        {
            Msg = "";

            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/SaveSerie");
            var toSige = InfoSerie.ToSIGECompleto(_dadosAcesso);
            var r = serv.POST_DadosV2<SIGEResponse<long?>>(toSige);
            if (r.Dados == null)
            {
                Msg = "Ocorreu um erro inesperado";
                return null;
            }

            Msg = r.Dados.Message;

            if (!r.Dados.Ok)
                return null;

            if (r.Dados.Value.HasValue)
                InfoSerie.IdExterno = r.Dados.Value.ToString();

            return InfoSerie;
        }

        /// <summary>
        /// Saves a series for internal pending documents; a type the conversion leaves Indefinido
        /// is sent as DocumentoInterno, so the service always gets a concrete type.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoPendente(out string Msg, SeriesDocs InfoSerie)
        {
            Msg = "";

            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/SaveSerie");
            var toSige = InfoSerie.ToSIGECompleto(_dadosAcesso);
            if (toSige.TiposDocumento == SeriesDocs.SIGE.TiposDoc.Indefinido)
                toSige.TiposDocumento = SeriesDocs.SIGE.TiposDoc.DocumentoInterno;

            var r = serv.POST_DadosV2<SIGEResponse<long?>>(toSige);
            if (r.Dados == null)
            {
                Msg = "Ocorreu um erro inesperado";
                return null;
            }

            Msg = r.Dados.Message;

            if (!r.Dados.Ok)
                return null;

            if (r.Dados.Value.HasValue)
                InfoSerie.IdExterno = r.Dados.Value.ToString();

            return InfoSerie;
        }

        /// <summary>
        /// Always answers that the document is not exported, with Success true, without asking the
        /// service.
        /// </summary>
        public APIResponse<bool> DocumentoExportadoSAFT(string IdDoc)
        {
            APIResponse<bool> response = new APIResponse<bool>();
            response.SetValores(false, true, "", "", System.Net.HttpStatusCode.OK);
            return response;
        }

        public APIResponse<string> DataTipoDocumentoAUL(string TipoDoc)
        {
            return new APIResponse<string>();
        }

        /// <summary>
        /// Saves an activity code and, on success, writes the returned id into the same InfoCAE
        /// object; a missing envelope gives a BadRequest response with no message.
        /// </summary>
        public APIResponse<InfoCAE> GravaCAE(InfoCAE dados)
        {
            WsService serv = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/SaveCAE");
            var r = serv.POST_DadosV2<SIGEResponse<long>>(dados);
            if (r.Dados == null)
                return new APIResponse<InfoCAE>(null, false, "", "", System.Net.HttpStatusCode.BadRequest);
            if (!r.Dados.Ok)
                return new APIResponse<InfoCAE>(null, false, r.Dados.Message, "", System.Net.HttpStatusCode.BadRequest);
            else
            {
                dados.ID = r.Dados.Value;
                return new APIResponse<InfoCAE>(dados, true, "", "", System.Net.HttpStatusCode.OK);
            }
        }
    }
}
