/*
 * Generates payment references for sales documents locally, without calling a remote API, and
 * stores each one through ReferenciasDocService. CriarReferencia builds the reference from the
 * entity, a process number, the document month and the amount, then hands it to SaveReferencia.
 * CriaReferencias runs that once per document and reports progress. Configuration is read once in
 * the constructor and shared by every call, and GetEntidade supplies a fixed default entity when
 * none is configured. Listing payments for receipts is not supported and throws.
 */
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Multibanco;
using Faturacao.DBASE.Services.Multibanco;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Primavera;
using Faturacao.Helpers;
using Faturacao.Services;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using InovarMais.Core.Shared;

namespace Faturacao.ExternalServices.Multibanco
{
    /// <summary>
    /// IFThenpayAPIservice
    /// Serviço de criação e processamento de referências multibanco dos documentos de venda
    /// Geração interna da referencia compatível com IFThenpay
    /// </summary>
    public class IFThenpayAPIserviceMZ : IReferenciasMultibanco
    {
        private IFTHENPAYConfigMZ _conf;
        /// <summary>
        /// Construtor
        /// </summary>
        public IFThenpayAPIserviceMZ()
        {
            var cfg = new ConfigMultibancoService();
            _conf = cfg.GetConfiguracao<IFTHENPAYConfigMZ>();
            // A missing stored configuration is replaced by an empty object so later member
            // accesses do not throw; its fields may still be empty, which ConfiguracaoValida
            // reports.
            if (_conf == null)
            {
                _conf = new IFTHENPAYConfigMZ();
            }
        }
        public string GetServiceName()
        {
            return "IFThenPay MZ";
        }

