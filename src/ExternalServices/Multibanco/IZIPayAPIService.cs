/*
 * Issues, cancels and reconciles Multibanco references for sales documents through the IZIpay REST
 * gateway. The configuration is read once in the constructor and never refreshed. Every gateway
 * call goes through Executa, which first asks GetToken for a new OAuth token, so each operation
 * costs two HTTP calls. The document id sent when a reference is created comes back on paid
 * references, and GetListaPagamentosParaRecibo joins on it against both the stored references and
 * the billing web service's document history.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Services.Multibanco;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Services;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace Faturacao.ExternalServices.Multibanco
{
    /// <summary>
    /// Multibanco reference provider for IZIpay: the gateway issues the reference under the configured entity and
    /// sub-entity (client id and secret give a token); the gateway's id of the reference is kept in IdIZIPay, which
    /// cancelling uses, and the paid references it lists are matched to the unpaid documents.
    /// </summary>
    public class IZIPayAPIService : IReferenciasMultibanco
    {
        /// <summary>
        /// Every request path below is resolved against this address, read from the application
        /// settings.
        /// </summary>
        private string _baseUrl = Properties.Settings.Default.IZIpayBaseUrl;

        /// <summary>
        /// Never null once the constructor has run, so the other members read its fields without
        /// checks.
        /// </summary>
        private IZIpayConfig _conf;

        #region Structs Json

        /// <summary>
        /// Only access_token is read from the token reply; any other fields in the JSON are not
        /// mapped.
        /// </summary>
        public class ResponseToken
        {
            public string access_token { get; set; }
        }

        /// <summary>
        /// The gateway's view of one reference: id is the gateway's own key, and idExterno echoes
        /// the document id sent at creation.
        /// </summary>
        public class ReferenciaIZIpay
        {
            public string id { get; set; }
            public string entidade { get; set; }
            public string referencia { get; set; }
            public decimal valor { get; set; }
            public string idExterno { get; set; }
            public string estado { get; set; }
            /// <summary>
            /// Kept as the gateway's text and copied unchanged into DadosMB.DataPagamento.
            /// </summary>
            public string dataPagamento { get; set; }
        }

        public class ListaReferencias
        {
            /// <summary>
            /// Null when the reply has no list, which the caller treats as no payments.
            /// </summary>
            public List<ReferenciaIZIpay> referencias { get; set; }
        }
        #endregion

        /// <summary>
        /// A missing configuration becomes an empty one, which ConfiguracaoValida rejects.
        /// </summary>
        public IZIPayAPIService()
        {
            ConfigMultibancoService svcConf = new ConfigMultibancoService();
            _conf = svcConf.GetConfiguracao<IZIpayConfig>();
            if (_conf == null)
            {
                _conf = new IZIpayConfig();
            }
        }

        public string GetServiceName()
        {
            return "IZIPay";
        }

        public string GetEntidade()
        {
            return _conf.Entidade;
        }

        public bool ConfiguracaoValida()
        {
            // All four values are needed: client id and secret for the token, entity and
            // sub-entity for creating references. A value made only of spaces counts as present
            // here.
            if (string.IsNullOrEmpty(_conf.ClientId) || string.IsNullOrEmpty(_conf.ClientSecret) || string.IsNullOrEmpty(_conf.Entidade) || string.IsNullOrEmpty(_conf.SubEntidade))
            {
                return false;
            }
            return true;
        }

        public object GetObjectConfigStruct()
        {
            // A new empty instance, not _conf, so the caller gets the settings' shape without the
            // stored values.
            return new IZIpayConfig();
        }

        /// <summary>
        /// Client-credentials grant. Returns null when the call fails or the body has no token, and
        /// Executa turns that into its authentication error.
        /// </summary>
        private string GetToken()
        {
            var client = new RestClient(_baseUrl);
            var request = new RestRequest("oauth/token", Method.POST);
            request.AddHeader("accept", "application/json");
            request.AddJsonBody(new { grant_type = "client_credentials", client_id = _conf.ClientId, client_secret = _conf.ClientSecret });
            var responseInternal = client.Execute<ResponseToken>(request);
            return responseInternal.Data?.access_token;
        }

        /// <summary>
        /// erro is "" on success. When no token is obtained, the response is null and the callers
        /// report Unauthorized. Only status 200 counts as success.
        /// </summary>
        private IRestResponse<T> Executa<T>(RestRequest request, out string erro) where T : new()
        {
            erro = "";
            string token = GetToken();
            if (string.IsNullOrEmpty(token))
            {
                erro = "Sem autenticação no IZIpay";
                return null;
            }
            // The headers are added here, so callers pass requests without them.
            request.AddHeader("accept", "application/json");
            request.AddHeader("authorization", "Bearer " + token);
            var response = new RestClient(_baseUrl).Execute<T>(request);
            if (response.StatusCode != HttpStatusCode.OK)
                erro = "IZIpay: " + (response.StatusCode == 0 ? response.ErrorMessage : response.Content);
            return response;
        }

        /// <summary>
        /// The reference is asked of the gateway for the document's value and stored before success is returned.
        /// </summary>
        public APIResponse<string> CriarReferencia(DateTime dataDoc, string idDoc, string serieDoc, double valorDoc, int numeroDoc, string tipoDoc, string utilizadorLog, decimal? valorPagar, string processo)
        {
            // Checked before any network call; the failure still carries status OK, with Success
            // false.
            if (!ConfiguracaoValida())
                return new APIResponse<string>("", false, "Configuração do IZIpay inválida", "", HttpStatusCode.OK);

            var request = new RestRequest("api/referencias", Method.POST);
            // The value is rounded to cents for the gateway. idDoc goes as idExterno, the key
            // later used to match payments.
            request.AddJsonBody(new { entidade = _conf.Entidade, subEntidade = _conf.SubEntidade, valor = Math.Round(valorDoc, 2), idExterno = idDoc });
            var response = Executa<ReferenciaIZIpay>(request, out string erro);
            if (erro != "")
                return new APIResponse<string>("", false, erro, "", response == null ? HttpStatusCode.Unauthorized : response.StatusCode);
            // If storing fails, the reference already exists at the gateway but is reported as a
            // failure, and its number is not returned.
            try
            {
                SaveReferencia(response.Data.referencia, response.Data.id, dataDoc, idDoc, serieDoc, valorDoc, numeroDoc, _conf.Entidade, utilizadorLog);
                return new APIResponse<string>(response.Data.referencia, true, "", "", HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                return new APIResponse<string>("", false, ex.Message, ex.ToString(), HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// idExterno is the gateway's id of the reference, kept in IdIZIPay.
        /// </summary>
        public ReferenciaGeradaDocFat SaveReferencia(string referenciaGerada, string idExterno, DateTime dataDoc, string idDoc, string serieDoc, double valorDoc, int numeroDoc, string entidade, string utilizadorLog)
        {
            var referenciaDB = new ReferenciaGeradaDocFat();
            referenciaDB.Data = dataDoc;
            referenciaDB.IDDoc = idDoc;
            referenciaDB.ReferenciaGerada = referenciaGerada;
            referenciaDB.ReferenciaGeradaAuxUm = "";
            referenciaDB.ReferenciaGeradaAuxDois = "";
            referenciaDB.TaxaDeCambio = 0;
            // Stored from valorDoc as given, without the rounding applied to the value sent to the
            // gateway.
            referenciaDB.ValorTotalReferenciaGerada = (decimal)valorDoc;
            referenciaDB.ValorTotalReferenciaGeradaAuxUm = 0;
            referenciaDB.ValorTotalReferenciaGeradaAuxDois = 0;
            referenciaDB.CreatedOn = DateTime.Now;
            referenciaDB.ModifiedOn = referenciaDB.CreatedOn;
            referenciaDB.ModifiedBy = utilizadorLog;
            referenciaDB.Serie = serieDoc;
            referenciaDB.Numero = numeroDoc.ToString();
            referenciaDB.Deleted = false;
            // IdIZIPay holds the gateway's key; CancelaReferenciaIdDoc needs it for the DELETE
            // route.
            referenciaDB.IdIZIPay = idExterno;
            referenciaDB.IdExterno = "";
            referenciaDB.Servico = (int)TipoServico.IZIPay;
            referenciaDB.Entidade = entidade;

            // The record's ID comes from the saved copy, so the returned object carries the new
            // key.
            var refTmp = new ReferenciasDocService().Save(referenciaDB, utilizadorLog);
            referenciaDB.ID = refTmp.ID;
            return referenciaDB;
        }

        /// <summary>
        /// Cancels at the gateway the reference stored for the document.
        /// </summary>
        public APIResponse<string> CancelaReferenciaIdDoc(string idDoc)
        {
            ReferenciaGeradaDocFat refDoc = new ReferenciasDocService().DaInfoReferenciaMBDoDocumento(idDoc);
            // Without a gateway key there is nothing to address at IZIpay, so the request is
            // refused before any call.
            if (refDoc == null || string.IsNullOrEmpty(refDoc.IdIZIPay))
                return new APIResponse<string>("", false, "O documento não tem referência IZIpay", "", HttpStatusCode.OK);

            // Only the gateway is asked to delete; the stored record is left as it is.
            var response = Executa<ReferenciaIZIpay>(new RestRequest("api/referencias/" + refDoc.IdIZIPay, Method.DELETE), out string erro);
            if (erro != "")
                return new APIResponse<string>("", false, erro, "", response == null ? HttpStatusCode.Unauthorized : response.StatusCode);
            return new APIResponse<string>(refDoc.ReferenciaGerada, true, "", "", HttpStatusCode.OK);
        }

        /// <summary>
        /// Each document gets its own CriarReferencia call, and a failure does not stop the batch.
        /// Success is true only when the error list is empty.
        /// </summary>
        public APIResponse<List<string>> CriaReferencias(List<DocumentosHistorico> lst, string utilizadorLog, ProgressReporter pBar)
        {
            List<string> lstErros = new List<string>();
            // One step more than the documents, for the final "Concluido". For example, with 3
            // documents the range is 0–4: progress goes 0, 1, 2, 3, then 4.
            var totalRecords = lst.Count + 1;
            int cnt = 0;
            pBar.SetMinMaxProgressBar(0, totalRecords);
            pBar.ReportProgress(cnt, "", "Carregar dados...");
            foreach (DocumentosHistorico docHist in lst)
            {
                APIResponse<string> ret = CriarReferencia(docHist.DataDoc, docHist.Iddoc, docHist.Serie, docHist.ValorTotal, docHist.NumDoc, docHist.TipoDoc, utilizadorLog, null, "");
                if (!ret.Success)
                    lstErros.Add(ret.Message);
                cnt++;
                pBar.ReportProgress(cnt, "", "Processados " + cnt + " de " + lst.Count);
            }
            pBar.ReportProgress(totalRecords, "", "Concluido");
            return new APIResponse<List<string>>(lstErros, lstErros.Count == 0, "", "", HttpStatusCode.OK);
        }

        /// <summary>
        /// One DadosMB per reference paid in the period whose document still has it stored and is neither voided nor
        /// settled.
        /// </summary>
        public List<DadosMB> GetListaPagamentosParaRecibo(DateTime de, DateTime ate, AcessoServico acesso)
        {
            List<DadosMB> lst = new List<DadosMB>();
            // On bad configuration or any gateway error the list is empty, and the error text is
            // not passed on.
            if (!ConfiguracaoValida()) return lst;

            var request = new RestRequest("api/referencias", Method.GET);
            request.AddQueryParameter("estado", "paga");
            // The dates are sent as yyyy-MM-dd, so any time of day in de and ate is dropped.
            request.AddQueryParameter("de", de.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            request.AddQueryParameter("ate", ate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            var response = Executa<ListaReferencias>(request, out string erro);
            if (erro != "" || response.Data?.referencias == null) return lst;

            // The state is checked again here, even though the query already asked for "paga".
            List<ReferenciaIZIpay> pagas = response.Data.referencias.FindAll(x => x.estado == "paga");
            if (pagas.Count == 0) return lst;

            // The gateway carries the document id it was sent; the payment counts only if that document still has
            // this reference stored.
            Dictionary<string, string> dicRefs = new ReferenciasDocService().DaDicIdDocReferenciaMBDoDocumento(pagas.Select(x => x.idExterno).Distinct().ToList());
            // For example, a payment for document X with reference R is kept only if dicRefs[X] is
            // R. A document whose stored reference has since changed is dropped.
            pagas = pagas.FindAll(x => dicRefs.ContainsKey(x.idExterno) && dicRefs[x.idExterno] == x.referencia);
            if (pagas.Count == 0) return lst;

            var wsDoc = new WsFaturacaoDocumentosV2(acesso);
            // The search covers documents dated from 2000-01-01 to the end of the current year, of
            // the invoice types only, and restricted to the ids of the matched payments.
            var filter = new DadosFiltro(new List<string>(), new DateTime(2000, 1, 1), new DateTime(DateTime.Now.Year, 12, 31), true,
                acesso.GetTiposDocsFaturas().ToList(), pagas.Select(x => x.idExterno).Distinct().ToList(), DadosFiltro.DataPesquisa.DataDoc);
            string msgErro = "";
            // The error text is not checked. Documents with nothing pending, or that are voided,
            // drop out here, so settled payments give no row.
            List<DocumentosHistorico> lstDocs = wsDoc.GetDocumentosHistorico(ref msgErro, filter).FindAll(x => x.ValorPendente != 0 && !x.Anulado);

            foreach (ReferenciaIZIpay pag in pagas)
            {
                DocumentosHistorico doc = lstDocs.FirstOrDefault(x => x.Iddoc == pag.idExterno);
                // A payment whose document did not survive the filter above is skipped.
                if (doc == null) continue;
                var docPri = new Documento(doc);
                docPri.ModoPag = "MB";
                // Valor is the document's total, not the amount the gateway reports paid,
                // formatted with the current culture.
                lst.Add(new DadosMB()
                {
                    Data = doc.DataDoc,
                    DataPagamento = pag.dataPagamento,
                    Documento = doc.TipoDoc + " " + doc.NumDoc + "/" + doc.Serie,
                    Processo = doc.NomeEnt,
                    Referencia = pag.referencia,
                    IDDocumento = doc.Iddoc,
                    Valor = doc.ValorTotal.ToString("0.00"),
                    NomeCliente = doc.NomeEnt,
                    NIF = doc.NIF,
                    DocumentoPrimavera = docPri
                });
            }
            return lst;
        }
    }
}
