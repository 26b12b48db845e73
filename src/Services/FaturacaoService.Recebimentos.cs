/*
 * Builds a receipts map from the billing web service's current-account extract, plus lookups that
 * index pending, liquidation and document lines by document id or NIF.
 * GetMapaRecebimentosModoPagamento fetches settled documents for a date range and keeps the
 * receipt-type, non-cancelled ones. It attaches a user to each from the local emission logs, flips
 * the sign of invoice-receipts and, for two NIF-specific setups, drops entries that would
 * double-count a payment. It then emits rows grouped by payment mode, NIF, day and user. Several
 * public methods first resolve AcessoServico from a connection identifier, falling back to an
 * empty one when none is returned, and query a WsFaturacaoDocumentosV2 client.
 */
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using Faturacao.Logs;
using Faturacao.Logs.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.Services
{
    public partial class FaturacaoService
    {

        #region BralaTor
        /// <summary>
        /// Removes from listaDocumentos, in place, every invoice-receipt whose liquidation (as
        /// reported by the V3 service) names a receipt that is also in the same list, so the same
        /// payment is not shown twice. Returns without touching the list when the access data
        /// defines no invoice-receipt or no receipt types, or when the list holds no document of
        /// either kind.
        /// </summary>
        public void TentaTratarDocsReciboFaturasRecibos(List<ExtratoDocumentosContaCorrente> listaDocumentos, AcessoServico dadosAcesso)
        {
            //Verificar Recibos de Fatura Recibo
            //Ver Faturas Recibo que Exitam no ListaDocumentos
            //Depois Ver Recibos que as tenham nas linhas
            //Se Existir um Recibo para Este Doc, Retirá-lo
            //assim ainda no servico nao existe a informassao de quem criou o reciecho logo ao nao conseguir determiar o criador
            //compara-se as faturas recibo emitidas automatica e os seus recibos para verificar se existe um recibo de fatura recibo

            List<ConfigTipoDoc> lstTiposRA = dadosAcesso.TipoDocs.FindAll(x => new List<TipoDoc> { TipoDoc.FaturaAdiantamento, TipoDoc.FaturaRecibo, TipoDoc.Recibo }.Contains(x.TipoDoc));
            HashSet<string> lstTiposFR = dadosAcesso.GetTiposDocsFaturasRecibo();
            if (lstTiposFR.Count == 0)
                return;
            HashSet<string> lstTiposRecibo = dadosAcesso.GetTiposDocsRecibos();
            if (lstTiposRecibo.Count == 0)
                return;
            List<ExtratoDocumentosContaCorrente> lstFaturasRecibo = listaDocumentos.FindAll(x => lstTiposFR.Contains(x.TipoDoc));
            if (lstFaturasRecibo.Count == 0)
                return;
            //apenas os recibos
            List<ExtratoDocumentosContaCorrente> lstRecibos = listaDocumentos.FindAll(x => lstTiposRecibo.Contains(x.TipoDoc));
            if (lstRecibos.Count == 0)
                return;
            // Receipt id to receipt; if the list repeats an IdDoc the last one is kept. Its keys
            // are both the ids sent to the service and the set used to check that a linked receipt
            // is present.
            Dictionary<string, ExtratoDocumentosContaCorrente> dcRecibosId = new Dictionary<string, ExtratoDocumentosContaCorrente>();
            foreach (ExtratoDocumentosContaCorrente item in lstRecibos)
            {
                dcRecibosId[item.IdDoc] = item;
            }
            WsFaturacaoDocumentosV3 ws = new WsFaturacaoDocumentosV3(dadosAcesso);
            string strErrorMessage = "";
            List<string> lstIdDocs = dcRecibosId.Keys.ToList();
            // Each returned DocumentoRecibo carries lines that pair a settled document (IdDoc)
            // with the receipt that settled it (IdRecibo).
            List<DocumentoRecibo> lstLiquidacoesDocumentos = ws.GetLiquidacoesDocumento(ref strErrorMessage, lstIdDocs);
            Dictionary<string, string> dcRecibosDocumentos = new Dictionary<string, string>();
            foreach (DocumentoRecibo docRecibo in lstLiquidacoesDocumentos)
            {
                foreach (LinhasLiquidacao linDoc in docRecibo.LinhaRecibo)
                {
                    // Keyed by IdDoc with IdRecibo as the value; on repeats the last line read
                    // wins.
                    dcRecibosDocumentos[linDoc.IdDoc] = linDoc.IdRecibo;
                }
            }
            HashSet<string> hDocsRetirar = new HashSet<string>();
            // Example: invoice-receipt A has a liquidation line naming receipt R1; A is marked for
            // removal only if R1 is one of the receipts in listaDocumentos, and kept if the line
            // names a receipt outside the list or A has no line at all.
            foreach (ExtratoDocumentosContaCorrente docFR in lstFaturasRecibo)
            {
                if (!dcRecibosDocumentos.ContainsKey(docFR.IdDoc))
                    continue;
                string strIdReciboFaturaRecibo = dcRecibosDocumentos[docFR.IdDoc];
                if (!dcRecibosId.ContainsKey(strIdReciboFaturaRecibo))
                    continue;
                hDocsRetirar.Add(docFR.IdDoc);
            }
            // RemoveAll matches by IdDoc, so every list entry carrying a marked id goes, not just
            // the first.
            if (hDocsRetirar.Count > 0)
                listaDocumentos.RemoveAll(x => hDocsRetirar.Contains(x.IdDoc));
        }
        #endregion [BralaTor]
        #region MapaRecebimentos

        /// <summary>
        /// Retorna lista de documentos de recebimento com moddos de pagamento no campo ModoPag
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="DataInicial"></param>
        /// <param name="DataFinal"></param>
        /// <param name="IdUtilizador"></param>
        /// <param name="AgruparDocumentos"></param>
        /// <returns></returns>
        public List<ExtratoDocumentosContaCorrente> GetMapaRecebimentosModoPagamento(string CnnIdent, DateTime DataInicial, DateTime DataFinal, string IdUtilizador, bool AgruparDocumentos)
        {
            // Result list; returned empty when the extract call yields null.
            List<ExtratoDocumentosContaCorrente> lst = new List<ExtratoDocumentosContaCorrente>();
            API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);

            // The fallback keeps dadosAcesso non-null so the member calls below (TipoDocs,
            // GetTiposDocs, Nif) can run.
            AcessoServico dadosAcesso = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (dadosAcesso == null)
                dadosAcesso = new AcessoServico(0, "", "", "", false, false);
            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(dadosAcesso);
            string strErrorMessage = "";

            #region TiposDoc
            // Document kinds counted as receipts; their configured codes become docsRecebimentos.
            // lstTiposRA holds only the Adiantamento codes and only decides whether the
            // pending-emission log is read.
            List<TipoDoc> ltCons = new List<TipoDoc> { TipoDoc.FaturaAdiantamento, TipoDoc.FaturaRecibo, TipoDoc.Recibo, TipoDoc.PagamentoCliente, TipoDoc.Adiantamento };
            List<ConfigTipoDoc> lstTiposRAD = dadosAcesso.TipoDocs.FindAll(x => ltCons.Contains(x.TipoDoc));
            HashSet<string> lstTiposRA = dadosAcesso.GetTiposDocs(new List<TipoDoc> { TipoDoc.Adiantamento });
            HashSet<string> lstTiposFR = dadosAcesso.GetTiposDocsFaturasRecibo();
            List<string> docsRecebimentos = lstTiposRAD.Select(x => x.CodTipoDoc).ToList();
            #endregion TiposDoc

            #region ListaDocumentos
            // strErrorMessage is overwritten through the out parameter; a null list ends the
            // method with an empty result.
            List<ExtratoDocumentosContaCorrente> lstDocsLiquidados = ws.GetExtratoDocumentosContaCorrente("", DataInicial, DataFinal, out strErrorMessage, true, false);
            if (lstDocsLiquidados == null)
                return lst;
            // Sorting by date and then payment mode matters because the grouping loop below walks
            // this list in order, so output groups appear in the order of their earliest member.
            lstDocsLiquidados = lstDocsLiquidados.OrderBy(x => x.DataDoc).ThenBy(y => y.ModoPag).ToList();
            // The type filter runs after the sort; FindAll keeps relative order, so the sorted
            // order survives both filters.
            lstDocsLiquidados = lstDocsLiquidados.FindAll(x => docsRecebimentos.Contains(x.TipoDoc));//retirar notas de credito/debito
            lstDocsLiquidados = lstDocsLiquidados.FindAll(x => !x.Anulado);
            #endregion ListaDocumentos

            #region ModosPagamento
            // Payment-mode code (CodMov) to description; the first description read for a code
            // wins.
            Dictionary<string, string> dcModosPag = new Dictionary<string, string>();
            List<ModosPagamento> lstModosPag = ws.GetModosPagamento(ref strErrorMessage);
            foreach (ModosPagamento ReciboModoPag in lstModosPag)
            {
                if (!dcModosPag.ContainsKey(ReciboModoPag.CodMov)) dcModosPag.Add(ReciboModoPag.CodMov, ReciboModoPag.Desc);
            }
            #endregion ModosPagamento

            #region RAD Pendente
            // The pending log is read only when some Adiantamento-type document still has Pendente
            // above zero; the emitted log is always read.
            bool temRADPendentes = false;
            if (lstTiposRA.Count > 0)
                temRADPendentes = lstDocsLiquidados.Exists(x => x.Pendente > 0 && lstTiposRA.Contains(x.TipoDoc));
            List<EmissaoPendente> lstRADPendentes = new List<EmissaoPendente>();
            List<EmissaoFaturaRecibo> lstRADEmitidos = new LogsService().ReadAll().ToList();
            if (temRADPendentes)
                lstRADPendentes = new LogsService().GetEmissaoPendentes().ToList();
            #endregion RAD Pendente
            #region DcDocUser
            // Document id to the user who issued it. Emitted-log entries are added first, so for
            // an id in both logs the emitted entry's user wins; a null or empty user is stored as
            // "" and also written back onto the log object.
            Dictionary<string, string> dcDocUser = new Dictionary<string, string>();
            foreach (EmissaoFaturaRecibo itemEnviado in lstRADEmitidos)
            {
                if (string.IsNullOrEmpty(itemEnviado.IDUser))
                    itemEnviado.IDUser = "";
                if (!dcDocUser.ContainsKey(itemEnviado.IDDoc)) dcDocUser.Add(itemEnviado.IDDoc, itemEnviado.IDUser);
            }
            foreach (EmissaoPendente itemPendente in lstRADPendentes)
            {
                if (string.IsNullOrEmpty(itemPendente.IDUser))
                    itemPendente.IDUser = "";
                if (!dcDocUser.ContainsKey(itemPendente.IDDoc)) dcDocUser.Add(itemPendente.IDDoc, itemPendente.IDUser);
            }
            #endregion DcDocUser
            #region Tratar

            HashSet<string> lstTiposRecibo = dadosAcesso.GetTiposDocsRecibos();

            // Each document gets its total rounded to 2 places and its IdUtilizador set, "" when
            // no log entry names the document. Invoice-receipt totals are negated here. Example:
            // an invoice-receipt of 25.40 becomes -25.40, and in the non-InovarSIGE path the
            // output flip below turns it back to 25.40, while a receipt of 25.40 comes out as
            // -25.40.
            foreach (ExtratoDocumentosContaCorrente itemLiq in lstDocsLiquidados)
            {
                itemLiq.Total = Utils.Arredonda(itemLiq.Total, 2);//para corrigir erros de arredondamentos invovuntarios
                string idUserLinha = "";
                if (dcDocUser.ContainsKey(itemLiq.IdDoc))
                    idUserLinha = dcDocUser[itemLiq.IdDoc];
                itemLiq.IdUtilizador = idUserLinha;

                if (lstTiposFR.Contains(itemLiq.TipoDoc))//ATENCAO AQUI QUANDO TIVIREM CONSELGIO TODO TIPO TEM DE DIZER SE E FAT REC
                {
                    itemLiq.Total = -itemLiq.Total;
                }
            }
            // At most one of the two removal routines runs, chosen by the client's NIF. It runs
            // after users and signs are set and before the user filter, so removals apply to every
            // user's view.
            bool usaInovarSige = UsaInovarSIGE(dadosAcesso.Nif);
            if (usaInovarSige)
                TentaTratarDocsReciboSemUtilizador(lstDocsLiquidados, dadosAcesso);
            else if (dadosAcesso.Nif == NIFBralaTor)
                TentaTratarDocsReciboFaturasRecibos(lstDocsLiquidados, dadosAcesso);
            // "0" means all users; for any other id, documents with no logged user ("") are
            // excluded.
            if (IdUtilizador != "0")
                lstDocsLiquidados = lstDocsLiquidados.FindAll(x => x.IdUtilizador == IdUtilizador);

            #endregion Tratar


            // Used only as a set of group keys already emitted, so each group is output once.
            Dictionary<string, string> dcJaAgrupamos = new Dictionary<string, string>();

            foreach (ExtratoDocumentosContaCorrente Doc in lstDocsLiquidados)
            {
                string idUserLinha = Doc.IdUtilizador;
                //modoPagCodmov#NIf#datadoc#idutilizador
                string pesq = Doc.ModoPag + '#' + Doc.Nif + '#' + Doc.DataDoc.Date + '#' + idUserLinha;
                if (dcJaAgrupamos.ContainsKey(pesq))
                    continue;
                dcJaAgrupamos.Add(pesq, pesq);
                // Rescans the whole list, so the group also takes matching documents that appear
                // before or after Doc; Doc itself always matches its own key.
                List<ExtratoDocumentosContaCorrente> lstGroup = lstDocsLiquidados.FindAll(x => x.ModoPag == Doc.ModoPag && x.Nif == Doc.Nif && x.DataDoc.Date == Doc.DataDoc.Date && x.IdUtilizador == idUserLinha);
                if (lstGroup.Count == 0)
                    continue;
                // Grouped mode emits one row per group, copying the descriptive fields (number,
                // series, IdDoc, client) from Doc, the first group member in sort order. The other
                // mode emits one row per member, still clustered by group.
                if (AgruparDocumentos)
                {
                    ExtratoDocumentosContaCorrente docNovo = new ExtratoDocumentosContaCorrente();
                    docNovo.DataDoc = Doc.DataDoc.Date;
                    docNovo.DataLiq = Doc.DataLiq;
                    docNovo.DataVenc = Doc.DataVenc;
                    docNovo.Documento = Doc.Documento;
                    docNovo.Filial = Doc.Filial;
                    docNovo.IdDoc = Doc.IdDoc;
                    docNovo.ModoPag = Doc.ModoPag;
                    // Codes found in dcModosPag become their description; unknown codes are kept.
                    // An empty result, from either an empty code or an empty description, becomes
                    // the fixed fallback text.
                    if (dcModosPag.ContainsKey(Doc.ModoPag))
                        docNovo.ModoPag = dcModosPag[Doc.ModoPag];
                    if (docNovo.ModoPag == "")
                        docNovo.ModoPag = "Recebimento sem modo definido";//ok
                    docNovo.Nif = Doc.Nif;
                    docNovo.NomeCliente = Doc.NomeCliente;
                    docNovo.Numero = Doc.Numero;
                    docNovo.Pendente = 0;
                    docNovo.Serie = Doc.Serie;
                    docNovo.TipoDoc = Doc.TipoDoc;
                    // Totals are summed and then rounded. Example: members -10.00 and -5.50 give
                    // -15.50, which outside InovarSIGE becomes 15.50. Pendente and ValorDesconto
                    // are always set to 0 on output rows.
                    docNovo.Total = Utils.Arredonda(lstGroup.Sum(x => x.Total), 2);
                    if (!usaInovarSige)
                        docNovo.Total = docNovo.Total * -1;//no basead ao contrario
                    docNovo.ValorDesconto = 0;
                    docNovo.IdUtilizador = idUserLinha;
                    lst.Add(docNovo);
                }
                else
                {
                    // Same mapping as the grouped branch, but per member and with that member's
                    // own rounded total.
                    foreach (ExtratoDocumentosContaCorrente itemGrupo in lstGroup)
                    {
                        ExtratoDocumentosContaCorrente docNovo = new ExtratoDocumentosContaCorrente();
                        docNovo.DataDoc = itemGrupo.DataDoc.Date;
                        docNovo.DataLiq = itemGrupo.DataLiq;
                        docNovo.DataVenc = itemGrupo.DataVenc;
                        docNovo.Documento = itemGrupo.Documento;
                        docNovo.Filial = itemGrupo.Filial;
                        docNovo.IdDoc = itemGrupo.IdDoc;
                        docNovo.ModoPag = itemGrupo.ModoPag;
                        if (dcModosPag.ContainsKey(itemGrupo.ModoPag))
                            docNovo.ModoPag = dcModosPag[itemGrupo.ModoPag];
                        if (docNovo.ModoPag == "")
                            docNovo.ModoPag = "Recebimento sem modo definido";//ok
                        docNovo.Nif = itemGrupo.Nif;
                        docNovo.NomeCliente = itemGrupo.NomeCliente;
                        docNovo.Numero = itemGrupo.Numero;
                        docNovo.Pendente = 0;
                        docNovo.Serie = itemGrupo.Serie;
                        docNovo.TipoDoc = itemGrupo.TipoDoc;
                        docNovo.Total = Utils.Arredonda(itemGrupo.Total, 2);
                        if (!usaInovarSige)
                            docNovo.Total = docNovo.Total * -1;//no basead ao contrario
                        docNovo.ValorDesconto = 0;
                        // Equal to itemGrupo.IdUtilizador, since group membership required the
                        // same user.
                        docNovo.IdUtilizador = idUserLinha;

                        lst.Add(docNovo);
                    }
                }
            }
            return lst;
        }
        #endregion MapaRecebimentos

        /// <summary>
        /// For one NIF, joins the descriptions of each document's pending lines with "; " in the
        /// order the service returns them. Example: lines "A" then "B" for the same IdDoc give "A;
        /// B". An empty dictionary comes back when the service returns null.
        /// </summary>
        public Dictionary<string, string> GetDcIdDocDescricaoLinhasPendendentes(string CnnIdent, string Nif)
        {
            Dictionary<string, string> dc = new Dictionary<string, string>();
            API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);


            AcessoServico dadosAcesso = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (dadosAcesso == null)
                dadosAcesso = new AcessoServico(0, "", "", "", false, false);
            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(dadosAcesso);
            string strErrorMessage = "";
            List<LinhaPendentes> lstLinhasPendentes = ws.GetLinhasPendentes(Nif, out strErrorMessage);
            if (lstLinhasPendentes == null)
                return dc;
            foreach (LinhaPendentes item in lstLinhasPendentes)
            {
                if (!dc.ContainsKey(item.IdDoc)) dc.Add(item.IdDoc, item.Descricao);
                else dc[item.IdDoc] = dc[item.IdDoc] + "; " + item.Descricao;
            }
            return dc;
        }
        /// <summary>
        /// Groups every pending line by NIF, with no NIF filter; each list keeps the service's line
        /// order, and a null response yields an empty dictionary.
        /// </summary>
        public Dictionary<string, List<LinhaPendentes>> GetDcNifLinhasPendendentes(string CnnIdent)
        {
            Dictionary<string, List<LinhaPendentes>> dc = new Dictionary<string, List<LinhaPendentes>>();
            API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);


            AcessoServico dadosAcesso = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (dadosAcesso == null)
                dadosAcesso = new AcessoServico(0, "", "", "", false, false);
            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(dadosAcesso);
            string strErrorMessage = "";
            List<LinhaPendentes> lstLinhasPendentes = ws.GetLinhasPendentes(out strErrorMessage);
            if (lstLinhasPendentes == null)
                return dc;
            foreach (LinhaPendentes item in lstLinhasPendentes)
            {
                if (!dc.ContainsKey(item.NIF)) dc.Add(item.NIF, new List<LinhaPendentes>());
                dc[item.NIF].Add(item);
            }
            return dc;
        }
        /// <summary>
        /// Groups the date range's receipt lines by their id; GroupBy keeps the service order
        /// inside each list. A null response yields an empty dictionary.
        /// </summary>
        public Dictionary<string, List<LinhasLiq>> GetDcIdLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, string CnnIdent)
        {
            Dictionary<string, List<LinhasLiq>> dc = new Dictionary<string, List<LinhasLiq>>();
            API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);


            AcessoServico dadosAcesso = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (dadosAcesso == null)
                dadosAcesso = new AcessoServico(0, "", "", "", false, false);
            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(dadosAcesso);
            string strErrorMessage = "";
            List<LinhasLiq> lstLinhasRecibosSemValores = ws.GetLinhasRecibosSemValores(DataInicio, DataFim, out strErrorMessage);

            if (lstLinhasRecibosSemValores == null)
                return dc;

            dc = lstLinhasRecibosSemValores.GroupBy(x => x.id).ToDictionary(x => x.Key, x => x.ToList());
            return dc;
        }
        /// <summary>
        /// Groups the document lines of the date range by IdDoc; a null response yields an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, List<LinhaPendentes>> GetDcIdDocLinhasDocumento(DateTime DataInicio, DateTime DataFim, string CnnIdent)
        {
            Dictionary<string, List<LinhaPendentes>> dc = new Dictionary<string, List<LinhaPendentes>>();
            API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);


            AcessoServico dadosAcesso = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (dadosAcesso == null)
                dadosAcesso = new AcessoServico(0, "", "", "", false, false);
            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(dadosAcesso);
            string strErrorMessage = "";
            List<LinhaPendentes> lstLinhasDocumentos = ws.GetLinhasDocumentos(DataInicio, DataFim, out strErrorMessage);

            if (lstLinhasDocumentos == null)
                return dc;

            foreach (LinhaPendentes item in lstLinhasDocumentos)
            {
                if (!dc.ContainsKey(item.IdDoc)) dc.Add(item.IdDoc, new List<LinhaPendentes>());
                dc[item.IdDoc].Add(item);
            }
            return dc;
        }
        /// <summary>
        /// Uses the caller's access data, and ids are sent in batches built with a size of 1000,
        /// one service call each. A batch whose Dados is null is skipped and the rest are still
        /// merged, so the result can cover only part of the ids; lines from different batches for
        /// the same IdDoc share one list. An empty id list returns at once without building a
        /// client.
        /// </summary>
        public Dictionary<string, List<LinhaPendentes>> GetDcIdDocLinhasDocumento(AcessoServico DadosAcesso, List<string> LstIdsDoc)
        {
            Dictionary<string, List<LinhaPendentes>> dc = new Dictionary<string, List<LinhaPendentes>>();
            if (LstIdsDoc.Count == 0)
                return dc;
            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(DadosAcesso);
            List<List<string>> splitted = Utils.GetSplittedList(LstIdsDoc, 1000);
            foreach (List<string> item in splitted)
            {
                APIResponse<List<LinhaPendentes>> lstLinhas = ws.GetLinhasDocumentos(item);
                if (lstLinhas.Dados == null)
                    continue;
                foreach (LinhaPendentes linDoc in lstLinhas.Dados)
                {
                    if (!dc.ContainsKey(linDoc.IdDoc))
                        dc.Add(linDoc.IdDoc, new List<LinhaPendentes>());
                    dc[linDoc.IdDoc].Add(linDoc);
                }
            }
            return dc;
        }
        /// <summary>
        /// Same as GetDcNifLinhasPendendentes but keyed by IdDoc: all pending lines, grouped per
        /// document in service order.
        /// </summary>
        public Dictionary<string, List<LinhaPendentes>> GetDcIdDocLinhasPendendentes(string CnnIdent)
        {
            Dictionary<string, List<LinhaPendentes>> dc = new Dictionary<string, List<LinhaPendentes>>();
            API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);


            AcessoServico dadosAcesso = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (dadosAcesso == null)
                dadosAcesso = new AcessoServico(0, "", "", "", false, false);
            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(dadosAcesso);
            string strErrorMessage = "";
            List<LinhaPendentes> lstLinhasPendentes = ws.GetLinhasPendentes(out strErrorMessage);
            if (lstLinhasPendentes == null)
                return dc;
            foreach (LinhaPendentes item in lstLinhasPendentes)
            {
                if (!dc.ContainsKey(item.IdDoc)) dc.Add(item.IdDoc, new List<LinhaPendentes>());
                dc[item.IdDoc].Add(item);
            }
            return dc;
        }
        /// <summary>
        /// Todos os documentos Agenda, nao presetents em primavera, sem base em data (no OL)
        /// </summary>
        /// <param name="CnnIdent"></param>
        /// <param name="AnoLetivo"></param>
        /// <returns></returns>
        public List<DocumentosHistorico> GetDocsPrimaveraNaoPresentesAgenda(string CnnIdent, int AnoLetivo, string NIFEscola)
        {
            List<DocumentosHistorico> lst = new List<DocumentosHistorico>();
            API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);
            AcessoServico dadosAcesso = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);
            if (dadosAcesso == null)
                dadosAcesso = new AcessoServico(0, "", "", "", false, false);
            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(dadosAcesso);
            string strErrorMessage = "";
            List<DocumentosHistorico> lstDocsServ = ws.GetListaDocumentosAgendas(ref strErrorMessage, AnoLetivo);
            DBASE.Services.Agendas.AgendaService srvAgendas = new DBASE.Services.Agendas.AgendaService();
            List<DBASE.Models.Agenda.Agenda> lstAgendas = srvAgendas.GetAgendasAnoLetivo(AnoLetivo).FindAll(x => x.ID > 0);
            Dictionary<string, int> dcDocsLocal = new Dictionary<string, int>();
            // Local documents of any other type are ignored, so their service counterparts are
            // still reported as missing.
            HashSet<string> lstTiposCons = dadosAcesso.GetTiposDocs(new List<TipoDoc> { TipoDoc.Fatura, TipoDoc.FaturaRecibo });
            DocumentosVendaService srvLocal = new DocumentosVendaService();
            List<DocumentoDeVenda> lstDocsLocal = srvLocal.GetDocumentosAgenda();
            foreach (DocumentoDeVenda item in lstDocsLocal)
            {
                if (!lstTiposCons.Contains(item.TipoDoc))
                    continue;
                // The first local document per ExternalIDdoc is kept; only key presence is checked
                // against the service list.
                if (!dcDocsLocal.ContainsKey(item.ExternalIDdoc))
                    dcDocsLocal.Add(item.ExternalIDdoc, item.IdAgenda);
            }
            foreach (DocumentosHistorico dl in lstDocsServ)
            {
                // An empty NIF is filled from Entidade on the returned object before the
                // comparison, for every service document, reported or not.
                if (string.IsNullOrEmpty(dl.NIF)) dl.NIF = dl.Entidade;
                if (!dcDocsLocal.ContainsKey(dl.Iddoc))
                {
                    lst.Add(dl);
                }
            }
            lst = lst.OrderBy(x => x.DataUltimaActualizacao).ToList();
            return lst;
        }

        /// <summary>
        /// Groups every liquidation line from the service by IdDoc, in service order; access data
        /// comes straight from the connection identifier.
        /// </summary>
        public Dictionary<string, List<LinhasLiquidacao>> GetDcIdDocLinhasLiquidacao(string CnnIdent)
        {
            API.V1.AcessoAoServico acesso = new API.V1.AcessoAoServico(CnnIdent);
            AcessoServico dadosAcesso = acesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);

            WsFaturacaoDocumentosV2 ws = new WsFaturacaoDocumentosV2(dadosAcesso);
            string strErrorMessage = "";
            List<LinhasLiquidacao> lstLinhasLiqs = ws.GetLinhasLiquidacoes(ref strErrorMessage);
            Dictionary<string, List<LinhasLiquidacao>> dc = new Dictionary<string, List<LinhasLiquidacao>>();
            foreach (LinhasLiquidacao item in lstLinhasLiqs)
            {
                if (!dc.ContainsKey(item.IdDoc)) dc.Add(item.IdDoc, new List<LinhasLiquidacao>());
                dc[item.IdDoc].Add(item);
            }
            return dc;
        }
    }
}