        /// <summary>
        /// CriarReferencia
        /// valorDoc é o valor total para desta fatura/documento/pagamento
        /// </summary>
        /// <param name="dataDoc"></param>
        /// <param name="idDoc"></param>
        /// <param name="serieDoc"></param>
        /// <param name="valorDoc"></param>
        /// <param name="numeroDoc"></param>
        /// <param name="tipoDoc"></param>
        /// <param name="utilizadorLog"></param>
        /// <param name="valorPagar"></param>
        /// <param name="processo"></param>
        /// <returns></returns>
        public APIResponse<string> CriarReferencia(DateTime dataDoc, string idDoc, string serieDoc, double valorDoc, int numeroDoc, string tipoDoc, string utilizadorLog, decimal? valorPagar, string processo)
        {
            try
            {
                // An empty configured entity falls back to GetEntidade's default, so a reference
                // is produced even with no configuration.
                string EntidadeReferencia = _conf.Entidade;
                if (string.IsNullOrEmpty(EntidadeReferencia)) EntidadeReferencia = GetEntidade();
                var mes = dataDoc.Month;

                // valorPagar, when given, overrides the document total; the chosen amount is both
                // encoded in the reference and saved as its value.
                decimal valorPagarCalc = (decimal)valorDoc;
                if (valorPagar != null)
                {
                    valorPagarCalc = valorPagar.Value;
                }

                // Removes decimal separators so the amount becomes digits only, e.g. 1250.50
                // becomes "125050". The amount is always formatted with two decimal places, so the
                // digit count does not depend on how the value was scaled.
                string valor = valorPagarCalc.ToString("F2").Replace(",","").Replace(".","");
                // The second argument is the fixed text "2022" followed by processo left-padded
                // with zeros to four characters, e.g. processo "15" gives "20220015"; a longer
                // processo is not truncated. A null processo throws here and ends in the catch as
                // a failed response.
                string referencia = ERVMZHelper.ReferenciaMB(EntidadeReferencia, "2022" + processo.PadLeft(4, '0'), mes.ToString(), valor);



                // The reference is persisted before the response is built, so a save failure also
                // becomes a failed response with no reference returned.
                this.SaveReferencia(referencia, "", dataDoc, idDoc, serieDoc, (double)valorPagarCalc, numeroDoc, EntidadeReferencia, utilizadorLog);

                return new APIResponse<string>(referencia, true, "", "", HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                // Failures still carry HttpStatusCode.OK, so callers must test Success and read
                // the exception message from the response.
                return new APIResponse<string>("", false, e.Message, "", System.Net.HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// SaveReferencia
        /// </summary>
        /// <param name="referenciaGerada"></param>
        /// <param name="idExterno"></param>
        /// <param name="dataDoc"></param>
        /// <param name="idDoc"></param>
        /// <param name="serieDoc"></param>
        /// <param name="valorDoc"></param>
        /// <param name="numeroDoc"></param>
        /// <param name="entidade"></param>
        /// <param name="utilizadorLog"></param>
        /// <returns></returns>
        public DBASE.Models.ReferenciaGeradaDocFat SaveReferencia(string referenciaGerada, string idExterno, DateTime dataDoc, string idDoc, string serieDoc, double valorDoc, int numeroDoc, string entidade, string utilizadorLog)
        {
            // Only nine-character references are regrouped into three blocks of three, e.g.
            // "123456789" becomes "123 456 789"; any other length is stored unchanged.
            if (referenciaGerada.Length == 9)
            {
                string i = $"{(new string(referenciaGerada.Take(3).ToArray()))}";
                string i1 = $"{(new string(referenciaGerada.Skip(3).Take(3).ToArray()))}";
                string i2 = $"{(new string(referenciaGerada.Skip(6).Take(3).ToArray()))}";
                referenciaGerada = $"{i} {i1} {i2}";
            }

            var rs = new DBASE.ReferenciasDocService();
            var m = new ReferenciaGeradaDocFat();
            m.Data = dataDoc;
            m.IDDoc = idDoc;
            m.ReferenciaGerada = referenciaGerada;
            m.ReferenciaGeradaAuxUm = "";
            m.TaxaDeCambio = 0;
            m.ValorTotalReferenciaGerada = (decimal)(double)valorDoc;
            m.ValorTotalReferenciaGeradaAuxUm = 0;
            m.CreatedOn = DateTime.Now;
            m.Serie = serieDoc;
            m.Numero = numeroDoc.ToString();
            m.ValorTotalReferenciaGeradaAuxDois = 0;
            m.Deleted = false;
            m.ReferenciaGeradaAuxDois = "";
            m.IdExterno = "";
            m.Servico = 2;
            m.Entidade = entidade;
            // The id assigned by the save is copied back so the returned record can identify the
            // stored row.
            var Res = rs.Save(m, utilizadorLog);
            m.ID = Res.ID;
            return m;

        }

        /// <summary>
        /// CancelaReferenciaIdDoc
        /// </summary>
        /// <param name="idDoc"></param>
        /// <returns></returns>
        public APIResponse<string> CancelaReferenciaIdDoc(string idDoc)
        {
            return new APIResponse<string>("", true, "", "", System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// ConfiguracaoValida
        /// </summary>
        /// <returns></returns>
        public bool ConfiguracaoValida()
        {
            // Requires entity, subentity and API key to be non-empty; CriarReferencia does not
            // consult this check, so it only informs callers.
            if (_conf == null || string.IsNullOrEmpty(_conf.Entidade) || string.IsNullOrEmpty(_conf.Subentidade) || string.IsNullOrEmpty(_conf.APIKey))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetObjectConfigStruct
        /// </summary>
        /// <returns></returns>
        public object GetObjectConfigStruct()
        {
            return new IFTHENPAYConfigMZ();
        }

        /// <summary>
        /// CriaReferencias
        /// </summary>
        /// <param name="lst"></param>
        /// <param name="utilizadorLog"></param>
        /// <param name="pBar"></param>
        /// <returns></returns>
        public APIResponse<List<string>> CriaReferencias(List<DocumentosHistorico> lst, string utilizadorLog, ProgressReporter pBar)
        {
            List<string> res = new List<string>();
            // The bar gets one step more than the document count so the final "Concluido" report
            // fills it. Example: 3 documents give a range of 0 to 4, with reports 1, 2, 3 in the
            // loop and 4 at the end. A null list throws before any progress is reported.
            int n = lst.Count + 1;
            int processados = 0;
            pBar.SetMinMaxProgressBar(0, n);
            pBar.ReportProgress(processados, "", "Carregar dados...");
            foreach (var d in lst)
            {
                // Passes no override amount, so the full ValorTotal is used, and passes the
                // document's Entidade as CriarReferencia's process argument. A failure does not
                // stop the loop; only its message is collected.
                var ans = this.CriarReferencia(d.DataDoc, d.Iddoc, d.Serie, d.ValorTotal, d.NumDoc, d.TipoDoc, utilizadorLog, default(decimal?), d.Entidade);
                if (!ans.Success) res.Add(ans.Message);

                processados++;
                pBar.ReportProgress(processados, "", "Processados " + processados + " de " + lst.Count);

            }
            pBar.ReportProgress(n, "", "Concluido");
            // Success is true only when every document produced a reference, that is when the
            // message list is empty.
            return new APIResponse<List<string>>(res, res.Count == 0, "", "", HttpStatusCode.OK);
        }

        /// <summary>
        /// GetListaPagamentosParaRecibo
        /// </summary>
        /// <param name="de"></param>
        /// <param name="ate"></param>
        /// <returns></returns>
        public List<DadosMB> GetListaPagamentosParaRecibo(DateTime de, DateTime ate, AcessoServico acesso)
        {
            // Callers must not use this service for receipt payment lists; the call always throws.
            throw new NotSupportedException("Operação não suportada por este serviço");
        }

        public string GetEntidade()
        {
            // Returns the configured entity, or a fixed default code when none is configured;
            // CriarReferencia relies on this for its fallback.
            if (_conf == null || string.IsNullOrEmpty(_conf.Entidade)) return "19001";
            return _conf.Entidade;
        }
    }
}
