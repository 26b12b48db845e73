/*
 * Downloads report files from a remote invoicing web service and builds revenue statistics from
 * its document data. Each report method checks the access data and resolves the allowed document
 * series through DocumentosServiceV2. It can also turn a client tax number into the service's
 * client id. It then posts a report name plus parameters as JSON to
 * FaturacaoAPI/Relatorios/Download and returns the raw response bytes. GetEstatisticaReceitas
 * joins receipts, their settlement lines and the settled documents' lines to share each received
 * amount across those lines. The only shared state is the access data set in the constructor;
 * every call builds its own REST client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Xml.Serialization;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using IFTHENPAY;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Faturacao.Services;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    /// <summary>
    /// Every member reads its endpoint, credentials and document-type configuration from the access
    /// data kept in the single field below.
    /// </summary>
    public class MapasService : IMapas
    {
        /// <summary>
        /// Supplies WsUrl, Nif and Secret for each request and the configured document types for
        /// each report; it is assigned only by the constructor.
        /// </summary>
        private AcessoServico _dadosAcesso;

        /// <summary>
        /// The value is stored without checks. The report methods test it with Utils.TemDadosAcesso
        /// before use, but GetDadosEmpresa and GetEstatisticaReceitas do not.
        /// </summary>
        public MapasService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        public byte[] ImprimirEstatisticas(int Ano, int MesInicial, int MesFinal, string Mapa, bool incluirAnulados)
        {

            return null;

        }
        /// <summary>
        /// Requests the "Financeiro_ListagemDocumentos" report for the sales document types between
        /// DataInicio and DataFim, optionally limited to one client. It returns null with no
        /// request sent when access data, document types, series or the client are missing.
        /// </summary>
        public byte[] ImprimirDocumentosEmitidos(int Ano, string NifCliente, DateTime DataInicio,
            DateTime DataFim, bool IncluirAnulados, bool formatoExcel)
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso))
                return null;

            // An empty configuration means there is nothing to list, so the method stops here
            // before any network call.
            List<string> tiposDocs = _dadosAcesso.GetTiposDocsVendas().ToList();

            if (tiposDocs.Count == 0)
                return null;

            var _restClient = new RestClient(_dadosAcesso.WsUrl);

            var service = new DocumentosServiceV2(_dadosAcesso);
            string erro = "";
            // The series found for these document types become the report's series filter; an
            // empty result ends the method with null.
            List<Faturacao.ExternalServices.Domain.SeriesDocs.SIGEsimplificado> result = service.GetSeries(out erro, tiposDocs);
            if (result.Count == 0)
                return null;

            var listaSeries = result.Select(x => x.Id).ToList();
            // Example: series ids 3 and 7 give "[3,7]". The value is a .NET string in the
            // dictionary, so it reaches the JSON body as a quoted string rather than a JSON array.
            string series = "[" + string.Join(",", listaSeries) + "]";


            // The dictionary keys are the report's parameter names; Json.NET writes the DateTime
            // values in its default ISO 8601 format.
            var vars = new Dictionary<string, Object>();
            vars.Add("DataInicio", DataInicio);
            vars.Add("DataFim", DataFim);
            vars.Add("SerieDocumentoID", series);

            // A null or empty tax number leaves out TerceiroID, so the report covers all clients.
            if (!string.IsNullOrEmpty(NifCliente))
            {
                ClientesService clientesService = new ClientesService(_dadosAcesso);
                DadosCliente cliente = clientesService.GetClienteNif(NifCliente, out erro);
                // When no client is found for the given tax number, null is returned and no
                // request is made.
                if (cliente == null)
                    return null;
                // The filter value is the client's id in the external service, not the tax number
                // that was passed in.
                vars.Add("TerceiroID", cliente.IDclienteExterno);
            }
            // Stays 1 unless formatoExcel is true, in which case 2 is sent as the third value of
            // the request object.
            int tipoFicheiro = 1;
            if (formatoExcel)
                tipoFicheiro = 2;
            // The three-argument APIBaseDTO carries report name, parameters and file type; its
            // serialized property names form the body the service reads.
            var res = new APIBaseDTO<String, Dictionary<string, Object>, int>("Financeiro_ListagemDocumentos", vars, tipoFicheiro);

            var requestFatura = new RestRequest("FaturacaoAPI/Relatorios/Download", Method.POST);
            string json = JsonConvert.SerializeObject(res);
            requestFatura.RequestFormat = DataFormat.Json;
            // RestSharp uses a request-body parameter's name as the content type, so the JSON is
            // sent as application/json.
            requestFatura.AddParameter("application/json",
                                        json,
                                        ParameterType.RequestBody);
            // HTTP basic authentication with the tax number as user name and Secret as password,
            // applied to this client only.
            _restClient.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            // DownloadData returns the response body bytes, which are handed back to the caller as
            // the file.
            byte[] file = _restClient.DownloadData(requestFatura);

            return file;
        }

        /// <summary>
        /// Requests the "Financeiro_ListagemDocumentosDetalhe" report for the whole year Ano over
        /// the settlement document types, optionally for one client. It has the same null exits as
        /// the listing methods.
        /// </summary>
        public byte[] ImprimirAnaliseLiquidacoesVendas(int Ano, string NifCliente)
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso))
                return null;

            // Receipts, self-liquidations, advance and current-account regularizations and client
            // payments; only the types configured in the access data come back.
            List<string> tiposDocs = _dadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Recibo, TipoDoc.AutoLiquidacao, TipoDoc.RegularizacaoAdiantamento, TipoDoc.RegularizacaoContaCorrente, TipoDoc.PagamentoCliente}).ToList();
            if (tiposDocs.Count == 0)
                return null;

            var _restClient = new RestClient(_dadosAcesso.WsUrl);

            var service = new DocumentosServiceV2(_dadosAcesso);
            string erro = "";
            List<Faturacao.ExternalServices.Domain.SeriesDocs.SIGEsimplificado> result = service.GetSeries(out erro, tiposDocs);
            if (result.Count == 0)
                return null;

            var listaSeries = result.Select(x => x.Id).ToList();
            string series = "[" + string.Join(",", listaSeries) + "]";

            var vars = new Dictionary<string, Object>();
            // The range runs from January 1 at midnight to December 31 at 23:59:59 of Ano, so it
            // covers the whole year up to its last full second.
            DateTime dataInicio = new DateTime(Ano, 1, 1);
            DateTime dataFim = new DateTime(Ano, 12, 31,23,59,59);
            vars.Add("DataInicio", dataInicio);
            vars.Add("DataFim", dataFim);
            vars.Add("SerieDocumentoID", series);
            if (!string.IsNullOrEmpty(NifCliente))
            {
                ClientesService clientesService = new ClientesService(_dadosAcesso);
                DadosCliente cliente = clientesService.GetClienteNif(NifCliente, out erro);
                if (cliente == null)
                    return null;
                vars.Add("TerceiroID", cliente.IDclienteExterno);
            }
            // Uses the two-argument DTO, so no file type is sent, unlike the listing methods.
            var res = new APIBaseDTO<String, Dictionary<string, Object>>("Financeiro_ListagemDocumentosDetalhe", vars);
            
            var requestFatura = new RestRequest("FaturacaoAPI/Relatorios/Download", Method.POST);
            string json = JsonConvert.SerializeObject(res);
            requestFatura.RequestFormat = DataFormat.Json;
            requestFatura.AddParameter("application/json",
                                        json,
                                        ParameterType.RequestBody);
            _restClient.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            byte[] file = _restClient.DownloadData(requestFatura);

            return file;
        }
        /// <summary>
        /// Works like ImprimirDocumentosEmitidos with the same report name, but its series come
        /// from the settlement document types plus advances instead of sales types.
        /// </summary>
        public byte[] ImprimirDocumentosEmitidosContaCorrente(int Ano, string NifCliente, DateTime DataInicio,
            DateTime DataFim, bool formatoExcel)
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso))
                return null;

            // The five settlement types used by the detail analysis, with Adiantamento added.
            List<string> tiposDocs = _dadosAcesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Recibo, TipoDoc.AutoLiquidacao, TipoDoc.RegularizacaoAdiantamento, TipoDoc.RegularizacaoContaCorrente, TipoDoc.PagamentoCliente, TipoDoc.Adiantamento }).ToList();
            if (tiposDocs.Count == 0)
                return null;

            var _restClient = new RestClient(_dadosAcesso.WsUrl);

            var service = new DocumentosServiceV2(_dadosAcesso);
            string erro = "";
            List<Faturacao.ExternalServices.Domain.SeriesDocs.SIGEsimplificado> result = service.GetSeries(out erro, tiposDocs);
            if (result.Count == 0)
                return null;

            var listaSeries = result.Select(x => x.Id).ToList();
            string series = "[" + string.Join(",", listaSeries) + "]";


            var vars = new Dictionary<string, Object>();
            vars.Add("DataInicio", DataInicio);
            vars.Add("DataFim", DataFim);
            vars.Add("SerieDocumentoID", series);

            if (!string.IsNullOrEmpty(NifCliente))
            {
                ClientesService clientesService = new ClientesService(_dadosAcesso);
                DadosCliente cliente = clientesService.GetClienteNif(NifCliente, out erro);
                if (cliente == null)
                    return null;
                vars.Add("TerceiroID", cliente.IDclienteExterno);
            }
            int tipoFicheiro = 1;
            if (formatoExcel)
                tipoFicheiro = 2;
            var res = new APIBaseDTO<String, Dictionary<string, Object>, int>("Financeiro_ListagemDocumentos", vars, tipoFicheiro);

            var requestFatura = new RestRequest("FaturacaoAPI/Relatorios/Download", Method.POST);
            string json = JsonConvert.SerializeObject(res);
            requestFatura.RequestFormat = DataFormat.Json;
            requestFatura.AddParameter("application/json",
                                        json,
                                        ParameterType.RequestBody);
            _restClient.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            byte[] file = _restClient.DownloadData(requestFatura);

            return file;
        }

        /// <summary>
        /// Returns an empty string when GetDadosEmpresa fails, because every failure path there
        /// sets null data.
        /// </summary>
        public string GetNomeEmpresaFaturacao()
        {
            var dadosEmpresa = GetDadosEmpresa();
            if (dadosEmpresa.Dados == null)
                return "";
            return dadosEmpresa.Dados.Nome;
        }

        /// <summary>
        /// Builds one EstatReceitas record for each line of each settled document, per settlement
        /// line of a receipt dated in the given month. Msg is cleared first and then filled by the
        /// document services.
        /// </summary>
        public List<EstatReceitas> GetEstatisticaReceitas(int Ano, int Mes, ref string Msg)
        {
            Msg = "";
            List<EstatReceitas> res = new List<EstatReceitas>();
            // The Monitor database connection is used only by FaturacaoService to map settled
            // document ids to their documents.
            string resConnec = SQL.GetConnectionString(BdItem.Monitor);

            // For February of a leap year, DaysInMonth gives 29. dataFim has no time part, and an
            // out-of-range Mes throws from the DateTime constructor.
            DateTime dataInicio = new DateTime(Ano, Mes, 1);
            DateTime dataFim = new DateTime(Ano, Mes, DateTime.DaysInMonth(Ano, Mes));

            var serviceDocs = new DocumentosServiceV3(_dadosAcesso);

            var service = new DocumentosServiceV2(_dadosAcesso);

            // Only receipt document types are searched, so docs holds receipts.
            List<string> tiposDocs = _dadosAcesso.GetTiposDocsRecibos().ToList();

            var dados = new DadosFiltro(new List<string>(), dataInicio, dataFim,
                true, tiposDocs, null, DadosFiltro.DataPesquisa.DataDoc);

            // Errors from the service are reported through Msg; an empty result ends the method
            // with an empty list.
            List<DocumentosHistorico> docs = service.GetDocumentosHistorico(ref Msg, dados);
            if (docs.Count == 0)
                return res;
            // Newest update first. This order decides which settlement line first meets each
            // document and so adds that document's line totals.
            docs = docs.OrderByDescending(x => x.DataUltimaActualizacao).ToList();
            
            //temos lista de recibos aqui, preciso receber todas as linhas de liquidaçao..
            //depois calcular qual é o valor que foi recebido no documento no periodo que selecionou

            var idRecibos = docs.Select(x => x.Iddoc).ToList();
            // All settlement lines for every receipt are fetched in one call.
            List<LinhasLiquidacao> linhasLiquidacoes = serviceDocs.GetLinhasLiquidacoes(ref Msg, idRecibos);

            if (linhasLiquidacoes.Count == 0)
                return res;

            //1 recibo pode ter X documentos, aqui no dicionario temos o agrupamento com key igual ao iddo recibo
            Dictionary<string, List<LinhasLiquidacao>> dicLiquidacoes = new Dictionary<string, List<LinhasLiquidacao>>();
            // Settlement lines are grouped under their receipt id so each receipt below reads only
            // its own lines.
            foreach (var l in linhasLiquidacoes)
            {
                if (!dicLiquidacoes.ContainsKey(l.IdRecibo))
                    dicLiquidacoes.Add(l.IdRecibo, new List<LinhasLiquidacao>());

                dicLiquidacoes[l.IdRecibo].Add(l);
            }

            // Distinct stops a document settled by several receipts from being requested twice.
            var iddocumentos = linhasLiquidacoes.Select(x => x.IdDoc).Distinct().ToList();
            dados = new DadosFiltro(iddocumentos);
            // como quero saber o documento original preciso ir buscar os iddocumentos originais
            FaturacaoService fs = new FaturacaoService();
            // Keyed by the settled document's id, which is how the loop below finds entity, tax
            // number and total.
            var docsTabela = fs.GetDicIdDocDocumentosHistorico(resConnec, dados);

            //falta ir buscar linhas do documento para obter a referencia e descrição e preco para calculos
            var linhasDocsConsulta =  fs.GetDcIdDocLinhasDocumento(_dadosAcesso,iddocumentos);


            //temos aqui a aligação entre o id documento e a lista de doc original e a lista de linhas do documento original

            //Lista que serve para calcularr o total pendente
            Dictionary<string, double> dicTotalPendenteDoc = new Dictionary<string, double>();
            // Sums each key's line totals once per document, while the other dictionary adds
            // received shares from every settlement.
            Dictionary<string, double> dicTotalLinhasDoc = new Dictionary<string, double>();
            // Holds ids of documents whose line totals have already been added.
            HashSet<string> docsSomados = new HashSet<string>();

            foreach (var doc in docs)
            {
                // Receipts with no settlement lines are skipped.
                if (!dicLiquidacoes.ContainsKey(doc.Iddoc))
                    continue;
                var linhasLiq = dicLiquidacoes[doc.Iddoc];
                foreach (var linhaL in linhasLiq)
                {
                    // confirma se o iddoc original existede da liquidação
                    if (!docsTabela.ContainsKey(linhaL.IdDoc))
                        continue;
                    //Confirma se que temos acesso a linhas do documento
                    if (!linhasDocsConsulta.ContainsKey(linhaL.IdDoc))
                        continue;

                    var documento = docsTabela[linhaL.IdDoc];
                    var linhasDocumento = linhasDocsConsulta[linhaL.IdDoc];
                    // HashSet.Add is true only the first time, so line totals count once per
                    // document even when several receipts settle it.
                    bool somarLinhas = docsSomados.Add(documento.Iddoc);

                    foreach (LinhaPendentes ld in linhasDocumento)
                    {
                        // A null reference becomes "" so the emptiness test and the key see one
                        // value. Lines with neither reference nor description are skipped.
                        if (ld.Referencia == null)
                            ld.Referencia = "";
                        if (string.IsNullOrEmpty(ld.Referencia) && string.IsNullOrEmpty(ld.Descricao))
                            continue;
                        var estatReceitas = new EstatReceitas(ld.Referencia, ld.Descricao,
                             documento.Entidade, documento.NIF, documento.ValorTotal, linhaL.ValorRecebido, linhaL.ValorPendente);
                        estatReceitas.Iddoc = documento.Iddoc;
                        double valorRec = estatReceitas.ValorRecebido;
                        // The received amount is split by the line's share. Example: ValorOrig
                        // 200, line total 50, received 80 gives 80 * 50 / 200 = 20. When ValorOrig
                        // is 0 the whole received amount stays on each line, so the division is
                        // never done.
                        if (estatReceitas.ValorOrig != 0)
                            valorRec = estatReceitas.ValorRecebido * (ld.TotalLinha / estatReceitas.ValorOrig);

                        // Shares are rounded to cents before being summed, so key totals are sums
                        // of rounded values.
                        estatReceitas.ValorRecebido = Utils.Arredonda(valorRec, 2);
                        // Lines of one document with the same reference and description share a
                        // key, so their totals and received amounts merge.
                        string key = documento.Iddoc + "#" + estatReceitas.Referencia + "#" + estatReceitas.Descricao;
                        if (somarLinhas)
                        {
                            if (!dicTotalLinhasDoc.ContainsKey(key))
                                dicTotalLinhasDoc.Add(key, ld.TotalLinha);
                            else
                                dicTotalLinhasDoc[key] += ld.TotalLinha;
                        }
                        // The running received total is rounded to two decimals after each
                        // addition.
                        if (!dicTotalPendenteDoc.ContainsKey(key))
                            dicTotalPendenteDoc.Add(key, estatReceitas.ValorRecebido);
                        else
                            dicTotalPendenteDoc[key] = Utils.Arredonda(dicTotalPendenteDoc[key] + estatReceitas.ValorRecebido, 2);

                        // A record is added for every line and settlement line, even when its key
                        // repeats.
                        res.Add(estatReceitas);
                    }
                    
                }
            }
            //Atualizar valor pendente nos registos
            foreach (var estatReceitas in res)
            {
                // A second pass is needed because a key's pending amount depends on received
                // shares from every receipt. Every record with the key gets the same value.
                string key = estatReceitas.Iddoc + "#" + estatReceitas.Referencia + "#" + estatReceitas.Descricao;
                if (!dicTotalPendenteDoc.ContainsKey(key))
                    continue;
                // Example: line totals of 100 on the same key with 25 and 40 received over two
                // receipts give a pending amount of 100 - 65 = 35. The total used is the lines'
                // own total, not the whole document's total.
                estatReceitas.ValorPendente = Utils.Arredonda(dicTotalLinhasDoc[key] - dicTotalPendenteDoc[key], 2);
            }
            return res;
        }

        public List<MapaIva> GetListaMapaIva(DateTime DataInicio, DateTime DataFim)
        {
            return new List<MapaIva>();
        }

        /// <summary>
        /// Fetches the company header data with a GET through WsService and wraps the outcome, with
        /// success or failure shown by the response's data and status.
        /// </summary>
        public APIResponse<DadosEmpresa> GetDadosEmpresa()
        {
            APIResponse<DadosEmpresa> res = new APIResponse<DadosEmpresa>();
            WsService rest = new WsService(_dadosAcesso, "FaturacaoAPI/Relatorios/GetDadosCabecalho");
            var respostaTBL = rest.GET_GeralV2<SIGEResponse<DadosEmpresa.SIGE>>();
            // A missing payload is reported with a fixed message and BadRequest, whatever the HTTP
            // status really was.
            if (respostaTBL.Dados == null || respostaTBL.Dados.Value == null)
            {
                res.SetValores(null, false, "Não foi possivel obter os dados da empresa", "", HttpStatusCode.BadRequest);
                return res;
            }
            // A payload flagged not ok passes the service's own message to the caller.
            if (!respostaTBL.Dados.Ok)
            {
                res.SetValores(null, false, respostaTBL.Dados.Message, "", HttpStatusCode.BadRequest);
                return res;
            }
            DadosEmpresa dados = respostaTBL.Dados.Value.ToDadosEmpresa();
            // The logo is Base64 text. Invalid Base64 makes Convert.FromBase64String throw, and
            // the empty catch returns the company data without a logo.
            if (!string.IsNullOrEmpty(respostaTBL.Dados.Value.Logo))
            {
                try
                {
                    byte[] logoBytes = Convert.FromBase64String(respostaTBL.Dados.Value.Logo);
                    if (logoBytes != null)
                        dados.Logotipo = logoBytes.ToList();
                }
                catch { }
            }
            res.SetValores(dados, true, "", "", HttpStatusCode.OK);
            return res;
        }

        /// <summary>
        /// Downloads the "Financeiro_Mapa_IVA" report for the date range alone, with no series or
        /// client lookup. The access-data check is its only early null exit.
        /// </summary>
        public byte[] GetMapaIva(DateTime dataInicio, DateTime dataFim)
        {
            if (!Utils.TemDadosAcesso(_dadosAcesso))
                return null;
            var _restClient = new RestClient(_dadosAcesso.WsUrl);

            var vars = new Dictionary<string, Object>();
            vars.Add("DataInicio", dataInicio);
            vars.Add("DataFim", dataFim);
            var file = new APIBaseDTO<String, Dictionary<string, Object>>("Financeiro_Mapa_IVA", vars);
            var request = new RestRequest("FaturacaoAPI/Relatorios/Download", Method.POST);
            string json = JsonConvert.SerializeObject(file);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json",
                                        json,
                                        ParameterType.RequestBody);
            _restClient.Authenticator = new HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            byte[] fileRes = _restClient.DownloadData(request);
            return fileRes;
        }

        public byte[] ImprimirEstatisticas(DateTime dataInicial, DateTime dataFinal, string mapa, bool incluirAnulados, List<string> tiposDoc)
        {
            return null;
        }
    }
}
