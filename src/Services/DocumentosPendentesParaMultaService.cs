/*
 * Finds overdue sale documents that qualify for a late-payment fine, then issues fine documents
 * for them through the billing web service. The constructor loads the access data for
 * FaturacaoGeral once, and both public methods use it to build the web service client.
 * GetDocumentosPendentesComMulta takes pending documents, drops credit notes and non-article
 * lines, and sizes each fine from the configured Multa bands through GetMulta. CriarMultas takes
 * those results, creates one fine document per item and saves the link between the original
 * document and its fine.
 */
using Faturacao.API.V1;
using Faturacao.DAL;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using SisoDb;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.Services
{
    public class DocumentosPendentesParaMultaService
    {
        private string CnnIdent;
        /// <summary>
        /// Loaded once in the constructor. It supplies the web service client and the set of
        /// credit-note document types.
        /// </summary>
        private AcessoServico DadosAcesso;
        private AcessoAoServico ApiAcesso;
        int AnoLetivo;
        public DocumentosPendentesParaMultaService(string cnnIdent,int anoLetivo)
        {
            this.CnnIdent = cnnIdent;
            this.AnoLetivo = anoLetivo;

            ApiAcesso = new AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
        }

        /// <summary>
        /// di and df are passed unchanged to the web service as the query range.
        /// </summary>
        public List<DocumentoComMulta> GetDocumentosPendentesComMulta(DateTime? di, DateTime? df)
        {
            MultasServices servMultas = new MultasServices(CnnIdent);
            List<Multa> confMultas = servMultas.GetMultas();
            
            // Copy of the article dictionary with upper-cased keys, so the reference check below
            // ignores case. If two keys differ only by case, the one enumerated last wins.
            Dictionary<string, Artigos> dcArt = new Dictionary<string, Artigos>();
            ArtigosServicos sArt = new ArtigosServicos(CnnIdent);
            Dictionary<string, Artigos> dcArtigos = sArt.GetDcArtigosReferencia(false);
            foreach (var item in dcArtigos.Keys)
                dcArt[item.ToUpper()] = dcArtigos[item];

            WsFaturacaoDocumentosV2 WebService = new WsFaturacaoDocumentosV2(DadosAcesso);
            List<DocumentosPendentes> lstPendentes = WebService.GetDocumentosPendentesParaMultas(di, df);
            List<DocumentoComMulta> lstDocApagar = new List<DocumentoComMulta>();

            // Documents of these types never receive a fine.
            HashSet<string> tiposDocsNotaCredito = DadosAcesso.GetTiposDocsNotaCredito();

            foreach (DocumentosPendentes item in lstPendentes)
            {
                if (tiposDocsNotaCredito.Contains(item.TipoDoc))
                {
                    // Para as notas de crédito não tem que gerar multa de atraso !!
                    continue;
                }


                // Lines whose trimmed, upper-cased reference is not a known article are removed
                // from the document's own list. The LinhasPendentes placed in the result therefore
                // hold only article lines.
                item.LinhasPendentes.RemoveAll(x => !dcArt.ContainsKey(x.Referencia.Trim().ToUpper()));

                if (item.LinhasPendentes.Count == 0)
                {
                    continue;
                }

                // Credit-note line totals are added back to the pending amount to give the debt
                // the fine is based on. For example, Pendente 800 with active credit lines
                // totalling 200 gives 1000.
                IEnumerable<LinhaPendentes> linhasValorEmDivida = item.LinhasPendentes.Where(x => x.TemNotaDeCreditoAssociada && x.CabecalhoNotaDeCreditoAtiva);
                double totalLinhasNotaCredito = 0;
                if (linhasValorEmDivida.Any())
                {
                    totalLinhasNotaCredito = linhasValorEmDivida.Select(x => x.TotalLinhaNotaDeCredito).Sum();
                }

                double valorPendenteDocumento = item.Pendente;
                double valorEmDividaComNotaCredito = valorPendenteDocumento + totalLinhasNotaCredito;

                // The due date arrives as text split on '-'. Anything that does not split into
                // exactly three parts is skipped.
                string[] dataDoc = item.DataVencStr.Split('-');
                if (dataDoc.Length != 3)
                {
                    // Erro no formato da data deveria ser sempre DD-MM-YYYY
                    continue;
                }

                // A failed TryParse leaves zero. A zero day, month or year, or a date that does
                // not exist, makes new DateTime throw ArgumentOutOfRangeException, which ends the
                // whole method.
                int dia = 0, mes = 0, ano = 0;
                Int32.TryParse(dataDoc[0], out dia);
                Int32.TryParse(dataDoc[1], out mes);
                Int32.TryParse(dataDoc[2], out ano);
                DateTime dtDoc = new DateTime(ano, mes, dia);

                // Item1 is the number of days overdue and Item2 is the matching band's fine.
                var diasMulta = this.GetMulta(dtDoc, confMultas);
                var diasAtraso = diasMulta.Item1;
                var multa = diasMulta.Item2;

                // Zero here means either that no band matched or that the band's value is zero.
                if (multa.Multa == 0)
                {
                    // Não se justifica adicionar documento a lista de docs validos para a multa
                    continue;
                }


                double valorMulta = 0;
                // Fixed-amount bands use the amount as it is. Percentage bands hold a fraction, so
                // Taxa 5 gives 0.05, and a debt of 1000 gives 50.00, rounded to cents with halves
                // away from zero.
                if (multa.ByMontante)
                {
                    valorMulta = (double)multa.Multa;
                }
                else
                {
                    valorMulta = Math.Round((valorEmDividaComNotaCredito) * (double)multa.Multa, 2, MidpointRounding.AwayFromZero);
                }

                // A zero debt, or a percentage result that rounds to 0.00, drops the document.
                if (valorMulta == 0)
                {
                    // Não se justifica adicionar documento a lista de docs validos para a multa
                    continue;
                }

                // The percentage text multiplies the stored fraction back by 100 to display it as
                // a percent.
                string descMulta = multa.ByMontante ? $"Multa por falta de pagamento {multa.Multa}€" : $"Multa por falta de pagamento em {(multa.Multa * 100)}%";
                // ValorEmDivida is the debt including credit-note lines, while ValorTotalDivida is
                // the document total. TipoMulta is "€" or "%".
                DocumentoComMulta documentoAMulta = new DocumentoComMulta()
                {
                    DataDoc = dtDoc, DiasAtraso = diasAtraso, IdDoc = item.IdDoc, Nif = item.Nif, Nome = item.NomeCliente, ValorEmDivida = valorEmDividaComNotaCredito, ValorMulta = valorMulta, ValorTotalDivida = item.Total, LinhasPendentes = item.LinhasPendentes, DescricaoParaRecibo = descMulta, Doc = item.Documento, PerMulta = multa.Multa, TemMultaPendente = item.TemMultaPendente, TipoMulta = multa.ByMontante ? "€" : "%"
                };

                lstDocApagar.Add(documentoAMulta);
            }

            return lstDocApagar;
        }



        /// <summary>
        /// If no fine bands are configured, returns one failed result and creates nothing.
        /// Otherwise it adds one result per input item, in input order.
        /// </summary>
        public List<ResultadosFaturacao> CriarMultas(string Serie, List<DocumentoComMulta> documentosAMultar,string utilizador, string tipoDoc)
        {
            List<ResultadosFaturacao> resultadosFaturacao = new List<ResultadosFaturacao>();

            MultasServices servMultas = new MultasServices(CnnIdent);
            List<Multa> confMultas = servMultas.GetMultas();
            if (confMultas == null || !confMultas.Any())
            {
                resultadosFaturacao.Add(new ResultadosFaturacao("", "", false, "Falta configurar as multas", "", "", "", "", "", 0, "", "", ""));
                return resultadosFaturacao;
            }

            WsFaturacaoDocumentosV2 WebService = new WsFaturacaoDocumentosV2(DadosAcesso);
            DocumentosVendaService documentosVendaService = new DocumentosVendaService();
            foreach (var docApagar in documentosAMultar)
            {
                // The client's country is always set to "MZ" on fine documents.
                DadosCliente dc = new DadosCliente()
                {
                    Nome = docApagar.Nome,
                    Nif = docApagar.Nif,
                    NumProcesso = docApagar.NumProcesso,
                    Country = "MZ"

                };
                // Each fine is a single line with quantity 1, reference PR0006 and the fine
                // amount, and the document total equals that line.
                LinhasDocumento linha = new LinhasDocumento()
                {
                    Descricao = $"Multa referente ao documento {docApagar.Doc}",
                    Referencia = "PR0006",
                    Quantidade = 1,
                    Valor = docApagar.ValorMulta
                };
                Documento documento = new Documento(dc, new List<LinhasDocumento>() { linha });
                documento.Serie = Serie;
                documento.CDU_ANO = docApagar.AnoCurricular;
                documento.CDU_TURMA = docApagar.Turma;
                documento.TipoDocumento = tipoDoc;
                documento.DataDoc = DateTime.Today;
                documento.TotalDocumento = linha.Valor;
                // The GUID generated here is copied onto the returned document after creation.
                documento.DocGuid = Guid.NewGuid().ToString();
                documento.NifResponsavel = docApagar.Nif;

                APIResponse<Documento> Response = WebService.CriaDocumento(documento, CnnIdent,utilizador);

                // Success requires both the Success flag and non-null Dados. Otherwise the result
                // carries Response.Message and no document data.
                if (Response.Success && (Response.Dados != null))
                {
                    string nomeDoc = $"{Response.Dados.TipoDocumento} {Response.Dados.Serie}/{Response.Dados.Numero}";
                    Response.Dados.NifResponsavel = docApagar.Nif;
                    Response.Dados.DocGuid = documento.DocGuid;
                    string msg = $" Multa referente ao documento {docApagar.Doc} gerada com sucesso {nomeDoc}";

                    resultadosFaturacao.Add(new ResultadosFaturacao("", "", true, msg, documento.Cliente.Nome, documento.Cliente.Nif, nomeDoc, Response.Dados.IDdoc,
                          Response.Dados.TipoDocumento, Response.Dados.Numero, Response.Dados.Serie, 
                          documento.Cliente.CodEntidade,Response.Dados.TipoDocumento));

                    // The link from the original document to the new fine is saved only when the
                    // original IdDoc is present, with 0 passed as the first value.
                    if (!string.IsNullOrEmpty(docApagar.IdDoc))
                        documentosVendaService.SaveDocumentoMulta(new DocumentoMulta(0, docApagar.IdDoc, Response.Dados.IDdoc),utilizador);
                }
                else
                {
                    resultadosFaturacao.Add(new ResultadosFaturacao("", "", false, Response.Message, documento.Cliente.Nome, documento.Cliente.Nif, "", "", "", 0, "",
                        documento.Cliente.CodEntidade,documento.TipoDocumento));
                }


            }

            return resultadosFaturacao;
        }



        /// <summary>
        /// Counts whole days from today's date, so the Ceiling is exact. A closed band containing
        /// the day count is checked first, then an open-ended band (DiaAte 0) whose DiaDe has been
        /// reached. Returns Taxa as a fraction, or 0 when no band matches.
        /// </summary>
        private Tuple<int, decimal> GetPercentagemMulta(DateTime dataDoc, List<Multa> confMultas)
        {
            var dias = (int)Math.Ceiling((DateTime.Now.Date - dataDoc).TotalDays);
            Multa multa = confMultas.FirstOrDefault(x => dias >= x.DiaDe && dias <= x.DiaAte);
            if (multa != null)
                return Tuple.Create(dias, multa.Taxa / 100);

            multa = confMultas.FirstOrDefault(x => dias >= x.DiaDe && x.DiaAte == 0);
            if (multa != null)
                return Tuple.Create(dias, multa.Taxa / 100);

            // nao ha multa
            return Tuple.Create(dias, 0.0m);
        }

        /// <summary>
        /// Measures from DateTime.Now including the time of day, so part of a day counts as a full
        /// day. For example, a midnight due date checked at 09:00 the next day gives Ceiling(1.375)
        /// = 2. When bands overlap, FirstOrDefault picks the first match in list order.
        /// </summary>
        private Tuple<int, MultaCobrar> GetMulta(DateTime dataDoc, List<Multa> confMultas)
        {
            var dias = (int)Math.Ceiling((DateTime.Now - dataDoc).TotalDays);
            Multa multa = confMultas.FirstOrDefault(x => dias >= x.DiaDe && dias <= x.DiaAte);
            MultaCobrar mc = new MultaCobrar();
            decimal MultaPercentagem = 0;
            if (multa != null)
            {
                if (multa.ByMontante)
                {
                    mc.Multa = multa.Montante;
                    mc.ByMontante = true;
                }
                else
                {
                    MultaPercentagem = multa.Taxa / 100;
                    mc.Multa = MultaPercentagem;
                    mc.ByMontante = false;
                }
                return Tuple.Create(dias, mc);
            }

            multa = confMultas.FirstOrDefault(x => dias >= x.DiaDe && x.DiaAte == 0);
            if (multa != null)
            {
                if (multa.ByMontante)
                {
                    mc.Multa = multa.Montante;
                    mc.ByMontante = true;
                }
                else
                {
                    MultaPercentagem = multa.Taxa / 100;
                    mc.Multa = MultaPercentagem;
                    mc.ByMontante = false;
                }
                return Tuple.Create(dias, mc);
            }

            // nao ha multa
            mc.Multa = 0;
            mc.ByMontante = false;
            return Tuple.Create(dias, mc);

        }

        /// <summary>
        /// Multa holds a fixed amount when ByMontante is true, otherwise a fraction such as 0.05.
        /// </summary>
        private class MultaCobrar
        {
            public decimal Multa { get; set; }
            public bool ByMontante { get; set; }
        }
    }
}
