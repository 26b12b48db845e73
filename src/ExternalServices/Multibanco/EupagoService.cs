/*
 * Implements IReferenciasMultibanco against the EuPago REST gateway. The constructor reads the
 * stored EupagoConfig to build credentials. CriarReferencia posts a creation request with the API
 * key and stores each returned reference through SaveReferencia, and CriaReferencias runs it over
 * a batch while reporting progress. GetListaPagamentosParaRecibo works in the other direction: it
 * gets a bearer token from GetToken and the paid references from GetPagamentos. It matches them to
 * locally stored references and to documents from WsFaturacaoDocumentosV2 that still have a
 * pending value, and returns DadosMB rows. _baseUrl and _acesso are read at each call, so
 * SetToTestes only affects calls made after it.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Services.Multibanco;
using Faturacao.ExternalServices.Domain;
using MilaLia.Core.Shared;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;

namespace Faturacao.ExternalServices.Multibanco
{
    public class EupagoService : IReferenciasMultibanco
    {
        /* 
            Produção: https://clientes.eupago.pt/
            Teste: https://sandbox.eupago.pt/
        */


        private string _baseUrl = Properties.Settings.Default.EupagoBaseUrl;

        /// <summary>
        /// ClientId and ClientSecret are sent only by GetToken in the client-credentials grant;
        /// APIkey is sent only as the chave field in CriarReferencia.
        /// </summary>
        public class Autenticacao
        {
            public string ClientId { get; set; }
            public string ClientSecret { get; set; }

            public Autenticacao(string clientId, string clientSecret, string apiKey)
            {
                ClientId = clientId;
                ClientSecret = clientSecret;
                APIkey = apiKey;
            }

            public string APIkey { get; set; }

            public Autenticacao()
            {

            }
        }


        /// <summary>
        /// When no configuration is stored, this holds empty strings instead of null, so
        /// ConfiguracaoValida returns false.
        /// </summary>
        private Autenticacao _acesso;
        /// <summary>
        /// Null when ConfigMultibancoService returns no EupagoConfig.
        /// </summary>
        private EupagoConfig _conf;

        public EupagoService()
        {
            var cNew = new ConfigMultibancoService();
            _conf = cNew.GetConfiguracao<EupagoConfig>();

            if(_conf != null)
            {
                _acesso = new Autenticacao(_conf.ClientId, _conf.ClientSecret, _conf.APIKey);
            }
            else
            {
                _acesso = new Autenticacao("", "", "");
            }
            
        }


        public string GetServiceName()
        {
            return "EUPAGO";
        }

        /// <summary>
        /// Returns an empty string when no configuration was loaded.
        /// </summary>
        public string GetEntidade()
        {
            if (_conf == null)
                return "";
            else
                return _conf.Entidade;
        }



        #region Structs Json

        /// <summary>
        /// Property names match the JSON keys of the creation reply, which RestSharp binds by name;
        /// only sucesso, referencia and resposta are read here.
        /// </summary>
        public class ResponseReferencia
        {
            public bool sucesso { get; set; }
            public int estado { get; set; }
            public string resposta { get; set; }
            public string referencia { get; set; }
            public string valor { get; set; }
            public string entidade { get; set; }
            public string valor_minimo { get; set; }
            public string valor_maximo { get; set; }
            public string data_inicio { get; set; }
            public string data_fim { get; set; }
        }



        /// <summary>
        /// Only access_token is read, by GetToken.
        /// </summary>
        public class ResponseToken
        {
            public string transactionStatus { get; set; }
            public string access_token { get; set; }
            public string code { get; set; }
            public string text { get; set; }
        }

        /// <summary>
        /// GetPagamentos replaces referenceList with only the entries whose status is "paga".
        /// </summary>
        public class ResultEstadoReferencias
        {
            public string transactionStatus { get; set; }
            public string code { get; set; }
            public string text { get; set; }
            public List<EstadoReferencia> referenceList { get; set; }
        }

        /// <summary>
        /// Estado da referencia multibanco
        /// </summary>
        public class EstadoReferencia
        {
            public string reference { get; set; }
            public string amount { get; set; }
            public string datetime { get; set; }
            public string status { get; set; }
            public string identifier { get; set; }
            public string entity { get; set; }
        }
        #endregion



        public static Autenticacao GetAutTestes()
        {
            return new Autenticacao("YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET", "YOUR_API_KEY");
        }

        /// <summary>
        /// Replaces both the address and the credentials, so later token and creation calls go to
        /// the sandbox together.
        /// </summary>
        public void SetToTestes()
        {
            _baseUrl = "https://sandbox.eupago.pt";

            //SANDBOX
            _acesso = GetAutTestes();
        }


        /// <summary>
        /// Cria referencia
        /// </summary>
        /// <param name="idDoc"> ID IDOC </param>
        public APIResponse<string> CriarReferencia(DateTime dataDoc, 
                                                    string idDoc, 
                                                    string serieDoc, 
                                                    double valorDoc, 
                                                    int numeroDoc, 
                                                    string tipoDoc, 
                                                    string utilizadorLog,
                                                    decimal? valorPagar = null,
                                                    string processo = "")
        {
            // responseRef holds the full typed reply; only responseStr, which carries just the
            // reference string, is returned.
            APIResponse<ResponseReferencia> responseRef = new APIResponse<ResponseReferencia>();
            APIResponse<string> responseStr = new APIResponse<string>();

            var client = new RestClient(_baseUrl);
            var request = new RestRequest("clientes/rest_api/multibanco/create", Method.POST);
            request.AddHeader("accept", "application/json");

            // The amount is rounded to two decimal places. The document ID is sent as idExterna,
            // with id fixed at 0.
            var objRef = new
            {
                chave = _acesso.APIkey,
                valor = Utils.Arredonda(valorDoc, 2),
                id = 0,
                idExterna = idDoc
            };

            request.AddJsonBody(objRef);


            var responseInternal = client.Execute<ResponseReferencia>(request);
            // On a non-OK HTTP status, or a reply whose sucesso is false, nothing is saved and
            // responseStr is returned with Success false and the gateway's answer as Message.
            if (responseInternal.StatusCode == System.Net.HttpStatusCode.OK && responseInternal.Data?.sucesso == true)
            {
                try
                {
                    // An exception while saving is caught below. The caller then gets Success
                    // false with the exception message, and no reference value, even though the
                    // gateway answered with success.
                    SaveReferencia(responseInternal.Data.referencia, "", dataDoc, idDoc, serieDoc, valorDoc, numeroDoc, _conf.Entidade, utilizadorLog);

                    responseRef.SetValores(responseInternal.Data, true, "", "", responseInternal.StatusCode);
                    // Copies the success flag, message, details and status into the string
                    // response, with the reference as its value.
                    responseStr.SetValores(responseInternal.Data.referencia, responseRef.Success, responseRef.Message, responseRef.Details, responseRef.StatusCode);
                }
                catch (Exception e)
                {
                    responseRef.SetValores(responseInternal.Data, false, e.Message, e.ToString(), responseInternal.StatusCode);
                    responseStr.SetValores(null, responseRef.Success, responseRef.Message, responseRef.Details, responseRef.StatusCode);
                }

                return responseStr;
            }
            else
            {
                // Covers both an HTTP failure and a reply with sucesso false; the message is the
                // gateway's resposta, or empty when nothing could be bound.
                responseStr.Message = responseInternal.Data?.resposta ?? "";
                return responseStr;
            }
        }

        /// <summary>
        /// Token
        /// Distinção entre Teste e produção é feita no inicio da classe para os urls
        /// </summary>
        public string GetToken()
        {
            // Returns null when the reply cannot be bound or has no token; GetPagamentos treats
            // null or empty as no access.
            var client = new RestClient(_baseUrl);
            var request = new RestRequest("api/auth/token", Method.POST);
            request.AddHeader("accept", "application/json");

            var objRef = new
            {
                grant_type = "client_credentials",
                client_id = _acesso.ClientId,
                client_secret = _acesso.ClientSecret
            };

            request.AddJsonBody(objRef);

            var responseInternal = client.Execute<ResponseToken>(request);
            return responseInternal.Data?.access_token;
        }

        /// <summary>
        /// Obtém lista de pagamentos de uma determinada data
        /// </summary>
        /// <param name="desde">Incluí esta data na listagem</param>
        private ResultEstadoReferencias GetPagamentos(DateTime? desde, DateTime? fim)
        {
            // Without a token, an empty result with a null referenceList is returned, which the
            // caller treats as no payments.
            string token = GetToken();
            if (string.IsNullOrEmpty(token))
            {
                return new ResultEstadoReferencias();
            }

            var client = new RestClient(_baseUrl);
            string urlString = "api/management/v1.02/references/info";

            // start_date is set one day earlier than desde, in yyyy-MM-dd form; with no desde, no
            // start_date is sent.
            if(desde.HasValue)
                urlString = "api/management/v1.02/references/info?start_date=" + desde.Value.AddDays(-1).ToString("yyyy-MM-dd");



            var request = new RestRequest(urlString, Method.GET);
            request.AddHeader("accept", "application/json");
            request.AddHeader("authorization", "Bearer " + token);

            var responseInternal = client.Execute<ResultEstadoReferencias>(request);
            if (responseInternal.StatusCode == System.Net.HttpStatusCode.OK)
            {
                if (responseInternal.Data != null && responseInternal.Data.referenceList != null)
                {
                    // Entries with any status other than "paga" are dropped, so the caller only
                    // sees paid references.
                    var listaFiltrada = responseInternal.Data.referenceList.FindAll(x => x.status == "paga");
                    responseInternal.Data.referenceList = listaFiltrada;
                }
            }

            // On a non-OK status the list is returned without filtering, or null when nothing was
            // bound.
            return responseInternal.Data;
        }


        public ReferenciaGeradaDocFat SaveReferencia(string referenciaGerada,
                                                    string idExterno,
                                                    DateTime dataDoc,
                                                    string idDoc,
                                                    string serieDoc,
                                                    double valorDoc,
                                                    int numeroDoc,
                                                    string entidade,
                                                    string utilizadorLog)
        {
            // Fills one ReferenciaGeradaDocFat row. The auxiliary reference and value fields are
            // set to empty or zero, and ModifiedOn equals CreatedOn. The new ID comes from the
            // value returned by Save.
            var referenciasDocService = new ReferenciasDocService();
            var referenciaDB = new ReferenciaGeradaDocFat();
            referenciaDB.Data = dataDoc;
            referenciaDB.IDDoc = idDoc;
            referenciaDB.ReferenciaGerada = referenciaGerada;
            referenciaDB.ReferenciaGeradaAuxUm = "";
            referenciaDB.TaxaDeCambio = 0;
            referenciaDB.ValorTotalReferenciaGerada = (decimal)valorDoc;
            referenciaDB.ValorTotalReferenciaGeradaAuxUm = 0;
            referenciaDB.CreatedOn = DateTime.Now;
            referenciaDB.Serie = serieDoc;
            referenciaDB.Numero = numeroDoc.ToString();
            referenciaDB.ValorTotalReferenciaGeradaAuxDois = 0;
            referenciaDB.Deleted = false;
            referenciaDB.ReferenciaGeradaAuxDois = "";
            referenciaDB.ModifiedOn = referenciaDB.CreatedOn;
            referenciaDB.ModifiedBy = utilizadorLog;
            referenciaDB.IdIZIPay = "";
            // The ID returned by Save is copied back, so the returned object matches the stored
            // row.
            referenciaDB.Servico = 4; // 4 - EuPago
            referenciaDB.IdExterno = idExterno; // Usado para eupago
            referenciaDB.Entidade = entidade; // Entidade

            var mIdNovo = referenciasDocService.Save(referenciaDB, utilizadorLog);
            referenciaDB.ID = mIdNovo.ID;

            

            return referenciaDB;
        }


        public bool ConfiguracaoValida()
        {
            // All three credentials must be non-empty. A missing configuration therefore fails
            // here, because the constructor then stores empty strings.
            if (_acesso == null || string.IsNullOrEmpty(_acesso.ClientId) || string.IsNullOrEmpty(_acesso.ClientSecret) || string.IsNullOrEmpty(_acesso.APIkey) )
            {
                return false;
            }

            return true;
        }


        public object GetObjectConfigStruct()
        {
            return new EupagoConfig();
        }


        public APIResponse<string> CancelaReferenciaIdDoc(string idDoc)
        {

            // Returns success with status OK without making any request.
            return new APIResponse<string>("", true, "", "", HttpStatusCode.OK);
        }

        public APIResponse<List<string>> CriaReferencias(List<DocumentosHistorico> lst, string utilizadorLog, ProgressReporter pBar)
        {
            List<string> mResult = new List<string>();

            // The bar's maximum is one more than the document count, so it reaches the end only at
            // the final report. With 3 documents the maximum is 4, the loop reports 1, 2 and 3,
            // and "Concluido" reports 4.
            int totalItems = lst.Count + 1;
            int numItemProcessado = 0;
            pBar.SetMinMaxProgressBar(0, totalItems);
            pBar.ReportProgress(numItemProcessado, "", "Carregar dados...");

            // Documents are handled one after another, each with its own HTTP request and database
            // save.
            foreach (DocumentosHistorico docHis in lst)
            {
                string docId = docHis.Iddoc;
                var valorDoc = docHis.ValorTotal;
                
                // A failure for one document does not stop the loop; its message is listed.
                var ret = CriarReferencia(docHis.DataDoc,
                                docId,
                                docHis.Serie,
                                valorDoc,
                                docHis.NumDoc,
                                docHis.TipoDoc,
                                utilizadorLog);
                if (!ret.Success)
                    mResult.Add(ret.Message);

                numItemProcessado++;
                pBar.ReportProgress(numItemProcessado, "", "Processados " + numItemProcessado + " de " + lst.Count);
            }

            pBar.ReportProgress(totalItems, "", "Concluido");

            // Success only when no creation failed.
            return new APIResponse<List<string>>(mResult, mResult.Count == 0 ? true : false, "", "", HttpStatusCode.OK);
        }

        /// <summary>
        /// Results are empty when the configuration is invalid, no paid references come back, none
        /// of them are stored locally, or none of their documents still has a pending value.
        /// </summary>
        public List<Faturacao.Services.DadosMB> GetListaPagamentosParaRecibo(DateTime de, DateTime ate, AcessoServico acesso)
        {
            List<Faturacao.Services.DadosMB> mResult = new List<Services.DadosMB>();
            
            if(ConfiguracaoValida() == false)
            {
                return mResult;
            }

            // Paid references are requested starting one day before de.
            ResultEstadoReferencias pagamentos = GetPagamentos(de, ate);
            if(pagamentos == null || pagamentos.referenceList == null || pagamentos.referenceList.Count == 0)
                return mResult;
            
            var listaPagamentos = pagamentos.referenceList;

            if (listaPagamentos.Count == 0)
                return mResult;

            // Gateway reference numbers used to find the references stored locally for these
            // documents.
            List<string> referenciasComPagamento = listaPagamentos.Select(x => x.reference).ToList();

            //Lista de referências
            ReferenciasDocService referenciasDocService = new ReferenciasDocService();
            List<ReferenciaGeradaDocFat> listaPorPagar = referenciasDocService.GetDocumentosCompletosDasReferenciasEupago(referenciasComPagamento);
            

            // Maps each stored reference to its document ID; if a reference appears twice, the
            // later row wins.
            var listaReferencias = new Dictionary<string, string>(); //ref, doc id
            foreach (ReferenciaGeradaDocFat item in listaPorPagar)
            {
                var auxReferenciaGerada = item.ReferenciaGerada;
                listaReferencias[auxReferenciaGerada] = item.IDDoc; // valor IDDoc
            }

            // Distinct document IDs limit the document query below; with none, no web-service call
            // is made.
            List<string> listaIdsDocsNavManual = listaPorPagar.Select(x => x.IDDoc).Distinct().ToList();
            if(listaIdsDocsNavManual.Count == 0)
                return mResult;

            WsFaturacaoDocumentosV2 mService = new WsFaturacaoDocumentosV2(acesso);


            // Searches by document date from the start of 2000 to the last day of the current
            // year, limited to the types from acesso.GetTiposDocsFaturas and to the collected IDs.
            DateTime limite = new DateTime(DateTime.Now.Year, 12, 31);
            HashSet<string> pedTiposDocs = acesso.GetTiposDocsFaturas();
            DadosFiltro filter = new DadosFiltro(new List<string>(),
                                      new DateTime(2000, 1, 1),
                                      limite,
                                      true,
                                      pedTiposDocs.ToList(),
                                      listaIdsDocsNavManual,
                                      DadosFiltro.DataPesquisa.DataDoc);
            string excecao = "";
            List<DocumentosHistorico> listaDocs = mService.GetDocumentosHistorico(ref excecao, filter);
            // Keeps only documents with a non-zero pending value that are not annulled, so already
            // settled or cancelled documents produce no row.
            List<DocumentosHistorico> listaDocsAutomaticos = listaDocs.FindAll(x => x.ValorPendente != 0 && !x.Anulado);


            // Each paid reference gives at most one row. References with no stored document, or
            // whose document was filtered out above, are skipped.
            foreach(var pagamento in listaPagamentos)
            {
                
                var reference = pagamento.reference;
                var datetime = pagamento.datetime;

                if (!listaReferencias.ContainsKey(reference))
                {
                    continue;
                }

                string idDoc = listaReferencias[reference]; // Do Pagamento traz as referencias do multibanco

                DocumentosHistorico docHistoric = listaDocsAutomaticos.FirstOrDefault(x => x.Iddoc == idDoc);
                if (docHistoric == null)
                {
                    continue;
                }

                var nomeCliente = docHistoric.NomeEnt;
                // Built as type, number and series; TipoDoc "FT", NumDoc 12 and Serie "A" give "FT
                // 12/A".
                var docDes = docHistoric.TipoDoc + " " + docHistoric.NumDoc + "/" + docHistoric.Serie;
                var valor = docHistoric.ValorTotal;
                var dataPag = datetime;
                var dataDoc = docHistoric.DataDoc;

                // The document object travels with the row, with its payment mode set to "MB".
                var doc = new Documento(docHistoric);
                doc.ModoPag = "MB";


                // Processo and NomeCliente both hold the customer name. Valor is the document
                // total, not the pending value, written with two decimals: 1234.5 becomes
                // "1234.50", using the current culture's decimal separator.
                Faturacao.Services.DadosMB dadosMB = new Services.DadosMB()
                {
                    Data = dataDoc,
                    DataPagamento = dataPag,
                    Documento = docDes,
                    Processo = nomeCliente,
                    Referencia = reference,
                    IDDocumento = idDoc,
                    Valor = valor.ToString("0.00"),
                    NomeCliente = docHistoric.NomeEnt,
                    NIF = docHistoric.NIF,
                    DocumentoPrimavera = doc
                };
                mResult.Add(dadosMB);
            }

            return mResult;
        }
    }
}
