/*
 * Manages bank direct-debit remittances (RemessaBancaria) stored through sessions from DB, and
 * builds the list of invoices that can be collected by direct debit. GetDocumentosParaCobrancas
 * loads agendas for students who have financial responsibles and turns their invoice lines into
 * Documento objects through GetDocumentosVendaDebitoDireto. It then drops documents already in a
 * stored remittance, and documents whose paying NIF has no active mandate or has opted out of
 * direct debit. ProcessaRemBancariaAgendaDocs matches the chosen documents to active mandates by
 * NIF and returns an unsaved remittance with lines, which Save persists and UpdateIdFicheiro
 * stamps with a file id. The remaining methods read stored remittances back to report each
 * mandate's latest collection state, first FRST collections, rejected lines without receipts, and
 * date-range history.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using Faturacao.DAL;
using Faturacao.API.V1;

namespace Faturacao.API.V2
{
    public class RemessasBanco : API
    {
        /// <summary>
        /// Same identifier passed to the base constructor; kept so this class can build
        /// MandatosCliente and ResponsaveisFinanceiros and run the raw SQL in
        /// GetIdsDocsExistentesNasCobrancas against the same database.
        /// </summary>
        private String CnnStr;
        #region Init

        public RemessasBanco(string identCnn)
            : base(identCnn)
        {
            this.CnnStr = identCnn;
        }

        #endregion

        #region Obter

        /// <summary>
        /// Each query method opens its own session and disposes it before returning.
        /// </summary>
        public RemessaBancaria Get(int id)
        {
            using (var Session = DB.GetSession())
            {
                return Session.GetById<RemessaBancaria>(id);
            }
        }


        /// <summary>
        /// Todas as Remessas Bancárias guardadas na BD
        /// </summary>
        /// <returns></returns>
        public List<RemessaBancaria> Get()
        {
            using (var Session = DB.GetSession())
            {
                // Loads every remittance with its lines. GetListaIdsDocumentos, the
                // last-collection lookups and the rejection report all filter this full list in
                // memory.
                return Session.Query<RemessaBancaria>().ToList().ToList();
            }
        }


        public List<RemessaBancaria> GetPagasAno(int Ano)
        {
            using (var Session = DB.GetSession())
            {
                // Filters on Ano alone; no other field of the remittance is checked.
                return Session.Query<RemessaBancaria>().Where(r => r.Ano == Ano).ToList().ToList();
            }
        }


        public List<RemessaBancaria> GetExportadasCEPA()
        {
            using (var Session = DB.GetSession())
            {
                // A remittance counts as exported once IdFicheiro is positive, which
                // UpdateIdFicheiro sets.
                return Session.Query<RemessaBancaria>().Where(r => r.IdFicheiro > 0).ToList().ToList();
            }
        }

        public List<RemessaBancaria> GetExportadasCEPAAno(int Ano)
        {
            using (var Session = DB.GetSession())
            {
                return Session.Query<RemessaBancaria>().Where(r => r.IdFicheiro > 0 && r.Ano == Ano).ToList().ToList();
            }
        }

        public bool TemFicheiroCEPA(int IdRemessa)
        {
            using (var Session = DB.GetSession())
            {
                // Returns false both for an unknown id and for a remittance whose IdFicheiro is
                // still zero.
                return Session.Query<RemessaBancaria>().Where(r => r.IdFicheiro > 0 && r.Id == IdRemessa).ToList().Count() > 0;
            }
        }

        #endregion

        #region Delete

        public void Delete(int IdRemessa)
        {
            using (var Session = DB.GetSession())
            {
                // Does not consult PodeApagar itself, so the rule in PodeApagar's summary holds
                // only if the caller checks it before calling Delete.
                Session.DeleteById<RemessaBancaria>(IdRemessa);
            }
        }


        /// <summary>
        /// Só pode apagar Remessas que ainda não tenham ficheiro associado
        /// </summary>
        /// <param name="IdRemessa"></param>
        /// <returns></returns>
        public bool PodeApagar(int IdRemessa)
        {
            using (var Session = DB.GetSession())
            {
                // Requires IdFicheiro to be exactly zero; an unknown id also returns false.
                return Session.Query<RemessaBancaria>().Where(r => r.Id == IdRemessa && r.IdFicheiro == 0).ToList().Count() > 0;
            }
        }
        #endregion

        #region Gerar/Criar lstRemessa

        /// <summary>
        /// Criar uma nova remessa bancária processando lista de Documentos enviada.
        /// Os Documentos Enviados vem da Agenda.
        /// </summary>
        /// <param name="Ano"></param>
        /// <param name="LstDocumentos"></param>
        /// <param name="DataCobranca"></param>
        /// <param name="acesso"></param>
        /// <returns></returns>
        public RemessaBancaria ProcessaRemBancariaAgendaDocs(int Ano, List<Documento> LstDocumentos, DateTime DataCobranca
            , AcessoServico acesso)
        {
            // The year passed to the constructor is replaced by the Ano argument a few lines
            // below.
            RemessaBancaria rem = new RemessaBancaria(DateTime.Now.Year, DateTime.Today, 0, DataCobranca);

            MandatosCliente mand = new MandatosCliente(CnnStr);
            // Active mandates indexed by NIF; when two active mandates share a NIF, the first one
            // returned by GetAtivos is kept.
            Dictionary<string, Mandatos> dicMandatos = new Dictionary<string, Mandatos>();
            List<Mandatos> lstMandatos = mand.GetAtivos();
            foreach (var l in lstMandatos)
            {
                Mandatos M = l;
                if (!dicMandatos.ContainsKey(M.NIF))
                    dicMandatos.Add(M.NIF, M);
            }

            rem.Ano = Ano;
            // An empty document list returns the remittance with no lines, before ValorTotal is
            // summed.
            if (LstDocumentos.Count == 0)
            {
                return rem;
            }
            List<string> lstIdsDocs = LstDocumentos.Select(x => x.IDdoc).Distinct().ToList();
            
            HashSet<String> TiposDocsFaturas = acesso.GetTiposDocsFaturas();
            AgendaService ags = new AgendaService();
            ResponsaveisFinanceiros res = new ResponsaveisFinanceiros(CnnStr);
            Dictionary<int, Responsavel> DcIdsResponsaveis = res.GetDc();
            
            foreach (Documento doc in LstDocumentos)
            {
                // Only document types in acesso.GetTiposDocsFaturas become remittance lines.
                if (!TiposDocsFaturas.Contains(doc.TipoDocumento))
                    continue;

                // The client's NIF is preferred. If it has no active mandate, the responsible's
                // NIF is tried, and the document is skipped when neither has one. Example: client
                // NIF A has no mandate and NifResponsavel B does, so B's mandate, IBAN and BIC are
                // used, while the line still records the client's NIF and name.
                string NIFFinanceiro = doc.Cliente.Nif;

                if (!dicMandatos.ContainsKey(doc.Cliente.Nif))
                {
                    if (!dicMandatos.ContainsKey(doc.NifResponsavel))
                    {
                        continue;
                    }
                    else
                    {
                        NIFFinanceiro = doc.NifResponsavel;
                    }
                }

                if (!dicMandatos.ContainsKey(NIFFinanceiro))
                {
                    continue;
                }
                    
                Mandatos man = dicMandatos[NIFFinanceiro];

                // Defaults to paying by direct debit. The responsible's PagtmoDD overrides this
                // only when that responsible is known, has the same NIF as the chosen mandate and
                // has the flag set. Example: the mandate was chosen by client NIF A while the
                // responsible has NIF B with PagtmoDD false; the flag is ignored and the line is
                // added.
                Boolean PagaEmDD = true;
                if (doc.RefIdResponsavel > 0 && DcIdsResponsaveis.ContainsKey(doc.RefIdResponsavel))
                {
                    Responsavel R = DcIdsResponsaveis[doc.RefIdResponsavel];
                    if (R.Nif == NIFFinanceiro && R.PagtmoDD.HasValue)
                    {
                        PagaEmDD = R.PagtmoDD.Value;
                    }
                }

                if (!PagaEmDD)
                    continue;

                // Each line stores the total rounded to two decimals, and ValorTotal below is the
                // sum of these rounded amounts. The line takes rem.Id as it is before saving; Save
                // later corrects lines whose IdRemessa is zero.
                rem.LinhasRem.Add(new LinhasRemessasBanc(rem.Id, doc.IDdoc, doc.TipoDocumento, doc.Serie, doc.Numero, doc.Cliente.Nif, man.GetMandatoStr()
                            , doc.Cliente.Nome, man.IBAN, man.BIC, Utils.Arredonda(doc.TotalDocumento,2), man.EstadoEnvio, man.DataAssinatura, man.EstadoEnvio));
            }
            rem.ValorTotal = rem.LinhasRem.Sum(x => x.TotalDocumento);
            return rem;

        }

        /// <summary>
        /// Guarda ou Actualiza uma Remessa bancária
        /// </summary>
        /// <param name="Dados"></param>
        /// <returns></returns>
        public RemessaBancaria Save(RemessaBancaria Dados)
        {
            // Upsert by Id: an existing row is updated, otherwise the remittance is inserted.
            using (var Session = DB.GetSession())
            {
                if (Session.Exists<RemessaBancaria>(Dados.Id))
                    Session.Update<RemessaBancaria>(Dados);
                else
                {
                    Session.Insert<RemessaBancaria>(Dados);
                }
                // Lines created before the remittance had a stored id carry IdRemessa 0. When any
                // line does, every line gets Dados.Id and the remittance is written again so the
                // lines are stored with it. If no line is zero, nothing is rewritten.
                if (Dados.LinhasRem != null)
                {
                    bool IdsZero = Dados.LinhasRem.Exists(x => x.IdRemessa == 0);

                    if (IdsZero)
                    {
                        foreach (var l in Dados.LinhasRem)
                        {
                            l.IdRemessa = Dados.Id;
                        }
                        Session.Update<RemessaBancaria>(Dados);
                    }
                }
                return Dados;
            }
        }

        public RemessaBancaria UpdateIdFicheiro(RemessaBancaria Dados, int IdFicheiro)
        {
            // Changes the caller's object before saving. After this, TemFicheiroCEPA and the
            // GetExportadasCEPA methods include the remittance, and PodeApagar returns false for
            // any nonzero value.
            Dados.IdFicheiro = IdFicheiro;
            return Save(Dados);
        }


        #endregion

        #region Lista de Documentos de Cobrança

        public List<string> GetListaIdsDocumentos()
        {
            // Document ids are distinct within each remittance but can repeat across remittances.
            var lst = Get();
            List<string> Ids = new List<string>();
            foreach (var rem in lst)
            {
                List<string> Lst = rem.LinhasRem.Select(x => x.IDDocOrig).Distinct().ToList().ToList();
                Ids.AddRange(Lst);
            }
            return Ids;
        }

        public List<string> GetListaIdsDocumentos(List<RemessaBancaria> lst)
        {
            List<string> Ids = new List<string>();
            foreach (var rem in lst)
            {
                List<string> Lst = rem.LinhasRem.Select(x => x.IDDocOrig).Distinct().ToList().ToList();
                Ids.AddRange(Lst);
            }
            return Ids;
        }


        /// <summary>
        /// Obtém lista de IdsDocumentos que já se encontram nas cobranças
        /// </summary>
        /// <returns></returns>
        public List<string> GetListaIdsDocsExistentesNasCobrancas()
        {
            List<string> Ids = new List<string>();
            using (var Session = DB.GetSession())
            {
                // Get opens its own session. Unlike GetListaIdsDocumentos, ids are not
                // de-duplicated even within one remittance.
                List<RemessaBancaria> lst = Get();

                foreach (var rem in lst)
                {
                    foreach (LinhasRemessasBanc l in rem.LinhasRem)
                        Ids.Add(l.IDDocOrig);
                }
            }
            return Ids;
        }


        public HashSet<string> GetIdsDocsExistentesNasCobrancas()
        {
            // Reads line document ids straight from the RemessaBancariaStrings table, where rows
            // with member path LinhasRem.IDDocOrig hold them, without loading whole remittances.
            // Null and empty values are excluded in SQL.
            string txt = @"SELECT Value FROM RemessaBancariaStrings WHERE MemberPath= @memberp AND ISNULL(Value,'')<>''";

            DataTable DT = InovarMais.Core.SQL.Q(CnnStr, txt, SQL.Parameter<string>("memberp", "LinhasRem.IDDocOrig"));

            // No rows gives an empty set, never null.
            if (DT.Rows.Count == 0) return new HashSet<string>();

            HashSet<string> Ids = new HashSet<string>();

            foreach (DataRow dr in DT.Rows)
            {
                // Missing values fall back to the empty default and are skipped like empty ones;
                // the HashSet collapses ids that appear in several remittances.
                string IDDocOrig = DataRows.Try<string>(dr, "Value", "");
                if (IDDocOrig == "")
                    continue;

                Ids.Add(IDDocOrig);

            }
            return Ids;
        }

        #endregion


        #region Buscar Documentos Preparados Cobranças

        private List<Documento> GetDocumentosVendaDebitoDireto(List<Agenda> LstAgendas, Dictionary<int, Responsavel> DcRes,
            bool VerificaSeTemRecibos, AcessoServico acesso)
        {
            DocumentosVendaService docService = new DocumentosVendaService();
            // Loads sales documents of invoice types that belong to agendas, indexed by
            // ExternalIDdoc, which agenda lines reference through IDdoc. The first document wins
            // when an id repeats.
            var TiposDocs = acesso.GetTiposDocs(new List<TipoDoc>() { TipoDoc.Fatura });
            var docs = docService.GetDocumentosAgendaTipoDoc(TiposDocs.ToList());
            Dictionary<string, DocumentoDeVenda> DicDocs = new Dictionary<string, DocumentoDeVenda>();
            foreach (var d in docs)
            {
                if (!DicDocs.ContainsKey(d.ExternalIDdoc))
                    DicDocs.Add(d.ExternalIDdoc, d);
            }
            // Keys are compared case-insensitively, so the pending lookups below match ids that
            // differ only in letter case.
            Dictionary<string, double> DicComTotaisPendentes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            // With receipt checking on, the web service returns the amount still pending per
            // document. That amount replaces the document total, so a partly paid invoice is
            // collected only for what remains. Documents absent from the response keep their full
            // total.
            if (VerificaSeTemRecibos)
            {
                WsFaturacaoDocumentosV2 fdocV2 = new WsFaturacaoDocumentosV2(acesso);
                string msgErro = "";
                var lstIdsDocs = DicDocs.Keys.ToList();
                var lstPendentes = fdocV2.ValorPendente(lstIdsDocs, true, out msgErro);
                foreach (var vp in lstPendentes)
                    DicComTotaisPendentes[vp.IdDoc] = vp.Pendente;
            }
            // Only agendas of students linked to at least one financial responsible are scanned.
            List<int> LstIdsAlunos = DcRes.Select(x => x.Value.IdAluno).Distinct().ToList();

            List<Documento> Lista = new List<Documento>();

            AgendaService ags = new AgendaService();
            var lstAGIds = LstAgendas.Select(x => x.ID).ToList();
            Dictionary<int, List<LinhaAgenda>> DcAgLinhas = ags.GetDicIdAgendaLinhasAgenda(lstAGIds);

            HashSet<string> TiposDocsFaturas = acesso.GetTiposDocsFaturas();
            
            foreach (Agenda ag in LstAgendas)
            {
                if (!LstIdsAlunos.Contains(ag.IdAluno))
                    continue;

                // Agendas with no lines or a null line list produce no documents.
                if (!DcAgLinhas.ContainsKey(ag.ID))
                    continue;

                List<LinhaAgenda> LinAg = DcAgLinhas[ag.ID];
                
                if (LinAg == null) continue;
               
                List<LinhaAgenda> LinhasAgenda = LinAg.FindAll(x => !string.IsNullOrWhiteSpace(x.IDdoc));
                // Keeps one agenda line per document. Lines pointing to the same document are
                // collapsed to the first.
                LinhasAgenda = LinhasAgenda.GroupBy(x => x.IDdoc).Select(y => y.First()).ToList();
                
                foreach (LinhaAgenda lin in LinhasAgenda)
                {
                    if (!DicDocs.ContainsKey(lin.IDdoc))
                        continue;
                    var dv = DicDocs[lin.IDdoc];
                    // Cancelled sales documents are never offered for collection.
                    if (dv.Anulado) continue;
                    double TotalDocumento = Utils.Arredonda(dv.ValorTotal, 2);
                    if (VerificaSeTemRecibos && DicComTotaisPendentes.ContainsKey(lin.IDdoc))
                    {
                        TotalDocumento = Utils.Arredonda(DicComTotaisPendentes[lin.IDdoc], 2);
                    }

                    // Fully settled documents drop out here. Example: a total of 120.00 with 0
                    // pending is skipped, while 45.504 pending is rounded to 45.5 and kept.
                    if (TotalDocumento == 0) continue;

                    // Second type check, against the invoice type set, applied to the sales
                    // document's own TipoDoc.
                    if (TiposDocsFaturas.Contains(dv.TipoDoc))
                    {
                        Documento d = new Documento();
                        d.Cliente.Nif = dv.NIFEntidade;
                        d.Cliente.Nome = dv.NomeEntidade;
                        d.IDdoc = dv.ExternalIDdoc;
                        d.Numero = dv.Numero;
                        d.TipoDocumento = dv.TipoDoc;
                        d.Serie = dv.Serie;
                        // DataDocumento must have a value; reading Value on a null DateTime?
                        // throws InvalidOperationException and stops the whole list. A missing due
                        // date becomes DateTime's default instead.
                        d.DataDoc = dv.DataDocumento.Value;
                        d.DataVencimento = dv.DataVencimento.GetValueOrDefault();

                        d.TotalDocumento = TotalDocumento;

                        d.DescricaoDoc = lin.DescricaoDocumento;
                        d.ModoPag = "DD";

                        // The agenda and responsible ids let GetDocumentosParaCobrancas resolve
                        // the paying NIF later.
                        d.RefIdAgenda = lin.AgendaID;
                        d.RefIdResponsavel = lin.IdResponsavel;
                        d.Anulado = dv.Anulado;

                        Lista.Add(d);
                    }
                }

            }
            // Sorted by client name, then NIF; GetDocumentosParaCobrancas re-sorts its result by
            // Numero.
            Lista = Lista.OrderBy(x => x.Cliente.Nome).ThenBy(y => y.Cliente.Nif).ToList();
            return Lista;
        }





        public List<Documento> GetDocumentosParaCobrancas(AcessoServico acesso)
        {
            Faturacao.DBASE.Services.Agendas.AgendaService ags = new AgendaService();

            List<Documento> docs = new List<Documento>();
            ResponsaveisFinanceiros resFinService = new ResponsaveisFinanceiros(CnnStr);
            MandatosCliente mandcli = new MandatosCliente(CnnStr);
            Dictionary<int, Responsavel> DcIdsResponsaveis = resFinService.GetDc();

            Dictionary<string, Mandatos> dcNifsAtivos = mandcli.GetDcNifsAtivos();

            // Only students with a registered responsible have their agendas loaded.
            List<int> LstIdAlunos = DcIdsResponsaveis.Select(x => x.Value.IdAluno).Distinct().ToList();

            List<Agenda> LstAgendas = ags.GetAgendasLstIdsAlunos(LstIdAlunos);
            // For each agenda, the NIFs of its responsibles, used when a document's own
            // responsible id is not recognised.
            Dictionary<int, List<string>> DcIdAgendaNifResPag = ags.GetDcIdAgendaNifsResponsaveis(LstAgendas, DcIdsResponsaveis);
            
            // Pending amounts are always checked here, so documents settled by receipts are
            // excluded.
            docs = GetDocumentosVendaDebitoDireto(LstAgendas, DcIdsResponsaveis, true, acesso);

            #region Descontos Fidelização

            // Any document that appears in a stored remittance is removed, whatever the outcome of
            // its collection was.
            List<string> LstIds = GetListaIdsDocsExistentesNasCobrancas();
            if (LstIds.Count > 0)
                docs.RemoveAll(x => LstIds.Contains(x.IDdoc));
            
            #endregion
            
            #region Descontos Fidelização

            // Removals are collected and applied after the loop, because removing items from a
            // List while a foreach enumerates it throws.
            List<string> LstIdsDocRemover = new List<string>();

            #endregion

            foreach (Documento doc in docs)
            {
                string Nif = "";
                // When the line's responsible id is unknown, the agenda's first responsible NIF is
                // used, and the document is dropped if that NIF has no active mandate. If the
                // agenda has no entry, the document stays with an empty NifResponsavel, so
                // ProcessaRemBancariaAgendaDocs relies on the client's NIF.
                if (!DcIdsResponsaveis.ContainsKey(doc.RefIdResponsavel))
                {
                    if (DcIdAgendaNifResPag.ContainsKey(doc.RefIdAgenda))
                    {
                        Nif = DcIdAgendaNifResPag[doc.RefIdAgenda].FirstOrDefault();

                        if (!dcNifsAtivos.ContainsKey(Nif))
                        {
                            LstIdsDocRemover.Add(doc.IDdoc);
                            continue;
                        }
                    }
                    doc.NifResponsavel = Nif;
                }
                else
                {
                    // Known responsible: the document is dropped when that NIF has no active
                    // mandate.
                    Nif = DcIdsResponsaveis[doc.RefIdResponsavel].Nif;
                    if (!dcNifsAtivos.ContainsKey(Nif))
                    {
                        LstIdsDocRemover.Add(doc.IDdoc);

                    }
                    else
                    {
                        //Verificar se o Responsável Financeiro  não paga em DD
                        Boolean PagaEmDD = true;
                        // For a positive RefIdResponsavel, R is the same entry Nif came from, so
                        // the NIF test passes and PagtmoDD alone decides; an unset flag counts as
                        // paying by direct debit.
                        if (doc.RefIdResponsavel > 0 && DcIdsResponsaveis.ContainsKey(doc.RefIdResponsavel))
                        {
                            Responsavel R = DcIdsResponsaveis[doc.RefIdResponsavel];
                            if (R.Nif == Nif && R.PagtmoDD.HasValue)
                            {
                                PagaEmDD = R.PagtmoDD.Value;
                            }
                        }

                        if (!PagaEmDD)
                        {
                            //remover
                            LstIdsDocRemover.Add(doc.IDdoc);
                        } else
                            doc.NifResponsavel = Nif;
                    }    
                }
            }
            if (LstIdsDocRemover.Count > 0 )
                docs.RemoveAll(x => LstIdsDocRemover.Contains(x.IDdoc));
                      
            // Final order is by document number.
            docs = docs.OrderBy(x=>x.Numero).ToList();

            return docs;
        }

        public List<LinhasRemessasBanc> GetLinhasDocsRejeitadosNaCobrancas(Boolean VerificaSeTemRecibos)
        {
            List<LinhasRemessasBanc> lst = new List<LinhasRemessasBanc>();
            using (var Session = DB.GetSession())
            {
                // Newest remittances (highest Id) come first, so when a document is rejected more
                // than once, the line from the latest remittance is the one kept.
                List<RemessaBancaria> rems = Get().OrderByDescending(x => x.Id).ToList();
                List<LinhasRemessasBanc> LinesRemsTotal = new List<LinhasRemessasBanc>();
                // Lines from remittances with no header response code are gathered so their
                // documents can be excluded below.
                List<RemessaBancaria> rems2 = rems.FindAll(x => string.IsNullOrWhiteSpace(x.RespCodigoMsgCabecalho));
                foreach (var r in rems2)
                {
                    RemessaBancaria rem = r;
                    LinesRemsTotal.AddRange(rem.LinhasRem);
                }
                List<LinhasRemessasBanc> LinesRemsTotalExceptSepa000 = new List<LinhasRemessasBanc>();
                foreach (var r in rems)
                {
                    RemessaBancaria rem = r;
                    LinesRemsTotalExceptSepa000.AddRange(rem.LinhasRem);
                }
                // Documents with a line coded "0000" in any remittance are also excluded. Example:
                // document X coded "AM04" in remittance 5 but "0000" in remittance 8 is not
                // reported.
                List<LinhasRemessasBanc> lstForaSepa = LinesRemsTotalExceptSepa000.FindAll(x => x.CodigoReversao == "0000");
                List<string> lstIdsForaSepa = lstForaSepa.Select(x => x.IDDocOrig).Distinct().ToList();


                List<string> LstIdsLinhas = LinesRemsTotal.Select(x => x.IDDocOrig).Distinct().ToList();
                LstIdsLinhas.AddRange(lstIdsForaSepa);

                // Only remittances that already have a file are scanned for rejections.
                List<RemessaBancaria> LstRemBanFile = rems.FindAll(x => x.IdFicheiro > 0);

                Dictionary<string, List<LinhasLiquidacao>> DcRecibos = new Dictionary<string, List<LinhasLiquidacao>>();
                // Without receipt checking, DcRecibos stays empty and receipts never exclude a
                // line.
                if (VerificaSeTemRecibos)
                {
                    DocumentosGeralService docGeralService = new DocumentosGeralService();
                    DcRecibos = docGeralService.GetDcIdDocsRecibos();
                }

                foreach (RemessaBancaria remessaBancaria in LstRemBanFile)
                {
                    // A line is reported only if its document is outside both exclusion sets, has
                    // an id and a non-blank reversal code, has no receipt, and is not already in
                    // the result.
                    foreach (LinhasRemessasBanc LinhaRem in remessaBancaria.LinhasRem.FindAll(x => x.CodigoReversao != "0000"))
                    {
                        if (LstIdsLinhas.Contains(LinhaRem.IDDocOrig))
                            continue;

                        if (String.IsNullOrEmpty(LinhaRem.IDDocOrig))
                            continue;

                        if (String.IsNullOrWhiteSpace(LinhaRem.CodigoReversao))
                            continue;

                        if (DcRecibos.ContainsKey(LinhaRem.IDDocOrig) && DcRecibos[LinhaRem.IDDocOrig].Count > 0)
                            continue;

                        // Linear search keeps one line per document id.
                        LinhasRemessasBanc exist = lst.Find(y => y.IDDocOrig == LinhaRem.IDDocOrig);
                        if (exist != null)
                            continue;

                        lst.Add(LinhaRem);
                    }
                }

            }
            return lst;
        }
        
        #endregion

        #region Consulta de situação das contas Débitos Diretos

        /// <summary>
        /// Obter dicionário de Mandatos Ultima cobrança
        /// Key é o Mandato e a Data é a data da última cobrança
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, EstadoCobranca> GetInformacaoMandatosUltimaCobranca()
        {
            Dictionary<string, EstadoCobranca> Dc = new Dictionary<string, EstadoCobranca>();
            // Remittances are scanned by descending Id, so the first line seen for a mandate,
            // taken as its latest collection, comes from the highest-Id remittance. Within one
            // remittance, the first line wins.
            List<RemessaBancaria> Lst = Get().OrderByDescending(x => x.Id).ToList();

            foreach (RemessaBancaria x in Lst)
            {
                foreach (LinhasRemessasBanc lin in x.LinhasRem)
                {
                    if (!Dc.ContainsKey(lin.Mandato))
                        Dc.Add(lin.Mandato, new EstadoCobranca(lin.Mandato, x.DataCobranca, lin.EstadoCobranca, lin.CodigoReversao, lin.DescricaoReversao));
                }

            }
            return Dc;
        }

        /// <summary>
        /// Dict de Key: Mandato e Value: data da Cobrança FRST
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DateTime> GetDcMandatos_DataCobrancasInicias()
        {
            Dictionary<string, DateTime> Dc = new Dictionary<string, DateTime>();
            // Only remittances with at least one FRST line are scanned. Because the order is by
            // descending Id, each mandate keeps the collection date of its highest-Id remittance
            // that has a FRST line.
            List<RemessaBancaria> Lst = Get().FindAll(x => x.LinhasRem.Any(y => y.EstadoCobranca == "FRST")).OrderByDescending(x => x.Id).ToList();

            foreach (RemessaBancaria x in Lst)
            {
                foreach (LinhasRemessasBanc lin in x.LinhasRem)
                {
                    if (lin.EstadoCobranca != "FRST") continue;

                    if (!Dc.ContainsKey(lin.Mandato))
                        Dc.Add(lin.Mandato, x.DataCobranca);

                }
            }
            return Dc;
        }

        /// <summary>
        /// Obter informação da última cobrança de um Mandato
        /// </summary>
        /// <returns></returns>
        public EstadoCobranca GetInformacaoMandatoUltimaCobranca(string Mandato)
        {
            EstadoCobranca eCob = null;
            // Same descending scan for one mandate. It stops at the first matching line and
            // returns null when no stored line carries that mandate.
            List<RemessaBancaria> Lst = Get().FindAll(x => x.LinhasRem.Any(y => y.Mandato == Mandato)).OrderByDescending(x => x.Id).ToList();

            foreach (RemessaBancaria x in Lst)
            {
                foreach (LinhasRemessasBanc lin in x.LinhasRem)
                {
                    if (lin.Mandato != Mandato)
                        continue;
                    else
                    {
                        eCob = new EstadoCobranca(lin.Mandato, x.DataCobranca, lin.EstadoCobranca, lin.CodigoReversao, lin.DescricaoReversao);
                        // Leaves the line loop; the check below then leaves the remittance loop.
                        break;
                    }
                }
                if (eCob != null)
                    break;

            }
            return eCob;
        }
        #endregion

        #region Funções APP

        /// <summary>
        /// Consulta Mandatos Ativos de um conjunto de documentos (Id Documentos)
        /// </summary>
        /// <param name="listIdsDocs"></param>
        /// <returns></returns>
        public Dictionary<string, Boolean> GetMandadosAtivosDosDocumentos(List<string> listIdsDocs)
        {
            Dictionary<string, Boolean> Dc = new Dictionary<string, Boolean>();

            // An empty input list, or documents with no responsible, give an empty dictionary.
            if (listIdsDocs.Count == 0)
                return Dc;

            Faturacao.DBASE.Services.Agendas.AgendaService agService = new AgendaService();
            // Keys present in the result are exactly those returned here; documents without a
            // responsible are absent from the result, not false.
            Dictionary<string, Responsavel> DcResFin = agService.GetResponsaveisDosDocumentos(listIdsDocs);

            if (DcResFin.Count == 0)
                return Dc;

            MandatosCliente mand = new MandatosCliente(CnnStr);
            Dictionary<string, Mandatos> dicMandatos = mand.GetDcNifsAtivos(); //Dicionário de nifs de mandatos ativos

            foreach (string p in DcResFin.Keys)
            {
                Responsavel R = DcResFin[p];
                // An explicit PagtmoDD wins over the mandate. Otherwise the active mandate's
                // AutorizacaoAtiva is used, and a NIF with no active mandate gives false.
                if (R.PagtmoDD.HasValue)
                {
                    Dc[p] = R.PagtmoDD.Value;
                }
                else
                {
                    if (dicMandatos.ContainsKey(R.Nif))
                    {
                        Mandatos M = dicMandatos[R.Nif];
                        Dc[p] = M.AutorizacaoAtiva;
                    }
                    else
                    {
                        Dc[p] = false;
                    }
                }
            }
            return Dc;
        }

        #endregion

        #region Consultar Historico Remessas Sepa Débito Direto

        public List<RemessaBancaria> GetEntreDatasRemessa(DateTime inicio, DateTime fim)
        {
            using (var Session = DB.GetSession())
            {
                // The end date is stretched to 23:59:59 so remittances made during the whole last
                // day are included. The start is compared as given, so a start value with a time
                // part excludes earlier hours of that day.
                DateTime df = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59);
                return Session.Query<RemessaBancaria>().Where(r => r.DataRemessa >= inicio && r.DataRemessa <= df).ToList().ToList();
            }
        }


        public List<RemessaBancaria> GetEntreDatasCobranca(DateTime inicio, DateTime fim)
        {
            using (var Session = DB.GetSession())
            {
                DateTime df = new DateTime(fim.Year, fim.Month, fim.Day, 23, 59, 59);
                // Same range rule as GetEntreDatasRemessa, applied to the collection date instead
                // of the remittance date.
                return Session.Query<RemessaBancaria>().Where(r => r.DataCobranca >= inicio && r.DataCobranca <= df).ToList().ToList();
            }
        }



        #endregion

    }
}
