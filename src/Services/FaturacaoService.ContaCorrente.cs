/*
 * Builds structured current-account statements, one per NIF, from a document extract taken from
 * the billing web service, and fills each statement line's observation text and attached lines.
 * GetContaCorrenteGeral does the whole pipeline: fetch, filter hidden series, merge annulled
 * duplicates, total each NIF by document nature, and add observations from document lines, pending
 * lines or receipt settlement lines. AtualizaObservacoesExtratoContaCorrente redoes only the
 * observation step on statements that are already built, loading document lines by IdDoc instead
 * of by date range. TentaTratarDocsReciboSemUtilizador copies the user id from receipts onto
 * invoice-receipt entries that settlement data links to them.
 */
using Faturacao.API.V1;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using MilaLia.Core;
using MilaLia.Core.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace Faturacao.Services
{
    public partial class FaturacaoService
    {
        public List<ContaCorrenteEstruturada> GetContaCorrenteGeral(string CnnIdent, string NifProcurar, DateTime DataInicio, DateTime DataFim, bool carregarLinhas, bool ignoraDetalhesLiq)
        {
            var returnListaFinal = new List<ContaCorrenteEstruturada>();

            //Ir buscar documentos
            var cnn = new AcessoAoServico(CnnIdent);
            // When no access record of the FaturacaoGeral user type is found, an AcessoServico
            // built with 0 is used, so the later web-service calls still get an object.
            var dadosAcesso = cnn.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (dadosAcesso == null)
                dadosAcesso = new AcessoServico(0);
            var wsDoc = new WsFaturacaoDocumentosV2(dadosAcesso);
            var msgOrig = "";

            //Ir buscar toda a conta corrente do nif que está a enviar do cliente acima
            List<ExtratoDocumentosContaCorrente> ListaDocumentos = wsDoc.GetExtratoDocumentosContaCorrente(NifProcurar, DataInicio, DataFim, out msgOrig, ignoraDetalhesLiq);

            if (ListaDocumentos == null)
            {
                // A null extract gives an empty result rather than null, so callers can always
                // iterate the returned list.
                return returnListaFinal;
            }

            // OrderBy is a stable sort, so entries with the same NIF keep the order the service
            // returned them in. That order decides how each NIF's running balance accumulates.
            ListaDocumentos = ListaDocumentos.OrderBy(x => x.Nif).ToList();

            var dg = new DocumentosGeralService();
            // Set keys have the form of SerieConfig.CriaChave ("TipoDoc/Serie"). A document is hidden only when both its
            // series and its type match an entry.
            var hNaoMostrar = dg.GetHashSerieConfigMostrarNaContaCorrente(false);
            if (hNaoMostrar.Count > 0)
                ListaDocumentos.RemoveAll(x => hNaoMostrar.Contains(DBASE.Models.Documentos.SerieConfig.CriaChave(x.TipoDoc, x.IdSerie)));

            var hoje = DateTime.Now;

            Dictionary<string, List<LinhaPendentes>> dictinarioTotal = new Dictionary<string, List<LinhaPendentes>>();
            // The IdDoc-keyed document lines are loaded only on request; otherwise the dictionary
            // stays empty and sales documents get no observation.
            if (carregarLinhas)
                dictinarioTotal = GetDcIdDocLinhasDocumento(DataInicio, DataFim, CnnIdent);

            var dcLinhasRecibosSemValores = new Dictionary<string, List<LinhasLiq>>();

            if (!ignoraDetalhesLiq)
            {
                //Ir buscar recibos para que possa ter a lista de documentos associadosa cada recibo
                var dt2 = new DateTime(hoje.Year, hoje.Month, hoje.Day);
                // Receipts are fetched up to today or up to DataFim, whichever is later. For
                // example, if DataFim is yesterday, today is used; if DataFim is next month,
                // DataFim is used.
                if (dt2 < DataFim.Date)
                    dt2 = DataFim.Date;
                dcLinhasRecibosSemValores = GetDcIdLinhasRecibosSemValores(DataInicio, dt2, CnnIdent);
            }

            var dictionaryDocsAnuladosComLinhasAnuladas = new Dictionary<string, ExtratoDocumentosContaCorrente>();

            // These are the IdDocs of every entry flagged annulled. The extract can list one
            // document several times, and only some of its copies may carry the flag.
            var ListaDocsAnuladosAll = new HashSet<string>(ListaDocumentos.FindAll(x => x.Anulado).Select(x => x.IdDoc));

            // First pass: every entry that shares an IdDoc with an annulled entry is itself marked
            // annulled and zeroed. For example, three "A" entries with one annulled become three
            // annulled "A" entries with total 0.
            foreach (ExtratoDocumentosContaCorrente x2 in ListaDocumentos)
            {
                ExtratoDocumentosContaCorrente dt = x2;
                if (ListaDocsAnuladosAll.Contains(dt.IdDoc))
                {
                    dt.Anulado = true;
                    dt.Total = 0;
                }
            }

            // Second pass: the first annulled entry per IdDoc is kept in the dictionary. Later
            // copies get a null IdDoc so the RemoveAll below drops them, and only one zero-valued
            // line per annulled document remains.
            foreach (ExtratoDocumentosContaCorrente x2 in ListaDocumentos)
            {
                ExtratoDocumentosContaCorrente dt = x2;
                if (dt.Anulado)
                {
                    dt.Total = 0;
                    if (!dictionaryDocsAnuladosComLinhasAnuladas.ContainsKey(dt.IdDoc))
                    {
                        dictionaryDocsAnuladosComLinhasAnuladas.Add(dt.IdDoc, dt);
                    }
                    else
                        x2.IdDoc = null;
                }
            }


            ListaDocumentos.RemoveAll(x => x.IdDoc == null);

            //Ciclo todos os documentos que fui devolvido pelo nif e crio uma entrada por cada nif
            var ListaNifsDEstaPesquisa = ListaDocumentos.Select(x => x.Nif).Distinct().ToList();

            //Ibusco as naturezas dos documentos
            var lstTiposNaturezaDocumentos = wsDoc.GetNaturezaDocs(out msgOrig);
            var dcNaturezaTipoDocs = lstTiposNaturezaDocumentos.ToDictionary(x => x.Documento, y => y.Natureza);


            var ltTiposRecibos = dadosAcesso.GetTiposDocsRecibos();
            var ltTiposFaturasVendas = dadosAcesso.GetTiposDocsVendas();

            var tiposInternos = dadosAcesso.GetTiposDocInternos();

            // The natures "D" and "C" drive both the header totals and the line values. A document
            // type listed under neither nature appears as a line with zero debit and credit and
            // leaves the balance unchanged.
            var DocsDebito = lstTiposNaturezaDocumentos.FindAll(x => x.Natureza == "D").Select(x => x.Documento).ToList();
            var DocsCredito = lstTiposNaturezaDocumentos.FindAll(x => x.Natureza == "C").Select(x => x.Documento).ToList();

            var verificouAlgumInterno = ListaDocumentos.Exists(x => tiposInternos.Contains(x.TipoDoc));
            Dictionary<string, List<LinhaPendentes>> dictionaryPendentes = new Dictionary<string, List<LinhaPendentes>>();
            // Pending lines are keyed by NIF and fetched only when lines are wanted and at least
            // one internal document type is present.
            if (carregarLinhas && verificouAlgumInterno)
                dictionaryPendentes = GetDcNifLinhasPendendentes(CnnIdent);

            foreach (string Nif in ListaNifsDEstaPesquisa)
            {
                List<ExtratoDocumentosContaCorrente> ListaDocsParaEstePerfil = ListaDocumentos.FindAll(x => x.Nif == Nif);

                if (ListaDocsParaEstePerfil.Count == 0)
                {
                    continue;
                }

                ExtratoDocumentosContaCorrente cc = ListaDocsParaEstePerfil.FirstOrDefault();

                // linhaCreditoTotal sums the debit-nature documents and linhaDebitoTotal sums the
                // credit-nature ones. Each total is rounded to 2 decimals before summing, and the
                // sum is rounded again. For example, debit documents of 150 and 50 and a credit
                // document of -80 give 200 and 80, and Abs keeps the credit side positive.
                double linhaCreditoTotal = ListaDocsParaEstePerfil.FindAll(x => DocsDebito.Contains(x.TipoDoc)).Sum(x => Utils.Arredonda(x.Total, 2));
                double linhaDebitoTotal = ListaDocsParaEstePerfil.FindAll(x => DocsCredito.Contains(x.TipoDoc)).Sum(x => Utils.Arredonda(x.Total, 2));
                linhaCreditoTotal = Utils.Arredonda(linhaCreditoTotal, 2);
                linhaDebitoTotal = Utils.Arredonda(linhaDebitoTotal, 2);
                linhaDebitoTotal = Math.Abs(linhaDebitoTotal);
                // With the figures above, the header balance is 200 - 80 = 120. The header stores
                // linhaCreditoTotal as Debito and linhaDebitoTotal as Credito.
                var linhaSaldoTotal = Utils.Arredonda(linhaCreditoTotal - linhaDebitoTotal, 2);

                var nov = new ContaCorrenteEstruturada();
                nov.LinhaCabecalho.NifCliente = Nif;
                nov.LinhaCabecalho.Credito = linhaDebitoTotal;
                nov.LinhaCabecalho.Debito = linhaCreditoTotal;
                nov.LinhaCabecalho.Documento = "";
                nov.LinhaCabecalho.NomeCliente = cc.NomeCliente;
                nov.LinhaCabecalho.Saldo = linhaSaldoTotal;
                nov.LinhaCabecalho.TipoDoc = "";
                nov.LinhaCabecalho.Serie = "";
                nov.LinhaCabecalho.IdDoc = "";
                nov.LinhaCabecalho.Obs = "";
                nov.LinhaCabecalho.CodEntidade = cc.CodEntidade;

                // The running balance is kept in decimal for each NIF and restarts at 0 for every
                // NIF.
                decimal vlrLinhasSaldoParaCalculo = 0;

                foreach (ExtratoDocumentosContaCorrente dt2 in ListaDocsParaEstePerfil)
                {
                    var dt = dt2;

                    var novaLnhaDetalhe = new ContaCorrente
                    {
                        NomeCliente = dt.NomeCliente,
                        Numero = dt.Numero,
                        Serie = dt.Serie,
                        Documento = dt.Documento,
                        IdDoc = dt.IdDoc,
                        TipoDoc = dt.TipoDoc,
                        DataDoc = dt.DataDoc,
                        NifCliente = dt.Nif,
                    };

                    decimal valorDebito = 0;
                    decimal valorCredito = 0;

                    novaLnhaDetalhe.Pendente = dt.Pendente;

                    // A type listed under both natures gets both a debit and a credit value. The
                    // two then net out in the running balance.
                    if (DocsDebito.Contains(dt.TipoDoc))
                        valorDebito = (decimal)dt.Total;
                    if (DocsCredito.Contains(dt.TipoDoc))
                        valorCredito = Math.Abs((decimal)dt.Total);

                    if (valorDebito != 0)
                        vlrLinhasSaldoParaCalculo = vlrLinhasSaldoParaCalculo + valorDebito;

                    if (valorCredito != 0)
                        vlrLinhasSaldoParaCalculo = vlrLinhasSaldoParaCalculo - valorCredito;

                    novaLnhaDetalhe.Debito = (double)valorDebito;
                    novaLnhaDetalhe.Credito = (double)valorCredito;
                    // Each line's Saldo is the balance after that document. For example, an
                    // invoice of 100 followed by a credit-nature receipt of -30 gives line
                    // balances of 100 and 70.
                    novaLnhaDetalhe.Saldo = (double)vlrLinhasSaldoParaCalculo;
                    novaLnhaDetalhe.Obs = "";

                    //Insiro a obs contendo os docs originais associados
                    if (tiposInternos.Contains(novaLnhaDetalhe.TipoDoc))
                    {
                        if (dictionaryPendentes.ContainsKey(novaLnhaDetalhe.NifCliente))
                        {
                            var listaLinhasPendentes = dictionaryPendentes[novaLnhaDetalhe.NifCliente];

                            var details = listaLinhasPendentes.FindAll(y => y.IdDoc == novaLnhaDetalhe.IdDoc);
                            if (details.Any())
                            {
                                List<string> ltHist = details.Select(y => y.Descricao).ToList();
                                // For internal documents, the descriptions of the pending lines
                                // with this IdDoc are joined with "; ".
                                novaLnhaDetalhe.Obs = string.Join("; ", ltHist);
                            }
                            // ListaPen receives the whole pending list for the NIF, not only the
                            // lines that match this document.
                            novaLnhaDetalhe.ListaPen = listaLinhasPendentes;
                        }
                    }
                    else if (ltTiposFaturasVendas.Contains(novaLnhaDetalhe.TipoDoc))
                    {
                        // When carregarLinhas is false, this dictionary is empty and sales lines
                        // keep an empty Obs and no ListaPen.
                        if (dictinarioTotal.ContainsKey(novaLnhaDetalhe.IdDoc))
                        {
                            //Obter as linhas
                            var listaLinhas = dictinarioTotal[novaLnhaDetalhe.IdDoc];

                            //Obter os documentos
                            var details = listaLinhas.FindAll(y => y.IdDoc == novaLnhaDetalhe.IdDoc);
                            if (details.Any())
                            {
                                List<string> ltHist = details.Select(y => y.Descricao).ToList();
                                novaLnhaDetalhe.Obs = string.Join(Environment.NewLine, ltHist);
                            }
                            novaLnhaDetalhe.ListaPen = listaLinhas;
                        }
                    }
                    else if (ltTiposRecibos.Contains(novaLnhaDetalhe.TipoDoc))
                    {
                        // When ignoraDetalhesLiq is true, the receipt map stays empty, so receipt
                        // lines get no list of settled documents.
                        if (dcLinhasRecibosSemValores.ContainsKey(novaLnhaDetalhe.IdDoc))
                        {
                            var listaLinhasRecibosSemValor = dcLinhasRecibosSemValores[novaLnhaDetalhe.IdDoc];

                            var sb = new StringBuilder();
                            foreach (var item in listaLinhasRecibosSemValor)
                            {
                                var tipoDoc = item.TipoDocOrig;
                                var serie = item.SerieOrig;
                                var num = item.NumDocOrig;
                                // Each settled document is written on its own line as type, a
                                // space, series, a backslash and number. For example, type FT,
                                // series A and number 12 give "FT A\12".
                                sb.AppendLine(String.Format("{0} {1}\\{2}", tipoDoc, serie, num));
                            }

                            novaLnhaDetalhe.Obs = sb.ToString();
                        }
                    }

                    novaLnhaDetalhe.Incobravel = dt.Incobravel;

                    nov.LinhasDetalhe.Add(novaLnhaDetalhe);
                }

                returnListaFinal.Add(nov);
            }

            return returnListaFinal;
        }

        /// <summary>
        /// The lines in listaDocumentosCC are updated in place. Their Obs and ListaPen are
        /// overwritten only where a matching source is found, and nothing is returned.
        /// </summary>
        public void AtualizaObservacoesExtratoContaCorrente(AcessoServico dadosAcesso, bool ignoraDetalhesLiq, List<ContaCorrenteEstruturada> listaDocumentosCC)
        {
            // An empty input ends the method before any lookup or connection setup.
            if (listaDocumentosCC.Count == 0)
                return;

            // Receipt and pending lines are read through a connection string fixed to the
            // BD_SIGF_PROD item, not one passed in by the caller.
            var CnnIdent = SQL.GetConnectionString(BdItem.BD_SIGF_PROD);

            var hoje = DateTime.Now;

            //Obter as linhas dos documentos de faturação
            var linhasDocs = listaDocumentosCC.SelectMany(x => x.LinhasDetalhe).ToList();
            // The earliest and latest document dates across all statements bound the receipt
            // lookup below.
            var min = linhasDocs.Min(x => x.DataDoc).Value;
            var max = linhasDocs.Max(x => x.DataDoc).Value;
            var listaUniqueIdDocs = linhasDocs.Select(x => x.IdDoc).ToList();
            // Document lines are fetched for the listed IdDocs through the access data, rather
            // than by date range as in GetContaCorrenteGeral.
            Dictionary<string, List<LinhaPendentes>> dictinarioLinhasDocuments = GetDcIdDocLinhasDocumento(dadosAcesso, listaUniqueIdDocs);

            var dcLinhasRecibosSemValores = new Dictionary<string, List<LinhasLiq>>();
            if (!ignoraDetalhesLiq)
            {
                var dt2 = new DateTime(hoje.Year, hoje.Month, hoje.Day);
                if (dt2 < max.Date)
                    dt2 = max.Date;
                // The receipt range runs from the earliest document date to today, or to the
                // latest document date if that is later.
                dcLinhasRecibosSemValores = GetDcIdLinhasRecibosSemValores(min, dt2, CnnIdent);
            }

            var ltTiposRecibos = dadosAcesso.GetTiposDocsRecibos();
            var ltTiposFaturasVendas = dadosAcesso.GetTiposDocsVendas();

            var tiposInternos = dadosAcesso.GetTiposDocInternos();

            var verificouAlgumInterno = linhasDocs.Exists(x => tiposInternos.Contains(x.TipoDoc));
            Dictionary<string, List<LinhaPendentes>> dictionaryPendentes = new Dictionary<string, List<LinhaPendentes>>();
            // Unlike GetContaCorrenteGeral, there is no flag gating this. Pending lines are loaded
            // whenever any line has an internal document type.
            if (verificouAlgumInterno)
                dictionaryPendentes = GetDcNifLinhasPendendentes(CnnIdent);

            foreach (var cnn in listaDocumentosCC)
            {
                foreach (var linha in cnn.LinhasDetalhe)
                {

                    // The same three exclusive branches and join formats as in
                    // GetContaCorrenteGeral apply here, so the two methods produce the same
                    // observation text for the same sources.
                    if (tiposInternos.Contains(linha.TipoDoc))
                    {
                        if (dictionaryPendentes.ContainsKey(linha.NifCliente))
                        {
                            var listaLinhasPendentes = dictionaryPendentes[linha.NifCliente];

                            var details = listaLinhasPendentes.FindAll(y => y.IdDoc == linha.IdDoc);
                            if (details.Any())
                            {
                                List<string> ltHist = details.Select(y => y.Descricao).ToList();
                                linha.Obs = string.Join("; ", ltHist);
                            }
                            linha.ListaPen = listaLinhasPendentes;
                        }
                    }
                    else if (ltTiposFaturasVendas.Contains(linha.TipoDoc))
                    {
                        if (dictinarioLinhasDocuments.ContainsKey(linha.IdDoc))
                        {
                            //Obter as linhas
                            var listaLinhas = dictinarioLinhasDocuments[linha.IdDoc];

                            //Obter os documentos
                            var details = listaLinhas.FindAll(y => y.IdDoc == linha.IdDoc);
                            if (details.Any())
                            {
                                List<string> ltHist = details.Select(y => y.Descricao).ToList();
                                linha.Obs = string.Join(Environment.NewLine, ltHist);
                            }
                            linha.ListaPen = listaLinhas;
                        }
                    }
                    else if (ltTiposRecibos.Contains(linha.TipoDoc))
                    {
                        if (dcLinhasRecibosSemValores.ContainsKey(linha.IdDoc))
                        {
                            var listaLinhasRecibosSemValor = dcLinhasRecibosSemValores[linha.IdDoc];

                            var sb = new StringBuilder();
                            foreach (var item in listaLinhasRecibosSemValor)
                            {
                                var tipoDoc = item.TipoDocOrig;
                                var serie = item.SerieOrig;
                                var num = item.NumDocOrig;
                                sb.AppendLine(String.Format("{0} {1}\\{2}", tipoDoc, serie, num));
                            }

                            linha.Obs = sb.ToString();
                        }
                    }


                }
            }



        }

        /// <summary>
        /// Entries in listaDocumentos are changed in place: an invoice-receipt gets the
        /// IdUtilizador of the receipt that settlement data links it to.
        /// </summary>
        public void TentaTratarDocsReciboSemUtilizador(List<ExtratoDocumentosContaCorrente> listaDocumentos, AcessoServico dadosAcesso)
        {
            var ltCons = new List<TipoDoc>() { TipoDoc.FaturaAdiantamento, TipoDoc.FaturaRecibo, TipoDoc.Recibo };

            var listaTiposDocsEstaEmpresa = dadosAcesso.TipoDocs.FindAll(y => ltCons.Contains(y.TipoIdent));

            var lstTiposFR = dadosAcesso.GetTiposDocsFaturasRecibo();

            // Each of these early returns skips the web-service call when there are no
            // invoice-receipt types, no receipt types, or no documents of either kind to match.
            if (lstTiposFR.Count == 0)
                return;

            var lstTiposRecibo = dadosAcesso.GetTiposDocsRecibos();

            if (lstTiposRecibo.Count == 0)
                return;

            var listaApenasFaturas = listaDocumentos.FindAll(x => lstTiposFR.Contains(x.TipoDoc));

            if (listaApenasFaturas.Count == 0)
                return;

            var listaApenasIdsRecibos = listaDocumentos.FindAll(x => lstTiposRecibo.Contains(x.TipoDoc));

            if (listaApenasIdsRecibos.Count == 0)
                return;

            var dcDocs = new Dictionary<string, ExtratoDocumentosContaCorrente>();

            foreach (var item in listaApenasIdsRecibos)
            {
                // Receipts are indexed by IdDoc. A repeated IdDoc keeps the last entry, so each
                // receipt id is sent once.
                dcDocs[item.IdDoc] = item;
            }

            var wsDoc = new WsFaturacaoDocumentosV3(dadosAcesso);
            var msgOrig = "";
            var lstIdsRecibos = dcDocs.Keys.ToList();
            // A single call fetches the settlement lines for all the receipt ids at once.
            var listaLiquidacoesDocumento = wsDoc.GetLiquidacoesDocumento(ref msgOrig, lstIdsRecibos);
            var dcConvrtIdFaturaParaIdRecibo = new Dictionary<string, string>();

            foreach (var documentoRecibo in listaLiquidacoesDocumento)
            {
                foreach (var linhasLiquidacao in documentoRecibo.LinhaRecibo)
                {
                    // If several settlement lines share an IdDoc, the last one read wins.
                    dcConvrtIdFaturaParaIdRecibo[linhasLiquidacao.IdDoc] = linhasLiquidacao.IdRecibo;
                }
            }

            foreach (var extratosDocsContaCorrente in listaApenasFaturas)
            {
                // The link goes invoice IdDoc to IdRecibo to receipt entry. An invoice is left
                // unchanged when it has no settlement line, or when its receipt is not among the
                // receipts in listaDocumentos.
                if (!dcConvrtIdFaturaParaIdRecibo.ContainsKey(extratosDocsContaCorrente.IdDoc))
                    continue;

                var idRecibo = dcConvrtIdFaturaParaIdRecibo[extratosDocsContaCorrente.IdDoc];
                if (!dcDocs.ContainsKey(idRecibo))
                    continue;
                var infoDocCorrespondente = dcDocs[idRecibo];

                extratosDocsContaCorrente.IdUtilizador = infoDocCorrespondente.IdUtilizador;
            }
        }

    }
}
