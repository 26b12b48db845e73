/*
 * Implements IDocumentosV3 by calling FaturacaoAPI/Documentos endpoints through a new WsService
 * for each call, built from the access data stored at construction. It converts the SIGE-shaped
 * replies into the domain types the interface returns. Some methods reuse DocumentosServiceV2,
 * MapasService or FaturacaoService. The annual income declaration chains several of these calls
 * and then reconciles rounding per entity. Several members return fixed or default responses
 * without contacting the service. Errors come back either as the APIResponse fields or as the Msg
 * string passed by ref or out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using Faturacao.Services;
using SerieComunicar = Faturacao.ExternalServices.Domain.SIGE.SerieComunicar;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class DocumentosServiceV3 : IDocumentosV3
    {
        /// <summary>
        /// Access data shared by every WsService and helper service this class creates; it is never
        /// replaced after construction.
        /// </summary>
        private readonly AcessoServico _dadosAcesso;

        public DocumentosServiceV3(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// Posts receipt ids to GetDetalhesRecibo and converts each returned SIGE line with
        /// ToLinhasLiquidacao. A null id list is posted as null, while a non-null list that holds
        /// no positive ids returns empty without a request.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, List<string> LstIdsRecibo)
        {
            Msg = "";
            List<LinhasLiquidacao> ret = new List<LinhasLiquidacao>();
            List<long> IdsRecibo = null;
            if(LstIdsRecibo != null)
            {
                // Ids that TryLong turns into zero or less are dropped, so ["12", "x", "0"]
                // becomes [12].
                IdsRecibo = new List<long>();
                foreach(string s in LstIdsRecibo)
                {
                    long id = Utils.TryLong(s);
                    if(id > 0)
                        IdsRecibo.Add(id);
                }
                if(IdsRecibo.Count == 0)
                    return ret;
            }
            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDetalhesRecibo");
            APIResponse<SIGEResponse<List<LinhasLiquidacao.SIGE>>> resposta = service.POST_DadosV2<SIGEResponse<List<LinhasLiquidacao.SIGE>>>(IdsRecibo);
            // Msg takes the service message even when the data is missing, so callers can read the
            // failure reason from an empty result.
            Msg = resposta.Message;
            if(resposta.Dados == null || resposta.Dados.Value == null)
                return ret;
            foreach(LinhasLiquidacao.SIGE item in resposta.Dados.Value)
                ret.Add(item.ToLinhasLiquidacao());
            return ret;
        }

        /// <summary>
        /// Same flow as GetLinhasLiquidacoes but keyed by document ids against
        /// GetDetalhesReciboByDocumento. A null or empty list, or one with no positive ids, returns
        /// an empty list without a request.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            Msg = "";
            List<LinhasLiquidacao> ret = new List<LinhasLiquidacao>();
            if(LstIdsDocs == null || LstIdsDocs.Count == 0)
                return ret;
            List<long> IdsDoc = new List<long>();
            foreach(string s in LstIdsDocs)
            {
                long id = Utils.TryLong(s);
                if(id > 0)
                    IdsDoc.Add(id);
            }
            if(IdsDoc.Count == 0)
                return ret;
            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDetalhesReciboByDocumento");
            APIResponse<SIGEResponse<List<LinhasLiquidacao.SIGE>>> resposta = service.POST_DadosV2<SIGEResponse<List<LinhasLiquidacao.SIGE>>>(IdsDoc);
            Msg = resposta.Message;
            if(resposta.Dados == null || resposta.Dados.Value == null)
                return ret;
            foreach(LinhasLiquidacao.SIGE item in resposta.Dados.Value)
                ret.Add(item.ToLinhasLiquidacao());
            return ret;
        }

        /// <summary>
        /// Builds one DocumentoRecibo per receipt that settles the given documents. Receipt lines
        /// come from GetLinhasLiquidacoesDocumento, and receipt headers come from
        /// DocumentosServiceV2.GetLiquidacoesIds. Msg only reflects the line lookup.
        /// </summary>
        public List<DocumentoRecibo> GetLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            Msg = "";
            List<DocumentoRecibo> ret = new List<DocumentoRecibo>();
            if(LstIdsDocs == null || LstIdsDocs.Count == 0)
                return ret;
            // 1º obtenho as linhas de recibo 
            List<LinhasLiquidacao> linhas = GetLinhasLiquidacoesDocumento(ref Msg, LstIdsDocs);
            if(linhas.Count == 0)
                return ret;
            // reagrupo as linhas de recibo por Id do recibo 
            Dictionary<string, List<LinhasLiquidacao>> linhasPorId = new Dictionary<string, List<LinhasLiquidacao>>();
            foreach(LinhasLiquidacao linha in linhas)
            {
                if(!linhasPorId.ContainsKey(linha.IdRecibo))
                    linhasPorId.Add(linha.IdRecibo, new List<LinhasLiquidacao>());
                linhasPorId[linha.IdRecibo].Add(linha);
            }

            // The distinct receipt ids are sent so that each header is requested once, even when a
            // receipt has several lines.
            List<string> lstIds = linhas.Select(x => x.IdRecibo).Distinct().ToList();
            DocumentosServiceV2 docsV2 = new DocumentosServiceV2(_dadosAcesso);
            List<Liquidacao> recibos = docsV2.GetLiquidacoesIds(lstIds);
            // The result follows the order of the returned headers. A header whose IdRecibo has no
            // grouped lines is still added, with an empty line list.
            foreach(Liquidacao recibo in recibos)
            {
                List<LinhasLiquidacao> linhasRecibo = new List<LinhasLiquidacao>();
                if(linhasPorId.ContainsKey(recibo.IdRecibo))
                    linhasRecibo = linhasPorId[recibo.IdRecibo];
                ret.Add(new DocumentoRecibo(recibo, linhasRecibo));
            }
            return ret;
        }

        /// <summary>
        /// Returns only the cancelled documents among the given ids, each wrapped as an
        /// EstadoDocumento with an empty third argument. An empty id list returns immediately.
        /// </summary>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(List<string> LstIdsDocs, out string Msg)
        {
            Msg = "";
            List<EstadoDocumento> docs = new List<EstadoDocumento>();
            if(LstIdsDocs.Count == 0)
                return docs;
            DocumentosServiceV2 docsV2 = new DocumentosServiceV2(_dadosAcesso);
            // History is queried in chunks of 1000 ids, so 2500 ids make three calls to
            // GetDocumentosHistorico.
            List<List<string>> list = Utils.GetSplittedList(LstIdsDocs, 1000);
            foreach(List<string> splittedList in list)
            {
                DadosFiltro filtro = new DadosFiltro(splittedList);
                List<DocumentosHistorico> lst = docsV2.GetDocumentosHistorico(ref Msg, filtro);
                // Entries that are not Anulado are removed, so every EstadoDocumento added below
                // carries Anulado as true.
                lst.RemoveAll(x => !x.Anulado);
                foreach(DocumentosHistorico doc in lst)
                    docs.Add(new EstadoDocumento(doc.GetNomeDoc(), doc.Iddoc, "", doc.Anulado));
            }
            return docs;
        }

        /// <summary>
        /// Always reports false with an empty message and makes no service call.
        /// </summary>
        public bool VerificarSeEstaAProcessarDocumentosVenda(ref string Msg)
        {
            Msg = "";
            return false;
        }

        /// <summary>
        /// Echoes the given data back as a successful response with HttpStatusCode.OK and sends
        /// nothing to the service.
        /// </summary>
        public APIResponse<TipoDocNatureza> GravaTipoDocContaCorrente(TipoDocNatureza Dados)
        {
            return new APIResponse<TipoDocNatureza>(Dados, true, "", "", HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns a default-constructed response without calling the service.
        /// </summary>
        public APIResponse<List<LinhaPendentes>> GetLinhasForamTranformadas(List<string> LstIdsDoc)
        {
            return new APIResponse<List<LinhaPendentes>>();
        }

        /// <summary>
        /// Returns a default-constructed response without calling the service.
        /// </summary>
        public APIResponse<Dictionary<string, string>> GetMotivosEstorno()
        {
            return new APIResponse<Dictionary<string, string>>();
        }

        /// <summary>
        /// Builds the yearly income statement. It loads company data, selects the non-cancelled
        /// sale documents in the filter, and loads their lines. Lines are grouped per entity, then
        /// each entity's line values are rounded to 2 places and adjusted so that they add up to
        /// the computed total.
        /// </summary>
        public APIResponse<DeclaracaoRendimentos> GetDeclaracaoRendimentosAnual(DadosFiltro Dados)
        {
            // adicionada empresa 
            MapasService mapas = new MapasService(_dadosAcesso);
            APIResponse<DadosEmpresa> resp = mapas.GetDadosEmpresa();
            // Without company data the method returns a default response, before any document
            // lookup happens.
            if(resp == null || resp.Dados == null)
                return new APIResponse<DeclaracaoRendimentos>();
            DeclaracaoRendimentos ret = new DeclaracaoRendimentos(resp.Dados, new List<DeclaracaoRendimentos.Detalhe>());

            string Msg = "";
            DocumentosServiceV2 docsV2 = new DocumentosServiceV2(_dadosAcesso);
            // 2024-09-09 - Usar as TD de venda configuradas nos parametros Vendas  
            Dados.TiposDoc = _dadosAcesso.GetTiposDocsVendas().ToList();
            // The TiposDoc of the given filter was overwritten just above, so the sale document
            // types configured for this access always replace whatever types the caller set.
            List<DocumentosHistorico> lst = docsV2.GetDocumentosHistorico(ref Msg, Dados);
            // remover os anulados 
            lst = lst.FindAll(x => !x.Anulado);
            if(lst.Count == 0)
                return new APIResponse<DeclaracaoRendimentos>();
            List<string> lstIds = lst.Select(x => x.Iddoc).ToList();
            FaturacaoService faturacaoService = new FaturacaoService();
            // Lines are fetched once for all surviving documents and come back keyed by document
            // id. A document missing from this dictionary is skipped below.
            Dictionary<string, List<LinhaPendentes>> lstByDoc = faturacaoService.GetDcIdDocLinhasDocumento(_dadosAcesso, lstIds);
            // só as linhas que existem no serviço 
            Dictionary<string, DeclaracaoRendimentos.Detalhe> detailsDict = new Dictionary<string, DeclaracaoRendimentos.Detalhe>();
            foreach(DocumentosHistorico doc in lst)
            {
                if(!lstByDoc.ContainsKey(doc.Iddoc))
                    continue;
                List<LinhaPendentes> linhas = lstByDoc[doc.Iddoc];
                // 2025-09-09 
                // Error in IRS: We should not take into account documents without reference. 
                linhas.RemoveAll(x => string.IsNullOrEmpty(x.Referencia));
                if(linhas.Count == 0)
                    continue;
                // Details are keyed by Entidade. The first document seen for an entity supplies
                // NomeEnt and NIF, and later documents of the same entity only append lines.
                if(!detailsDict.ContainsKey(doc.Entidade))
                    detailsDict.Add(doc.Entidade, new DeclaracaoRendimentos.Detalhe(doc.NomeEnt, doc.Entidade, doc.NIF,
                                                                                    new List<DeclaracaoRendimentos.LinhasDetalhes>()));
                foreach(LinhaPendentes linha in linhas)
                    detailsDict[doc.Entidade].Linhas.Add(new DeclaracaoRendimentos.LinhasDetalhes(linha.Descricao,
                                                                                                  (decimal)linha.TotalLinha));
            }

            // os detalhes têm todos as Linhas preenchidas, a única coisa que falta é o total 
            foreach(string entidade in detailsDict.Keys)
            {
                DeclaracaoRendimentos.Detalhe dados = detailsDict[entidade];
                // CalculaTotal runs before the per-line rounding, so the rounded line values are
                // compared against this total.
                dados.CalculaTotal();
                decimal soma = 0;
                foreach(var lin in dados.Linhas)
                {
                    lin.Valor = Utils.Arredonda(lin.Valor, 2);
                    soma += lin.Valor;
                }
                // agora ver se está correto. No pior dos casos, ir buscar o maior valor e corrigir na primeira casa decimal 
                if(dados.Linhas.Count > 0)
                {
                    decimal dif = dados.Total - soma;

                    if(dif < 0)
                    {
                        // que corrigir na primeira casa 
                        decimal maiorValor = dados.Linhas.Max(x => x.Valor);
                        DeclaracaoRendimentos.LinhasDetalhes corrigir = dados.Linhas.Find(x => x.Valor == maiorValor);
                        corrigir.Valor = Utils.Arredonda(corrigir.Valor + dif, 2);
                        corrigir.AcertoArred = dif;
                    }
                    else if(dif > 0)
                    {
                        // que corrigir na primeira casa 
                        decimal menorValor = dados.Linhas.Min(x => x.Valor);
                        DeclaracaoRendimentos.LinhasDetalhes corrigir = dados.Linhas.Find(x => x.Valor == menorValor);
                        corrigir.Valor = Utils.Arredonda(corrigir.Valor + dif, 2);
                        corrigir.AcertoArred = dif;
                    }
                }
            }
            // Every entity's detail goes into the response, including its adjusted lines. The
            // result is then returned as a successful OK.
            ret.Dados = detailsDict.Values.ToList();
            return new APIResponse<DeclaracaoRendimentos>(ret, true, "", "", HttpStatusCode.OK);
        }

        /// <summary>
        /// Sends the payment method as the SIGE type Outro to SaveModoPagamento. On success it
        /// stores the returned long id in Dados.IdExterno and returns the same object.
        /// </summary>
        public APIResponse<ModosPagamento> GravaModoPagamento(ModosPagamento Dados)
        {
            APIResponse<ModosPagamento> ret = new APIResponse<ModosPagamento>();
            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/SaveModoPagamento");
            ModosPagamento.SIGE lstPagSIGE = Dados.ToSige(ModosPagamento.SIGE.ModoPagamentoTipos.Outro);
            APIResponse<SIGEResponse<long>> resposta = service.POST_DadosV2<SIGEResponse<long>>(lstPagSIGE);
            // A null Dados is treated as failure, and the service's message, details and status
            // are passed through unchanged.
            if(resposta.Dados == null)
            {
                ret.SetValores(null, false, resposta.Message, resposta.Details, resposta.StatusCode);
                return ret;
            }
            Dados.IdExterno = resposta.Dados.Value.ToString();
            ret.SetValores(Dados, true, "", "", resposta.StatusCode);
            return ret;
        }

        public APIResponse<Dictionary<string, string>> GetPaises()
        {
            return new APIResponse<Dictionary<string, string>>();
        }

        /// <summary>
        /// Asks DocumentosServiceV2 for the series of a single document type. Each series id is
        /// used as the key when it is converted to SeriesDocs. Success is set to true whatever
        /// message GetSeries puts in Msg.
        /// </summary>
        public APIResponse<List<SeriesDocs>> GetSeriesTesouraria(string tipoDoc)
        {
            DocumentosServiceV2 v2 = new DocumentosServiceV2(_dadosAcesso);
            List<SeriesDocs> lst = new List<SeriesDocs>();
            string Msg = "";
            List<SeriesDocs.SIGEsimplificado> series = v2.GetSeries(out Msg, new List<string> { tipoDoc });
            foreach(var serie in series)
                lst.Add(serie.ToSerieDocs(serie.Id.ToString()));
            return new APIResponse<List<SeriesDocs>>
            {
                Dados = lst,
                Message = Msg,
                Success = true
            };
        }

        /// <summary>
        /// The number of decimal places is fixed at 2 and is not read from the service.
        /// </summary>
        public APIResponse<int> GetCasasDecimaisArredondamento()
        {
            APIResponse<int> ret = new APIResponse<int>();
            ret.SetValores(2, true, "", "", HttpStatusCode.OK);
            return ret;
        }

        /// <summary>
        /// Maps the document type codes from GetTiposDocumento to their names. Assigning through
        /// the indexer means a repeated Codigo keeps the name that appears last.
        /// </summary>
        public APIResponse<Dictionary<string, string>> GetTiposParaDocumentosContaCorrente()
        {
            APIResponse<Dictionary<string, string>> ret = new APIResponse<Dictionary<string, string>>();
            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetTiposDocumento");
            APIResponse<SIGEResponse<List<TipoDocNatureza.SIGE>>> resposta = service.GET_GeralV2<SIGEResponse<List<TipoDocNatureza.SIGE>>>();
            if(resposta.Dados == null || resposta.Dados.Value == null)
            {
                ret.SetValores(null, false, resposta.Message, resposta.Details, resposta.StatusCode);
                return ret;
            }
            ret.SetValores(new Dictionary<string, string>(), true, resposta.Message, resposta.Details, resposta.StatusCode);
            foreach(var item in resposta.Dados.Value)
            {
                ret.Dados[item.Codigo] = item.Nome;
            }
            return ret;
        }

        /// <summary>
        /// Reads the same GetTiposDocumento list and returns the first entry whose Codigo equals
        /// tipo exactly. If no entry matches, it answers BadRequest with a not-found message.
        /// </summary>
        public APIResponse<TipoDocNatureza> GetTipoDocContaCorrente(string tipo)
        {
            APIResponse<TipoDocNatureza> ret = new APIResponse<TipoDocNatureza>();
            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetTiposDocumento");
            APIResponse<SIGEResponse<List<TipoDocNatureza.SIGE>>> resposta = service.GET_GeralV2<SIGEResponse<List<TipoDocNatureza.SIGE>>>();
            if(resposta.Dados == null || resposta.Dados.Value == null)
            {
                ret.SetValores(null, false, resposta.Message, resposta.Details, resposta.StatusCode);
                return ret;
            }
            List<TipoDocNatureza.SIGE> lstT = resposta.Dados.Value.FindAll(x => x.Codigo == tipo);
            if(lstT.Count == 0)
            {
                ret.SetValores(null, false, "Tipo de documento não encontrado", "", HttpStatusCode.BadRequest);
                return ret;
            }
            ret.SetValores(lstT.First().ToTipoDocNatureza(), true, resposta.Message, resposta.Details, resposta.StatusCode);
            return ret;
        }

        /// <summary>
        /// Reports success with an empty string and does not store the credentials.
        /// </summary>
        public APIResponse<string> SaveCredenciasComunicacaoSerie(Credenciais info)
        {
            return new APIResponse<string>("", true, "", "", HttpStatusCode.OK);
        }

        /// <summary>
        /// Communicates each series on its own and collects one SeriesDocs per input. Each item
        /// carries the service reply text in RespostaComAT. The overall response is OK even when
        /// individual series fail.
        /// </summary>
        public APIResponse<List<SeriesDocs>> ComunicarSeries(List<DocSerie> lst, string user, string pass)
        {
            APIResponse<List<SeriesDocs>> ret = new APIResponse<List<SeriesDocs>>();
            List<SeriesDocs> comunicacao = new List<SeriesDocs>();
            foreach(DocSerie serie in lst)
            {
                // A series whose IdExterno yields 0 through TryLong was never saved, so it is
                // reported back without a request.
                long idExterno = Utils.TryLong(serie.IdExterno);
                SeriesDocs itemDevolver = new SeriesDocs(serie.TipoDoc, "", "", serie.Serie, serie.DataInicio, DateTime.MinValue, "", "", "");
                itemDevolver.IdExterno = serie.IdExterno.ToString();
                // se as séries nunca foram gravadas, não faz nada!
                if(idExterno == 0)
                {
                    itemDevolver.RespostaComAT = "Não comunicado. Sem ID atribuído";
                    comunicacao.Add(itemDevolver);
                    continue;
                }

                string Retorno = ComunicarSeries(idExterno, serie.DataInicio, user, pass);
                itemDevolver.RespostaComAT = Retorno;
                comunicacao.Add(itemDevolver);
            }
            ret.SetValores(comunicacao, true, "", "", HttpStatusCode.OK);
            return ret;
        }

        /// <summary>
        /// Posts a single series id with credentials to ComunicarSeries and returns the reply text,
        /// or the service message when no data comes back.
        /// </summary>
        public string ComunicarSeries(long id, DateTime dataInicio, string user, string pass)
        {
            // A start date in the past is moved forward to now. A series starting last month is
            // sent with the current time, while a future date is kept.
            DateTime inicio = dataInicio < DateTime.Now ? DateTime.Now : dataInicio;
            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/ComunicarSeries");
            var data = new
            {
                IdsSeries = new List<long>(new[]
                {
                    id
                }),
                DataInicio = inicio,
                Utilizador = user,
                Palavrapasse = pass
            };
            APIResponse<SIGEResponse<string>> resposta = service.POST_DadosV2<SIGEResponse<string>>(data);
            if(resposta.Dados == null)
                return resposta.Message;
            return resposta.Dados.Value;
        }

        /// <summary>
        /// Lists the series to communicate between two dates. A null reply yields an empty list
        /// marked as failure.
        /// </summary>
        public APIResponse<List<SeriesDocs>> GetComunicacaoSeries(DateTime datainicio, DateTime datafim)
        {
            APIResponse<List<SeriesDocs>> ret = new APIResponse<List<SeriesDocs>>();
            WsService service = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetSeriesComunicar");
            var data = new
            {
                DataInicio = datainicio,
                DataFim = datafim
            };
            APIResponse<SIGEResponse<List<SerieComunicar>>> resposta = service.POST_DadosV2<SIGEResponse<List<SerieComunicar>>>(data);
            if(resposta.Dados == null)
            {
                ret.SetValores(new List<SeriesDocs>(), false, resposta.Message, resposta.Details, resposta.StatusCode);
                return ret;
            }
            List<SeriesDocs> lstDevolver = new List<SeriesDocs>();
            foreach(SerieComunicar serieComunicar in resposta.Dados.Value)
            {
                // A missing DataFinal becomes one year before DateTime.MaxValue.
                var dataFinal = serieComunicar.DataFinal !=
                                null ? serieComunicar.DataFinal.Value : DateTime.MaxValue.AddYears(-1);
                // DataInicial is read through .Value, so each returned series must carry a start
                // date. Descricao fills three of the text fields, Activa is inverted into Inativa,
                // and the last error becomes RespostaComAT.
                SeriesDocs dados = new SeriesDocs(serieComunicar.TipoDocumento, serieComunicar.Descricao,
                                                  serieComunicar.Descricao, serieComunicar.Serie,
                                                  serieComunicar.DataInicial.Value,
                                                  dataFinal,
                                                  serieComunicar.Descricao, "", serieComunicar.CodigoFiscal)
                           {
                               Inativa = !serieComunicar.Activa,
                               RespostaComAT = serieComunicar.UltimoErro,
                               EstadoCom = SerieComunicar.GetEstadoCom(serieComunicar.Estado),
                               IdExterno = serieComunicar.ID.ToString()
                           };
                lstDevolver.Add(dados);
            }
            ret.SetValores(lstDevolver, true, "", "", resposta.StatusCode);
            return ret;
        }

        /// <summary>
        /// Returns a default-constructed response without calling the service.
        /// </summary>
        public APIResponse<List<DocRequisicoes>> GetRequisicoes(DadosFiltro filtro)
        {
            return new APIResponse<List<DocRequisicoes>>();
        }
    }
}
