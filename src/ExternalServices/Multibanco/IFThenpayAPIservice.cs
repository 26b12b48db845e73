/*
 * Implements the Multibanco reference provider for IFThenPay, using a configuration loaded once in
 * the constructor. CriarReferencia asks the IFTHENPAY Generator for a reference and hands it to
 * SaveReferencia, which stores it together with an amount that includes a fine; CriaReferencias
 * repeats this for a list while reporting progress. GetListaPagamentosParaRecibo works the other
 * way: GetPagamentos fetches payments over HTTP, their references are matched to stored documents,
 * and documents still pending become DadosMB entries for receipts. On both paths references are
 * kept in the spaced "123 456 789" form, so stored and paid references compare equal.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Services.Multibanco;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Services; 
using InovarMais.Core;
using InovarMais.Core.Shared;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using IFTHENPAY;

namespace Faturacao.ExternalServices.Multibanco
{
    public class IFThenpayAPIservice : IReferenciasMultibanco
    {

        /// <summary>
        /// Pieces of the XML string envelope that GetPagamentos strips from the response body to
        /// leave bare JSON.
        /// </summary>
        const string headerUm = @"<?xml version=""1.0"" encoding=""utf-8""?>";
        const string headerDois = @"<string xmlns=""https://www.ifthensoftware.com/"">";
        const string schars = "\r\n";
        const string footer = @"</string>";

        /// <summary>
        /// Not null after construction: when no stored configuration exists, an empty
        /// IFTHENPAYConfigNew is used, which ConfiguracaoValida then reports as invalid.
        /// </summary>
        IFTHENPAYConfigNew _conf;

        /// <summary>
        /// Deserialization target for one entry of the JSON array returned by the payments request;
        /// a non-empty MensagemErro marks an entry that GetListaPagamentosParaRecibo discards.
        /// </summary>
        public class Pagamento
        {
            public string Entidade { get; set; }
            public object SubEntidade { get; set; }
            public string Referencia { get; set; }
            public string Valor { get; set; }
            public string Id { get; set; }
            public string DtHrPagamento { get; set; }
            public string Processamento { get; set; }
            public string Terminal { get; set; }
            public string Tarifa { get; set; }
            public string ValorLiquido { get; set; }
            public string CodigoErro { get; set; }
            public string MensagemErro { get; set; } 
        }

        public IFThenpayAPIservice()
        {
            ConfigMultibancoService svcConf = new ConfigMultibancoService();
            _conf = svcConf.GetConfiguracao<IFTHENPAYConfigNew>();
            if (_conf == null)
            {
                _conf = new IFTHENPAYConfigNew();
            }
        }

        #region IReferenciasMultibancoService
        public string GetServiceName()
        {
            return "IFThenPay";
        }

        public APIResponse<string> CriarReferencia(DateTime dataDoc, string idDoc, string serieDoc, double valorDoc, int numeroDoc, string tipoDoc, string utilizadorLog, decimal? valorPagar, string processo)
        {
            Generator objDotPayment = new Generator();
            // The document number is passed as the order id and the amount is converted to
            // decimal; the entity and subentity come from the loaded configuration.
            Generator.GeneratorResult resultado = objDotPayment.Generate(_conf.Entidade, _conf.Subentidade, numeroDoc.ToString(), Convert.ToDecimal(valorDoc));
            // Every branch answers with HttpStatusCode.OK, so callers must check Success, as
            // CriaReferencias does.
            if (resultado.Success)
            {
                try
                {
                    SaveReferencia(resultado.Result, "", dataDoc, idDoc, serieDoc, valorDoc, numeroDoc, _conf.Entidade, utilizadorLog);
                    return new APIResponse<string>(resultado.Result, true, resultado.Message, "", HttpStatusCode.OK);
                }
                catch (Exception ex)
                {
                    // A failure while saving becomes an unsuccessful response carrying the
                    // exception message, and the generated reference is not returned.
                    return new APIResponse<string>("", false, ex.Message, "", HttpStatusCode.OK);
                }
            }
            else
                return new APIResponse<string>("", false, resultado.Message, "", HttpStatusCode.OK);
        }

        public ReferenciaGeradaDocFat SaveReferencia(string referenciaGerada, string idExterno, DateTime dataDoc, string idDoc, string serieDoc, double valorDoc, int numeroDoc, string entidade, string utilizadorLog)
        {
            // Calcula o valor que será a pagar com multa
            string strCon = SQL.GetConnectionString(BdItem.GESTAO);
            MultasServices svc = new MultasServices(strCon);
            List<Multa> lstMultas = svc.GetMultas();
            // Only the fine whose DiaDe is 11 is used; if there is none, the rate stays 0 and the
            // amount with the fine equals the document total.
            Multa mult = lstMultas.FirstOrDefault(x => x.DiaDe == 11);
            decimal taxaMulta = 0;
            if (mult != null)
                taxaMulta = mult.Taxa;
            decimal cem = 100;
            decimal vlrTotal = (decimal)valorDoc;
            // Taxa is a percentage: for a total of 50 and a rate of 10, (10 / 100 + 1) * 50 = 55,
            // which is then rounded to two decimals with halves away from zero.
            decimal vlrAPagarComMulta = taxaMulta == 0 ? vlrTotal : ((taxaMulta / cem) + 1) * vlrTotal;
            vlrAPagarComMulta = Math.Round(vlrAPagarComMulta, 2, MidpointRounding.AwayFromZero);
            ReferenciasDocService svcReferenciasDoc = new ReferenciasDocService();
            string referenciaFormatada = referenciaGerada;
            // A nine-character reference such as "123456789" becomes "123 456 789"; any other
            // length is stored unchanged.
            if (referenciaFormatada.Length == 9)
            {
                var refPart1 = new string(referenciaFormatada.Take(3).ToArray());
                var refPart2 = new string(referenciaFormatada.Skip(3).Take(3).ToArray());
                var refPart3 = new string(referenciaFormatada.Skip(6).Take(3).ToArray());
                referenciaFormatada = string.Format("{0} {1} {2}", refPart1, refPart2, refPart3);
            }

            ReferenciaGeradaDocFat refGerada = new ReferenciaGeradaDocFat();
            refGerada.Data = dataDoc;
            refGerada.IDDoc = idDoc;
            refGerada.ReferenciaGerada = referenciaFormatada;
            refGerada.CreatedOn = DateTime.Now;
            refGerada.Serie = serieDoc;
            refGerada.Numero = numeroDoc.ToString();
            refGerada.ValorTotalReferenciaGerada = (decimal)valorDoc;
            // The amount with the fine goes in the AuxDois value, while ValorTotalReferenciaGerada
            // keeps the original total.
            refGerada.ValorTotalReferenciaGeradaAuxDois = vlrAPagarComMulta;
            refGerada.ValorTotalReferenciaGeradaAuxUm = 0;
            refGerada.Deleted = false;
            refGerada.ReferenciaGeradaAuxDois = "";
            refGerada.ModifiedOn = DateTime.Now;
            refGerada.ModifiedBy = utilizadorLog;
            refGerada.TaxaDeCambio = 0;
            refGerada.Servico = 1; // Multibanco
            refGerada.IdExterno = "";
            refGerada.Entidade = entidade;

            // Guarda na base de dados
            var refTmp = svcReferenciasDoc.Save(refGerada, utilizadorLog);
            // Copies the id assigned by the save back onto the returned object.
            refGerada.ID = refTmp.ID;
            return refGerada;
        }

        public APIResponse<string> CancelaReferenciaIdDoc(string idDoc)
        {
            return new APIResponse<string>("", true, "", "", HttpStatusCode.OK);
        }

        public bool ConfiguracaoValida()
        {
            if (_conf == null || string.IsNullOrEmpty(_conf.Entidade) || string.IsNullOrEmpty(_conf.Subentidade) || string.IsNullOrEmpty(_conf.APIKey))
            {
                return false;
            }
            return true;
        }

        public object GetObjectConfigStruct()
        {
            return new IFTHENPAYConfigNew();
        }

        public APIResponse<List<string>> CriaReferencias(List<DocumentosHistorico> lst, string utilizadorLog, ProgressReporter pBar)
        {
            List<string> lstErros = new List<string>();
            // The maximum is one above the item count, so the final "Concluido" report sits past
            // the last processed item; with an empty list only the start and end reports occur.
            var totalRecords = lst.Count + 1;
            int cnt = 0;
            pBar.SetMinMaxProgressBar(0, totalRecords);
            pBar.ReportProgress(cnt, "", "Carregar dados...");
            foreach (DocumentosHistorico docHist in lst)
            {
                APIResponse<string> ret = this.CriarReferencia(docHist.DataDoc, docHist.Iddoc, docHist.Serie, docHist.ValorTotal, docHist.NumDoc, docHist.TipoDoc, utilizadorLog, null, "");
                // Failures are collected and processing goes on; the overall response succeeds
                // only when no document failed.
                if (!ret.Success)
                    lstErros.Add(ret.Message);
                cnt++;
                pBar.ReportProgress(cnt, "", "Processados " + cnt + " de " + lst.Count);
            }
            pBar.ReportProgress(totalRecords, "", "Concluido");
            return new APIResponse<List<string>>(lstErros, lstErros.Count == 0, "", "", HttpStatusCode.OK);
        }

        public List<DadosMB> GetListaPagamentosParaRecibo(DateTime de, DateTime ate, AcessoServico acesso)
        {
            List<DadosMB> lst = new List<DadosMB>();
            // Extends the end date to 23:59:59 so that payments made during the last day are
            // included; the start date is used as given.
            DateTime ateAux = new DateTime(ate.Year, ate.Month, ate.Day, 23, 59, 59);
            List<Pagamento> lstPagamentosMb = GetPagamentos(_conf.APIKey, _conf.Entidade, _conf.Subentidade, de, ateAux);
            // Remove pagamentos que derem erro
            lstPagamentosMb.RemoveAll(x => !string.IsNullOrEmpty(x.MensagemErro));
            if (!lstPagamentosMb.Any()) return lst;
            // Converte as referencias para o formato "296 237 800"
            foreach (var pagMb in lstPagamentosMb)
            {
                string refer = pagMb.Referencia;
                // Same nine-character split as SaveReferencia, so each payment reference matches
                // the stored ReferenciaGerada text.
                if (refer.Length == 9)
                {
                    var refPart1 = new string(refer.Take(3).ToArray());
                    var refPart2 = new string(refer.Skip(3).Take(3).ToArray());
                    var refPart3 = new string(refer.Skip(6).Take(3).ToArray());
                    pagMb.Referencia = string.Join(" ", refPart1, refPart2, refPart3);
                }
            }
            var lstRefs = lstPagamentosMb.Select(x => x.Referencia);
            // References are first looked up among those of the end date's year; any not found are
            // retried for the previous year and merged into the same dictionary.
            Dictionary<string, string> dicDocs = new ReferenciasDocService().GetDocumntosDasReferencias(lstRefs.ToList(), ate.Year);
            List<string> lstIdDoc = dicDocs.Values.ToList();
            var referencias = dicDocs.Keys.ToList();
            var refNaoEncontradas = lstRefs.Except(referencias);
            if (refNaoEncontradas.Any())
            {
                var dicAnoPassado = new ReferenciasDocService().GetDocumntosDasReferencias(refNaoEncontradas.ToList(), ate.Year - 1);
                foreach (var item in dicAnoPassado)
                {
                    dicDocs[item.Key] = item.Value;
                }
            }

            lstIdDoc = dicDocs.Values.ToList();
            // With no matched document there is nothing to build, and the empty list is returned.
            if (lstIdDoc.Count == 0) return lst;
            var wsDoc = new WsFaturacaoDocumentosV2(acesso);
            DateTime dataFim = new DateTime(DateTime.Now.Year, 12, 31);
            var tiposDocsFatura = acesso.GetTiposDocsFaturas();
            // The filter covers a wide fixed range ending on 31 December of the current year and
            // is narrowed to invoice document types and to the matched document ids.
            var filter = new DadosFiltro(new List<string>(), new DateTime(2000, 1, 1), dataFim, true,
                tiposDocsFatura.ToList(), lstIdDoc, DadosFiltro.DataPesquisa.DataDoc);
            string msgErro = "";
            List<DocumentosHistorico> lstDocsFatura = wsDoc.GetDocumentosHistorico(ref msgErro, filter);
            // Only documents with a non-zero pending value that are not cancelled are kept.
            var lstDocsFaturaComPendente = lstDocsFatura.FindAll(x => x.ValorPendente != 0 && !x.Anulado);
            if (lstDocsFaturaComPendente.Count > 0)
            {
                List<string> lstIdDocs = lstDocsFaturaComPendente.Select(x => x.Iddoc).ToList();
                // Pending values are fetched again for each kept document. A document missing from
                // that answer keeps its historic pending value as ValorAPagar, while a found one
                // takes Pendente and TotalDocumento from the service.
                var lstValorPendente = wsDoc.ValorPendente(lstIdDocs, true, out msgErro);
                Dictionary<string, ValorPendente> dicValPendente = new Dictionary<string, ValorPendente>();
                foreach (var item in lstValorPendente)
                {
                    dicValPendente[item.IdDoc] = item;
                }
                // Atualiza o valor Pendente
                foreach (DocumentosHistorico doc in lstDocsFaturaComPendente)
                {
                    doc.ValorAPagar = doc.ValorPendente;
                    if (!dicValPendente.ContainsKey(doc.Iddoc))
                        continue;
                    ValorPendente item2 = dicValPendente[doc.Iddoc];
                    doc.ValorPendente = item2.Pendente;
                    doc.ValorTotal = item2.TotalDocumento;
                    doc.ValorAPagar = item2.Pendente;
                }
            }
            // Each payment whose reference maps to a still-pending document yields one DadosMB;
            // payments for unmatched or settled documents are skipped, and two payments for one
            // document give two entries.
            foreach (Pagamento pagm in lstPagamentosMb)
            {
                string referenciaFormatada = pagm.Referencia;
                if (!dicDocs.ContainsKey(pagm.Referencia))
                    continue;
                string idDoc = dicDocs[referenciaFormatada];
                DocumentosHistorico doc = lstDocsFaturaComPendente.FirstOrDefault(x => x.Iddoc == idDoc);
                if (doc == null || doc.ValorPendente == 0) continue;
                string prc = doc.NomeEnt;
                string docM = doc.TipoDoc + " " + doc.NumDoc + "/" + doc.Serie;
                // The amount shown is the document total, not the amount paid, and it is later
                // formatted with two decimals using the current culture's separator.
                double val = doc.ValorTotal;
                string dp = pagm.DtHrPagamento;
                DateTime dt = doc.DataDoc;
                var docPri = new Documento(doc);
                docPri.ModoPag = "MB";
                DadosMB re = new DadosMB()
                {
                    Data = dt,
                    DataPagamento = dp,
                    Documento = docM,
                    Processo = prc,
                    Referencia = referenciaFormatada,
                    IDDocumento = idDoc,
                    Valor = val.ToString("0.00"),
                    NomeCliente = doc.NomeEnt,
                    NIF = doc.NIF,
                    DocumentoPrimavera = docPri
                };
                lst.Add(re);
            }
            return lst;
        }
        public string GetEntidade()
        {
            if (_conf == null) return "";
            return _conf.Entidade;
        }

        public static List<Pagamento> GetPagamentos(string apikey, string entidade, string subEntidade, DateTime de, DateTime ate)
        {
            // A two-character subentity gets a trailing zero, so "12" is sent as "120"; other
            // lengths are sent as given.
            if (subEntidade.Length == 2)
            {
                subEntidade = subEntidade + "0";
            }
            var httpWebRequest = CreateSOAPWebRequest(apikey, entidade, subEntidade, de, ate);
            using (WebResponse response = httpWebRequest.GetResponse())
            {
                using (var rd = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    var txt = rd.ReadToEnd();

                    // The body is a JSON array wrapped in an XML string element; removing the
                    // declaration, the opening and closing tags and every CRLF leaves text that
                    // JsonConvert can parse.
                    txt = txt.Replace(headerUm, "");
                    txt = txt.Replace(headerDois, "");
                    txt = txt.Replace(schars, "");
                    txt = txt.Replace(footer, "");

                    var pags = Newtonsoft.Json.JsonConvert.DeserializeObject<Pagamento[]>(txt);
                    var res = pags.ToList();
                    return res;
                }
            }
        }

        public static HttpWebRequest CreateSOAPWebRequest(string apikey, string entidade, string subEntidade, DateTime de, DateTime ate)
        {
            // Both bounds are sent as day-month-year followed by 24-hour time with seconds.
            string deFormatado = de.ToString("dd-MM-yyyy HH:mm:ss");
            string ateFormatado = ate.ToString("dd-MM-yyyy HH:mm:ss");

            // The base address comes from application settings; referencia and valor are always
            // sent with empty values.
            string urlBase = Properties.Settings.Default.IFThenPayPagamentosUrl;
            string parametros = "chavebackoffice=" + apikey +
                    "&" + "entidade=" + entidade +
                    "&" + "subentidade=" + subEntidade +
                    "&" + "dtHrInicio=" + deFormatado +
                    "&" + "dtHrFim=" + ateFormatado +
                    "&" + "referencia=" + "" +
                    "&" + "valor=" + "";

            string url = urlBase + "?" + parametros;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = "get";

            return webRequest;
        }
        #endregion
    }
}
