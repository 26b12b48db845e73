/*
 * Keeps each student's yearly billing agenda (Agenda) and its lines (LinhaAgenda) in the database.
 * It applies payment plans to an agenda, splits each line among the student's active financial
 * responsibles, and links requested invoices back to their lines. Plan application starts in the
 * public AplicarPlano, which loads responsibles, plan and agenda under a static lock. It then goes
 * through the private AplicarPlano, CriarLinhasResponsaveis or CriaLinhas and AlterarLinhaAgenda,
 * and ends in SaveAgenda, which saves the agenda and then each line. SaveAgenda(Agenda, string)
 * stamps a new ConcurrencyToken on every save, and the VerificaSeHaAlteracoesPorOutroUtilizador
 * overloads compare that token with the stored row. Document recovery gathers lines holding a
 * LinhaGuid but no document, asks the invoicing service which requests were processed, links the
 * matches and clears the guid on the rest; further helpers build credit notes, email recipients
 * and pending-document reports.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using Faturacao.Logs;
using Faturacao.Services;
using InovarMais.Core.Extensions.Data;
using ServiceStack.OrmLite;
using DataTables = InovarMais.Core.Extensions.Data.DataTables;
using DataRows = InovarMais.Core.Extensions.Data.DataRows;
using SQL = InovarMais.Core.SQL;

namespace Faturacao.DBASE.Services.Agendas
{
    public partial class AgendaService : BaseService
    {
        /// <summary>
        /// Static lock object shared by every AgendaService instance in the process.
        /// RegenerarAgendasComPlano and the public AplicarPlano both take it, so two plan
        /// applications never run their load, rebuild and save steps at the same time.
        /// RegenerarAgendasComPlano calls AplicarPlano while already holding the lock; this works
        /// because a C# lock is re-entrant on the same thread.
        /// </summary>
        static object sem = new object();

        /// <summary>
        /// Obtem as agendas / Todas
        /// </summary>
        /// <returns></returns>
        public List<Agenda> GetAgendas()
        {
            // Calls the inherited Get<Agenda>() with no key or filter, so the whole Agenda table
            // is read.
            return Get<Agenda>();
        }

        public long GetNumeroAgendas()
        {
            using (var db = DBFactory.Open())
            {
                // OrmLite's Count<T>() with no predicate counts every Agenda row; the connection
                // is opened and disposed for this single call.
                return db.Count<Agenda>();
            }
        }

        /// <summary>
        /// Obtem a Agenda pelo Id da agenda
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public Agenda GetAgenda(int Id)
        {
            return Get<Agenda>(Id);
        }

        public LinhaAgenda GetLinhaAgenda(int Id)
        {
            return Get<LinhaAgenda>(Id);
        }

        /// <summary>
        /// Grava ou altera uma Agenda
        /// </summary>
        /// <param name="p">Agenda</param>
        /// <param name="Utilizador"></param>
        /// <returns></returns>
        public Agenda SaveAgenda(Agenda p, string Utilizador)
        {
            // A fresh GUID string on every save is what lets
            // VerificaSeHaAlteracoesPorOutroUtilizador tell that a copy held in memory is stale.
            // Any save made after that copy was loaded leaves a different token in the row. A
            // change written with base.Save directly keeps the old token and goes unseen by that
            // check.
            p.ConcurrencyToken = Guid.NewGuid().ToString();
            return base.Save(p, Utilizador);
        }

        /// <summary>
        /// Grava uma agenda e valida se existem agendas repetidas
        /// </summary>
        /// <param name="agenda"></param>
        /// <param name="LinhasAgenda"></param>
        /// <param name="Utilizador"></param>
        /// <returns></returns>
        public int SaveAgenda(Agenda agenda, List<LinhaAgenda> LinhasAgenda, string Utilizador)
        {
            using (var db = DBFactory.Open())
            {
                // Looks up the agenda stored for this student and school year, so that a second
                // agenda for the same pair isn't written.
                Agenda agendaExistente = GetAgenda(agenda.IdAluno, agenda.AnoLetivo);
                // If an agenda with a different ID already exists for the pair, its ID is returned
                // and nothing is saved: neither the agenda nor the LinhasAgenda passed in. The
                // first test covers a new agenda (ID 0). The second covers any other mismatching
                // ID. Together they return the existing ID whenever it is positive and differs
                // from agenda.ID.
                if (agendaExistente != null && agendaExistente.ID > 0 && agenda.ID == 0) return agendaExistente.ID;
                if (agendaExistente != null && agendaExistente.ID > 0 && agendaExistente.ID != agenda.ID) return agendaExistente.ID;
                // The agenda is saved first, through the token-stamping overload, so a new agenda
                // has its ID before its lines are tied to it.
                agenda = SaveAgenda(agenda, Utilizador);
                // A null list leaves the agenda's stored lines untouched. An empty list is still
                // passed to RemoveLinhasSemDocumentoQueNaoEstaoNaLista, after which no line is
                // saved.
                if (LinhasAgenda != null)
                {
                    // RemoveLinhasSemDocumentoQueNaoEstaoNaLista receives the whole new list
                    // before any line of it is written. It therefore compares stored lines against
                    // the intended final set rather than a partly saved one.
                    RemoveLinhasSemDocumentoQueNaoEstaoNaLista(agenda.ID, LinhasAgenda);
                    foreach (LinhaAgenda li in LinhasAgenda)
                    {
                        // Each line is pointed at the saved agenda. This matters for lines built
                        // before the agenda had an ID: CopiaLinhasPlano copies Ag.ID, which is 0
                        // for an agenda not yet saved.
                        li.AgendaID = agenda.ID;
                        // Lines are saved one at a time. Saving a line doesn't touch the agenda
                        // row, so it doesn't renew the agenda's ConcurrencyToken.
                        SaveLinhaAgenda(li, Utilizador);
                    }
                }
                return agenda.ID;
            }
        }

        /// <summary>
        /// Verifica se a Agenda em memória foi alterada por outro utilizador
        /// </summary>
        /// <param name="Agenda"></param>
        /// <returns></returns>
        public bool VerificaSeHaAlteracoesPorOutroUtilizador(Agenda Agenda)
        {
            // A null agenda, or one no longer in the database, counts as no conflict and returns
            // false.
            if (Agenda == null) return false;
            Agenda agendaDB = GetAgenda(Agenda.ID);
            if (agendaDB == null) return false;
            // Every save through SaveAgenda(Agenda, string) after this copy was read gives the row
            // a new token. Inequality therefore means the row was saved again since then, whoever
            // saved it.
            bool outroUtilizador = Agenda.ConcurrencyToken != agendaDB.ConcurrencyToken;
            return outroUtilizador;
        }

        /// <summary>
        /// Verifica se as agendas na memória estão atualizadas para gravação
        /// </summary>
        /// <param name="LstAgendas"></param>
        /// <returns></returns>
        public bool VerificaSeHaAlteracoesPorOutroUtilizador(List<Agenda> LstAgendas)
        {
            if (LstAgendas == null) return false;
            // IDs are deduplicated for one batch lookup. A null or empty list returns false
            // without a query.
            List<int> LstIds = LstAgendas.Select(x => x.ID).Distinct().ToList();
            if (LstIds.Count == 0) return false;
            // A null batch result is also treated as no conflict.
            List<Agenda> LstAgendasConf = GetAgendasLstIds(LstIds);
            if (LstAgendasConf == null) return false;
            bool temAlteracoes = false;
            foreach (var ag in LstAgendasConf)
            {
                // agendaDB here is the caller's in-memory copy matched to the stored row ag. A
                // stored agenda with no in-memory match is skipped.
                var agendaDB = LstAgendas.Find(x => x.ID == ag.ID);
                if (agendaDB == null) continue;
                // The loop stops at the first token that differs. True means at least one agenda
                // in the list is stale, but not which one.
                if (agendaDB.ConcurrencyToken != ag.ConcurrencyToken)
                {
                    temAlteracoes = true;
                    break;
                }
            }
            return temAlteracoes;
        }

        /// <summary>
        /// Verifica se um determinado plano apenas tem fatura/Recibo na agenda
        /// associada ao aluno e ano lectivo
        /// </summary>
        /// <param name="Ag"></param>
        /// <param name="IdPlano"></param>
        /// <param name="LinhasAgenda"></param>
        /// <returns></returns>
        public bool PlanoNaAgendaSoComFatura(Agenda Ag, int IdPlano, List<LinhaAgenda>
                LinhasAgenda)
        {
            // Lines are reloaded from the database only when null is passed. An empty list is used
            // as it is, which makes the method return false.
            if (LinhasAgenda == null) LinhasAgenda = GetLinhasAgendas(Ag.ID);
            var linhasPlano = LinhasAgenda.Where(x => x.IdPlano == IdPlano);
            int count = linhasPlano.Count();
            if (count == 0) return false;
            // A plan line counts only if it has a DescricaoDocumento and is also flagged
            // PlanoRemovido. Example: plan 5 has three lines, two billed and flagged, one still
            // unbilled: count is 3 and countFaturadas is 2, so the result is false. Once the third
            // line is billed and flagged, 3 == 3 gives true.
            int countFaturadas = linhasPlano.Where(x => !string.IsNullOrEmpty(x.DescricaoDocumento) && x.PlanoRemovido).Count();
            return count == countFaturadas;
        }

        /// <summary>
        /// Regenera agendas que tenham o plano associados, para efeitos de alteração do plano
        /// </summary>
        /// <param name="IdPlano"></param>
        /// <param name="DataInicial"></param>
        /// <param name="IDUtilizador"></param>
        /// <param name="FromMenu"></param>
        /// <param name="Utilizador"></param>
        /// <param name="CnnStrIdent"></param>
        public void RegenerarAgendasComPlano(int IdPlano, DateTime DataInicial,
                string IDUtilizador, string FromMenu, string Utilizador, string CnnStrIdent)
        {
            // The lock is taken for the whole regeneration. The nested AplicarPlano call takes the
            // same lock again on this thread without blocking.
            lock (sem)
            {
                List<Agenda> agendasRegenerar = GetAgendasComPlano(IdPlano);
                List<int> alunos = new List<int>();
                foreach (var ag in agendasRegenerar)
                {
                    // Each agenda is re-applied with removerPlano and forceApply both false, using
                    // that agenda's own NIF. Billed plan lines therefore keep their stored
                    // PlanoRemovido flag. Unbilled plan lines are rebuilt, and the agenda's manual
                    // lines are re-split among the current responsibles.
                    AplicarPlano(IdPlano, ag.IdAluno, ag.AnoLetivo, DataInicial,
                            ag.NIF, false, false, CnnStrIdent, Utilizador);
                    alunos.Add(ag.IdAluno);
                }
                if (alunos.Count > 0)
                {
                    // A student with agendas in several school years is added once per agenda, so
                    // the IDs are deduplicated before the single log entry. No log is written when
                    // no agenda used the plan.
                    alunos = alunos.Distinct().ToList();
                    LogsService logService = new LogsService();
                    logService.GravaLogAplicarPlano(IdPlano, IDUtilizador, FromMenu, alunos,
                            Utilizador);
                }
            }
        }

        /// <summary>
        /// Remove uma Linha da agenda pelo Id
        /// </summary>
        /// <param name="Id"></param>
        public void RemoveLinhaAgenda(int Id)
        {
            using (var db = DBFactory.Open())
            {
                // Deletes by primary key without looking at the line's document fields;
                // DeleteLinhaAgenda is the path that checks them first.
                db.DeleteById<LinhaAgenda>(Id);
            }
        }

        /// <summary>
        /// Remove uma Linha se ela não tiver documento associado
        /// </summary>
        /// <param name="Agenda"></param>
        /// <param name="Linha"></param>
        public void DeleteLinhaAgenda(Agenda Agenda, LinhaAgenda Linha)
        {
            // The stored row decides, not the passed object. A line whose database row has a
            // DescricaoDocumento or a LinhaGuid is kept, even if the caller's copy has them
            // cleared. If no row is found, nothing happens.
            LinhaAgenda l = GetLinhaAgenda(Linha.ID);
            if (l == null) return;
            if (!string.IsNullOrEmpty(l.DescricaoDocumento)) return;
            if (!string.IsNullOrEmpty(l.LinhaGuid)) return;
            RemoveLinhaAgenda(Linha.ID);
        }

        /// <summary>
        /// Indica se um registo pode ser apagado ou alterado
        /// </summary>
        /// <param name="Linha"></param>
        /// <returns></returns>
        public bool PodeApagarEditarLinhaAgenda(LinhaAgenda Linha)
        {
            // Same rules as DeleteLinhaAgenda, asked as a question. A line whose ID finds no
            // stored row returns true.
            LinhaAgenda l = GetLinhaAgenda(Linha.ID);
            if (l == null) return true;
            if (!string.IsNullOrEmpty(l.DescricaoDocumento)) return false;
            if (!string.IsNullOrEmpty(l.LinhaGuid)) return false;
            return true;
        }

        /// <summary>
        /// Aplica uma linha agencia 
        /// </summary>
        /// <param name="Agenda"></param>
        /// <param name="Li"></param>
        /// <param name="CnnStr"></param>
        /// <param name="Utilizador"></param>
        /// <param name="IgnorarRepeticao"></param>
        /// <returns></returns>
        public bool AplicarLinhaAgenda(Agenda Agenda, LinhaAgenda Li, string CnnStr,
            string Utilizador, bool IgnorarRepeticao)
        {
            // The line goes ahead only when its DescricaoDocumento and LinhaGuid are both exactly
            // the empty string. A null in either also fails these comparisons, so the method
            // returns false.
            if (Agenda == null || Li == null) return false;
            if (Li.DescricaoDocumento != "") return false;
            if (Li.LinhaGuid != "") return false;
            // All current lines are loaded once, both for the duplicate check and for the save at
            // the end.
            List<LinhaAgenda> linhasDaAgenda = GetLinhasAgendas(Agenda.ID);
            if (!IgnorarRepeticao)
            {
                // A duplicate is an unbilled line with the same expected billing date, product and
                // plan. Responsible and value aren't compared, so a line already split between
                // responsibles still blocks a new one.
                LinhaAgenda linha = linhasDaAgenda.Find(x => x.DataFaturacaoEsperada == Li.DataFaturacaoEsperada &&
                                                             x.IdProduto == Li.IdProduto &&
                                                             x.IdPlano == Li.IdPlano &&
                                                             string.IsNullOrEmpty(x.DescricaoDocumento));
                if (linha != null)
                {
                    // The student's process number is fetched only to build the exception message.
                    // Nothing has been saved at this point, so the throw leaves the agenda
                    // unchanged.
                    FaturacaoService fs = new FaturacaoService();
                    string numProc = fs.GetNumeroProcessoAluno(Agenda.IdAluno);
                    string msg = "Já Existe uma Linha na agenda com o mesmo produto (" +
                                 Li.Descricao + ") e Data para o aluno processo nº" +
                                 numProc;
                    throw new Exception(msg);
                }
            }

            int idAluno = Agenda.IdAluno;
            // Busca Responsaveis para ligar às linhas da agenda
            Faturacao.API.V1.ResponsaveisFinanceiros apiResp = new Faturacao.API.V1.ResponsaveisFinanceiros(CnnStr);
            var LstRespAluno = apiResp.GetResponsaveisAluno(idAluno);
            // Inactive responsibles are dropped here, so CriaLinhas only receives active ones.
            LstRespAluno = LstRespAluno.FindAll(x => !x.Inativo);
            // valorLinha is null here. In CriaLinhas this means a template with ID above 0 keeps
            // its own Valor for each responsible. A template with ID 0 goes through
            // CalculaValorFinal with each responsible's ContribuicaoPerc.
            var LinhasAgenda = CriaLinhas(Agenda, Li, LstRespAluno, null);
            if (LinhasAgenda != null && LinhasAgenda.Count > 0)
            {
                // New lines are appended to the loaded ones, and every line of the agenda is saved
                // again, not only the new ones. When CriaLinhas returns null or an empty list,
                // nothing is saved, yet the method still returns true.
                linhasDaAgenda.AddRange(LinhasAgenda);
                foreach (var linha in linhasDaAgenda)
                {
                    SaveLinhaAgenda(linha, Utilizador);
                }
            }
            return true;
        }

        /// <summary>
        /// Criar as Linhas em função dos Responsáveis
        /// </summary>
        /// <param name="Agenda"></param>
        /// <param name="Li"></param>
        /// <param name="LstRespAluno"></param>
        /// <param name="valorLinha"></param>
        /// <returns></returns>
        public List<LinhaAgenda> CriaLinhas(Agenda Agenda, LinhaAgenda Li, List<Responsavel> LstRespAluno, double? valorLinha)
        {
            // Builds new, unsaved lines (ID 0) from a template. It gives one line per chosen
            // responsible, or a single line with responsible 0 when the list is empty or nobody
            // qualifies. It returns null, not an empty list, when the template already has a
            // document or a LinhaGuid, so callers check for both.
            List<LinhaAgenda> resultado = new List<LinhaAgenda>();
            LinhaAgenda Linha = Li.Clone(false);
            if (Linha.DescricaoDocumento != "") return null;
            if (Linha.LinhaGuid != "") return null;
            if (LstRespAluno.Count > 0)
            {
                bool atribui = false;
                // Filtra os que são um produto Especifico
                var respProduto = LstRespAluno.FindAll(x => x.IdsProdutos.Contains(Linha.IdProduto));
                var listaResp = LstRespAluno;
                // apesarInativo means the Valor is copied as it is, without CalculaValorFinal. It
                // starts true for an already saved template (ID above 0) with no explicit
                // valorLinha, so re-creating a stored line keeps its stored value for each
                // responsible. Product-specific responsibles also force it to true.
                bool apesarInativo = Li.ID > 0 && !valorLinha.HasValue;
                if (respProduto.Count > 0)
                {
                    listaResp = respProduto;
                    apesarInativo = true;
                }
                else
                {
                    // Exclui os que são Inativos
                    listaResp = listaResp.FindAll(x => x.ContribuicaoPerc > 0);
                }
                foreach (var r in listaResp)
                {
                    int robj = r.Id;
                    // Each responsible's line copies the template's fields but starts with ID 0,
                    // the current Agenda.ID, responsible r.Id, empty document fields and a new
                    // Guid string. Saving it therefore inserts a new row.
                    LinhaAgenda LOb = new LinhaAgenda(0,
                        Agenda.ID,
                        Linha.IdPlano,
                        Linha.IdProduto,
                        Linha.NomeProd,
                        Linha.Descricao,
                        Linha.Referencia,
                        Linha.Iva,
                        Linha.DataFaturacaoEsperada,
                        Linha.Valor,
                        robj,
                        Linha.DataAplicavel,
                        Linha.Desconto,
                        "",
                        Linha.PrSD,
                        Linha.Quantidade,
                        Linha.NC,
                        Linha.ValorNC,
                        "",
                        Linha.DataPrevNC,
                        Linha.ND,
                        "",
                        "",
                        Linha.TxDescontoNC,
                        false,
                        "",
                        "",
                        "",
                        Guid.NewGuid().ToString(),
                        "",
                        "",
                        Linha.PrecoUnitario,
                        Linha.QuantVariavel);
                    // An explicit valorLinha replaces the copied Valor only when the value is
                    // being split; the line then goes through CalculaValorFinal with
                    // r.ContribuicaoPerc. Example from AplicarPlano: earlier shares of 30 and 70
                    // give valorLinha 100. Each responsible's new line then starts at 100 before
                    // CalculaValorFinal applies that responsible's own percentage.
                    if (valorLinha.HasValue && !apesarInativo) LOb.Valor = valorLinha.Value;
                    if (!apesarInativo)
                        LOb.CalculaValorFinal(r.ContribuicaoPerc);
                    resultado.Add(LOb);
                    atribui = true;
                }
                // If every responsible was filtered out by ContribuicaoPerc, the template becomes
                // a single line with responsible 0 that keeps its full Valor.
                if (!atribui)
                {
                    LinhaAgenda LOb = new LinhaAgenda(0,
                        Agenda.ID,
                        Linha.IdPlano,
                        Linha.IdProduto,
                        Linha.NomeProd,
                        Linha.Descricao,
                        Linha.Referencia,
                        Linha.Iva,
                        Linha.DataFaturacaoEsperada,
                        Linha.Valor,
                        0,
                        Linha.DataAplicavel,
                        Linha.Desconto,
                        "",
                        Linha.PrSD,
                        Linha.Quantidade,
                        Linha.NC,
                        Linha.ValorNC,
                        "",
                        Linha.DataPrevNC,
                        Linha.ND,
                        "",
                        "",
                        Linha.TxDescontoNC,
                        false,
                        "",
                        "",
                        "",
                        Guid.NewGuid().ToString(),
                        "",
                        "",
                        Linha.PrecoUnitario,
                        Linha.QuantVariavel);
                    resultado.Add(LOb);
                }
            }
            else
            {
                // With no responsibles at all, one line is produced with responsible 0 and the
                // template's full Valor.
                LinhaAgenda LOb = new LinhaAgenda(0,
                    Agenda.ID,
                    Linha.IdPlano,
                    Linha.IdProduto,
                    Linha.NomeProd,
                    Linha.Descricao,
                    Linha.Referencia,
                    Linha.Iva,
                    Linha.DataFaturacaoEsperada,
                    Linha.Valor,
                    0,
                    Linha.DataAplicavel,
                    Linha.Desconto,
                    "",
                    Linha.PrSD,
                    Linha.Quantidade,
                    Linha.NC,
                    Linha.ValorNC,
                    "",
                    Linha.DataPrevNC,
                    Linha.ND,
                    "",
                    "",
                    Linha.TxDescontoNC,
                    false,
                    "",
                    "",
                    "",
                    Guid.NewGuid().ToString(),
                    "",
                    "",
                    Linha.PrecoUnitario,
                    Linha.QuantVariavel);
                resultado.Add(LOb);
            }

            return resultado;
        }

        /// <summary>
        ///  Altera uma Linha da Agenda
        /// </summary>
        /// <param name="Agenda"></param>
        /// <param name="Li"></param>
        /// <param name="LstRespAluno"></param>
        /// <param name="CnnStrIdent"></param>
        /// <param name="Utilizador"></param>
        /// <param name="valorLinha"></param>
        /// <returns></returns>
        public Agenda AlterarLinhaAgenda(Agenda Agenda, LinhaAgenda Li, List<Responsavel> LstRespAluno, string CnnStrIdent, string Utilizador, double? valorLinha)
        {
            // Replaces a line of the agenda with freshly built ones. A null agenda or line, or a
            // line that already has a document or a LinhaGuid, returns the agenda unchanged and
            // saves nothing.
            if (Agenda == null || Li == null) return Agenda;
            if (Li.DescricaoDocumento != "") return Agenda;
            if (Li.LinhaGuid != "") return Agenda;
            var linhasDaAgenda = GetLinhasAgendas(Agenda.ID);
            // Every unbilled line with the same billing date, product and plan is dropped from the
            // in-memory list, not only Li itself. A line already split between responsibles is
            // therefore replaced as a whole. The list handed to SaveAgenda below no longer
            // contains any of them.
            linhasDaAgenda.RemoveAll(x => x.DataFaturacaoEsperada == Li.DataFaturacaoEsperada &&
                                          x.IdProduto == Li.IdProduto &&
                                          x.IdPlano == Li.IdPlano &&
                                          string.IsNullOrEmpty(x.DescricaoDocumento));

            ArtigosServicos apiArtigos = new ArtigosServicos(CnnStrIdent);
            // An annulled product isn't recreated: the agenda is saved with the matching lines
            // already dropped from the list. When the product isn't found (null), it is handled
            // like a valid one.
            Artigos prod = apiArtigos.Get(Li.IdProduto);
            if (prod != null)
            {
                if (prod.Anulado)
                {
                    // Não adiciona a linha
                    SaveAgenda(Agenda, linhasDaAgenda, Utilizador);
                    return Agenda;
                }
            }

            // CriaLinhas receives valorLinha so that a total gathered by the caller can be
            // redistributed. A null or empty result means only the removal above takes effect.
            var LinhasAgenda = CriaLinhas(Agenda, Li, LstRespAluno, valorLinha);
            if (LinhasAgenda != null && LinhasAgenda.Count > 0) linhasDaAgenda.AddRange(LinhasAgenda);
            // The ID returned by SaveAgenda is not used, even when it is another agenda's ID for
            // the same student and year. The method returns the agenda it received.
            SaveAgenda(Agenda, linhasDaAgenda, Utilizador);
            return Agenda;
        }

        /// <summary>
        /// Valida se pode ser apagado ou aplicado o plano e mostra msg
        /// </summary>
        /// <param name="Plano"></param>
        /// <param name="Agenda"></param>
        /// <param name="DataInicial"></param>
        /// <param name="LinhasAgenda"></param>
        /// <returns></returns>
        public List<string> PreValidarAplicarPlano(PlanoPagamento Plano, Agenda Agenda,
                DateTime DataInicial, List<LinhaAgenda> LinhasAgenda)
        {
            // Collects warnings, not errors, and the caller decides whether to go on. A null plan
            // yields one message and returns at once.
            List<string> msgs = new List<string>();
            if (Plano == null)
            {
                msgs.Add("O Plano não existe e não pode ser aplicado");
                return msgs;
            }
            // A plan line is expired when its AplicavelAte falls before midnight of DataInicial's
            // day; the time part of DataInicial is ignored. A line applicable until that same day,
            // at any time, is therefore kept. AplicarPlano drops lines with the same cutoff.
            List<LinhasPlano> linhasPlanoExpirado = Plano.LinhasPlano.FindAll(x => x.AplicavelAte <
                                                                                   new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day));
            if (linhasPlanoExpirado.Count > 0)
            {
                foreach (LinhasPlano lp in linhasPlanoExpirado)
                {
                    string msg = "Plano - " + Plano.Nome + ": O Produto " + lp.NomeProduto +
                                 " - " + lp.Descricao +
                                 " não será aplicado porque a data de aplicabilidade expirou em " +
                                 lp.AplicavelAte.ToString("dd-MM-yyyy");
                    // msgs.Contains keeps one copy of each identical text. Two plan lines with the
                    // same product, description and date therefore give a single warning.
                    if (!msgs.Contains(msg)) msgs.Add(msg);
                }
            }

            // An empty plan still goes through the agenda check below. Its message comes after any
            // expiry messages.
            if (Plano.LinhasPlano.Count == 0)
                msgs.Add("O Plano " + Plano.Nome + " não tem Produtos e não será aplicado.");

            if (Agenda != null)
            {
                // Lines are loaded from the database only when null is passed.
                if (LinhasAgenda == null) LinhasAgenda = GetLinhasAgendas(Agenda.ID);
                // A line counts as billed when DescricaoDocumento differs from the empty string; a
                // null description also passes this test.
                var linhasDoPlanoNaAgenda = LinhasAgenda.FindAll(x => x.DescricaoDocumento != "" &&
                                                                      x.IdPlano == Plano.Id);
                foreach (var ln in linhasDoPlanoNaAgenda)
                {
                    string msg = "Plano - " + Plano.Nome + ": O Produto " + ln.NomeProd + " - " +
                                 ln.Descricao + ", Data " + ln.DataFaturacaoEsperada.ToString("dd-MM-yyyy") +
                                 " não será removido/aplicado porque já foi faturado";
                    if (!msgs.Contains(msg)) msgs.Add(msg);
                }
            }


            return msgs;
        }
        /// <summary>
        /// Valida se pode ser removido o plano e mostra msg
        /// </summary>
        /// <param name="Plano"></param>
        /// <param name="Agenda"></param>
        /// <param name="LinhasAgenda"></param>
        /// <returns></returns>
        public List<string> PreValidarRemovarPlano(PlanoPagamento Plano, Agenda Agenda, List<LinhaAgenda> LinhasAgenda)
        {
            // Gives the same billed-line warnings as PreValidarAplicarPlano, without the expiry
            // and empty-plan checks. With a null agenda, only a null plan can produce a message.
            List<string> msgs = new List<string>();
            if (Plano == null)
            {
                msgs.Add("O Plano não existe e não pode ser aplicado");
                return msgs;
            }
            if (Agenda != null)
            {
                if (LinhasAgenda == null) LinhasAgenda = GetLinhasAgendas(Agenda.ID);
                var linhasDoPlanoNaAgenda = LinhasAgenda.FindAll(x => x.DescricaoDocumento != "" &&
                        x.IdPlano == Plano.Id);
                foreach (var ln in linhasDoPlanoNaAgenda)
                {
                    string msg = "Plano - " + Plano.Nome + ": O Produto " + ln.NomeProd + " - " +
                            ln.Descricao + ", Data " + ln.DataFaturacaoEsperada.ToString("dd-MM-yyyy") +
                            " não será removido/aplicado porque já foi faturado";
                    if (!msgs.Contains(msg)) msgs.Add(msg);
                }
            }

            return msgs;
        }

        /// <summary>
        /// cria linhas da agenda com base nas linhas do Plano
        /// </summary>
        /// <param name="Ag"></param>
        /// <param name="Linhas"></param>
        /// <returns></returns>
        public List<LinhaAgenda> CopiaLinhasPlano(Agenda Ag, List<LinhasPlano> Linhas)
        {
            // Maps plan lines one to one into unsaved agenda lines: ID 0, responsible 0, quantity
            // 1, empty document fields and a new Guid string each. AplicavelAte goes into the
            // argument that CriaLinhas fills from DataAplicavel. Ag.ID is copied, which is 0 for
            // an agenda not yet saved; SaveAgenda sets AgendaID again before each line is written.
            List<LinhaAgenda> ln = new List<LinhaAgenda>();

            foreach (var lp in Linhas)
            {
                ln.Add(new LinhaAgenda(0, Ag.ID,
                            lp.IdPlano,
                            lp.IdProduto,
                            lp.NomeProduto,
                            lp.Descricao,
                            lp.Referencia,
                            lp.Iva,
                            lp.DataFaturacaoEsperada,
                            lp.Valor,
                            0,
                            lp.AplicavelAte,
                            lp.Desconto,
                            "",
                            lp.PrSD,
                            1,
                            lp.NotaCredito,
                            lp.ValorNC,
                            "",
                            lp.DataPrevNC,
                            lp.NotaDebito,
                            "",
                            "",
                            lp.TxDescontoNC,
                            false,
                            "",
                            "",
                            "",
                            Guid.NewGuid().ToString(),
                            "",
                            "",
                            0,
                            false));
            }

            return ln;
        }


        /// <summary>
        /// Aplica um plano à agenda nova ou adiciona a uma agenda existente
        /// </summary>
        /// <param name="Plano"></param>
        /// <param name="Agenda"></param>
        /// <param name="LstRespAluno"></param>
        /// <param name="IdAluno"></param>
        /// <param name="AnoLetivo"></param>
        /// <param name="DataInicial"></param>
        /// <param name="Nif"></param>
        /// <param name="planoRemovido"></param>
        /// <param name="forceApply"></param>
        /// <param name="CnnStrIdent"></param>
        /// <param name="Utilizador"></param>
        /// <returns></returns>
        private Agenda AplicarPlano(PlanoPagamento Plano, Agenda Agenda,
                List<Responsavel> LstRespAluno, int IdAluno, int AnoLetivo, DateTime DataInicial,
                string Nif, bool planoRemovido, bool forceApply, string CnnStrIdent,
                string Utilizador)
        {
            // Returns null only for a null plan; every other path returns an agenda, new or
            // existing. The plan object passed in is modified in place. Lines of annulled products
            // are removed from Plano.LinhasPlano, and for a new agenda expired lines are removed
            // too.
            if (Plano == null) return null;
            ArtigosServicos apiArtigos = new ArtigosServicos(CnnStrIdent);
            // Product IDs are deduplicated for one batch lookup of annulled products.
            List<int> LstIdsProds = Plano.LinhasPlano.Select(x => x.IdProduto).Distinct().ToList();
            // Remover do plano linhas de produtos que estão anulados
            List<int> LstIdsProdsAnulados = apiArtigos.GetLstIdsProdutosAnuladosDaLista(LstIdsProds);
            Plano.LinhasPlano.RemoveAll(x => LstIdsProdsAnulados.Contains(x.IdProduto));
            // With no agenda yet for this student and year, one is built from the plan alone. The
            // method then returns without the merge steps below.
            if (Agenda == null)
            {
                Agenda = new Agenda(0, AnoLetivo, IdAluno, Nif);
                // Remove as linhas cuja data de aplicação é anterior à data inicial.
                Plano.LinhasPlano.RemoveAll(x => x.AplicavelAte < new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day));
                List<LinhaAgenda> LinhasAgenda = CopiaLinhasPlano(Agenda, Plano.LinhasPlano);
                // CriarLinhasResponsaveis gives one line per responsible with its share; plan lines
                // that no responsible takes keep responsible 0 and are saved as they are.
                List<LinhaAgenda> LinhasComResp = CriarLinhasResponsaveis(LinhasAgenda, LstRespAluno);
                LinhasAgenda = LinhasComResp.Concat(LinhasAgenda.Where(x => x.IdResponsavel == 0)).OrderBy(x => x.IdPlano).ThenBy(x => x.IdProduto).ThenBy(z => z.IdResponsavel).ToList();
                // If SaveAgenda finds an agenda already stored for the student and year, it
                // returns that ID without saving these lines. Agenda.ID takes whichever ID comes
                // back.
                int newId = SaveAgenda(Agenda, LinhasAgenda, Utilizador);
                Agenda.ID = newId;
                return Agenda;
            }

            List<LinhaAgenda> LinhasAgen = GetLinhasAgendas(Agenda.ID);
            // remove as linhas sem documento
            LinhasAgen.RemoveAll(x => x.DescricaoDocumento == "" && x.IdPlano == Plano.Id);
            // forceApply writes planoRemovido onto this plan's billed lines. Without it, their
            // stored PlanoRemovido values are used as they are.
            if (forceApply)
            {
                foreach (var l in LinhasAgen.Where(x => x.DescricaoDocumento != "" && x.IdPlano == Plano.Id))
                {
                    l.PlanoRemovido = planoRemovido;
                }
            }
            var comDocs = LinhasAgen.Where(x => x.IdPlano == Plano.Id);
            // When the plan still has lines and every one is billed and flagged PlanoRemovido,
            // nothing is re-added. This happens, for example, when removerPlano and forceApply are
            // both true. The agenda is then saved without the plan's unbilled lines. If the plan
            // has no lines left, Any() is false and the plan is applied afresh.
            bool apagar = comDocs.Any() && comDocs.All(x => !string.IsNullOrEmpty(x.DescricaoDocumento) &&
                                                            x.PlanoRemovido);
            if (apagar)
            {
                LinhasAgen = LinhasAgen.OrderBy(x => x.IdPlano).ThenBy(x => x.IdProduto).ThenBy(z => z.IdResponsavel).ToList();
                SaveAgenda(Agenda, LinhasAgen, Utilizador);
                return Agenda;
            }

            var LinhasAgenda2Add = new List<LinhasPlano>();
            // A plan line is added only when no line of this plan with the same product and
            // billing date remains, and it isn't expired relative to DataInicial's day. A billed
            // line already present therefore blocks a second copy.
            foreach (var Li in Plano.LinhasPlano)
            {
                // Tentar Encontrar as linhas do plano ja na Agenda
                var LinhaAg = LinhasAgen.Find(x => x.IdProduto == Li.IdProduto &&
                                                   x.DataFaturacaoEsperada == Li.DataFaturacaoEsperada &&
                                                   x.IdPlano == Li.IdPlano);
                // se a linha não existe, a data de aplicação é >= data inicial,
                // e a linha não veio com ela da agenda 
                if (LinhaAg == null &&
                        Li.AplicavelAte >= new DateTime(DataInicial.Year, DataInicial.Month, DataInicial.Day))
                    LinhasAgenda2Add.Add(Li);
            }

            var LinhasLimpas = new List<LinhasPlano>();
            foreach (var Li in LinhasAgenda2Add)
            {
                // The split follows the same rules as CriaLinhas. Product-specific responsibles
                // each get the full Valor. Otherwise only responsibles with ContribuicaoPerc above
                // 0 get a line, and each such line goes through CalculaValorFinal.
                if (LstRespAluno.Count > 0)
                {
                    bool atribui = false;
                    var respProduto = LstRespAluno.FindAll(x => x.IdsProdutos.Contains(Li.IdProduto));
                    var listaResp = LstRespAluno;
                    bool apesarInativo = false;
                    if (respProduto.Count > 0)
                    {
                        listaResp = respProduto;
                        apesarInativo = true;
                    }

                    foreach (var r in listaResp)
                    {
                        // apesarInativo lets product-specific responsibles through even when their
                        // percentage is zero.
                        if (r.ContribuicaoPerc > 0 || apesarInativo)
                        {
                            double valorLinha = Li.Valor;
                            LinhaAgenda LOb = new LinhaAgenda(0,
                                Agenda.ID,
                                Li.IdPlano,
                                Li.IdProduto,
                                Li.NomeProduto,
                                Li.Descricao,
                                Li.Referencia,
                                Li.Iva,
                                Li.DataFaturacaoEsperada,
                                valorLinha,
                                r.Id,
                                Li.AplicavelAte,
                                Li.Desconto,
                                "",
                                Li.PrSD,
                                1,
                                Li.NotaCredito,
                                Li.ValorNC,
                                "",
                                Li.DataPrevNC,
                                Li.NotaDebito,
                                "",
                                "",
                                Li.TxDescontoNC,
                                false,
                                "",
                                "",
                                "",
                                Guid.NewGuid().ToString(),
                                "",
                                "",
                                0,
                                false);
                            if (!apesarInativo) LOb.CalculaValorFinal(r.ContribuicaoPerc);
                            LinhasAgen.Add(LOb);
                            atribui = true;
                        }
                    }

                    // A plan line that no responsible took is set aside in LinhasLimpas and added
                    // later with responsible 0.
                    if (!atribui) LinhasLimpas.Add(Li);
                }
                else
                    LinhasAgen.Add(new LinhaAgenda(0,
                        Agenda.ID,
                        Li.IdPlano,
                        Li.IdProduto,
                        Li.NomeProduto,
                        Li.Descricao,
                        Li.Referencia,
                        Li.Iva,
                        Li.DataFaturacaoEsperada,
                        Li.Valor,
                        0,
                        Li.AplicavelAte,
                        Li.Desconto,
                        "",
                        Li.PrSD,
                        1,
                        Li.NotaCredito,
                        Li.ValorNC,
                        "",
                        Li.DataPrevNC,
                        Li.NotaDebito,
                        "",
                        "",
                        Li.TxDescontoNC,
                        false,
                        "",
                        "",
                        "",
                        Guid.NewGuid().ToString(),
                        "",
                        "",
                        0,
                        false));
            }

            // Set-aside lines are added with responsible 0 only if nothing with the same plan,
            // billing date and product is in the list yet. Two identical set-aside plan lines
            // therefore produce one agenda line.
            foreach (var Li in LinhasLimpas)
            {
                if (LinhasAgen.Find(x => x.IdPlano == Li.IdPlano &&
                                         x.DataFaturacaoEsperada == Li.DataFaturacaoEsperada &&
                                         x.IdProduto == Li.IdProduto) == null)
                {
                    LinhasAgen.Add(new LinhaAgenda(0,
                        Agenda.ID,
                        Li.IdPlano,
                        Li.IdProduto,
                        Li.NomeProduto,
                        Li.Descricao,
                        Li.Referencia,
                        Li.Iva,
                        Li.DataFaturacaoEsperada,
                        Li.Valor,
                        0,
                        Li.AplicavelAte,
                        Li.Desconto,
                        "",
                        Li.PrSD,
                        1,
                        Li.NotaCredito,
                        Li.ValorNC,
                        "",
                        Li.DataPrevNC,
                        Li.NotaDebito,
                        "",
                        "",
                        Li.TxDescontoNC,
                        false,
                        "",
                        "",
                        "",
                        Guid.NewGuid().ToString(),
                        "",
                        "",
                        0,
                        false));
                }
            }

            // The final list, kept lines plus new ones, is ordered by plan, product and
            // responsible and handed to SaveAgenda. The unbilled plan lines dropped earlier are
            // absent from the list it receives.
            LinhasAgen = LinhasAgen.OrderBy(x => x.IdPlano).ThenBy(x => x.IdProduto).ThenBy(z => z.IdResponsavel).ToList();
            SaveAgenda(Agenda, LinhasAgen, Utilizador);
            return Agenda;
        }

        /// <summary>
        /// Aplica um plano à agenda nova ou adiciona a uma agenda existente
        /// </summary>
        /// <param name="IdPlano"></param>
        /// <param name="IdAluno"></param>
        /// <param name="AnoLetivo"></param>
        /// <param name="DataInicial"></param>
        /// <param name="Nif"></param>
        /// <param name="removerPlano"></param>
        /// <param name="forceApply"></param>
        /// <param name="CnnStrIdent"></param>
        /// <param name="Utilizador"></param>
        /// <returns></returns>
        public Agenda AplicarPlano(int IdPlano, int IdAluno, int AnoLetivo, DateTime DataInicial, string Nif, bool removerPlano, bool forceApply, string CnnStrIdent, string Utilizador)
        {
            // The whole operation runs under the shared lock, including the re-split of manual
            // lines below.
            lock (sem)
            {
                Faturacao.API.V1.ResponsaveisFinanceiros apiResp = new Faturacao.API.V1.ResponsaveisFinanceiros(CnnStrIdent);
                var LstRespAluno = apiResp.GetResponsaveisAluno(IdAluno);
                // Inactive responsibles are excluded before any split takes place.
                LstRespAluno = LstRespAluno.FindAll(x => !x.Inativo);
                Faturacao.API.V1.PlanosDePagamento apiPlanos = new PlanosDePagamento(CnnStrIdent);
                PlanoPagamento Plano = apiPlanos.Get(IdPlano);
                Agenda Ag = GetAgenda(IdAluno, AnoLetivo);
                // A missing plan doesn't stop the method: an existing agenda still has its manual
                // lines re-split below. Only when there is no agenda either does it return null.
                if (Plano != null)
                {
                    Ag = AplicarPlano(Plano, Ag, LstRespAluno, IdAluno, AnoLetivo, DataInicial, Nif, removerPlano, forceApply, CnnStrIdent, Utilizador);
                }
                if (Ag == null) return null;

                var LstLinhasAgenda = GetLinhasAgendas(Ag.ID);
                // Manual lines have no plan, no IDdoc and no LinhaGuid. They are rebuilt one by
                // one through AlterarLinhaAgenda, so their split follows the current responsibles.
                var LstLinhasSemId = LstLinhasAgenda.Where(x => x.IdPlano == 0 && string.IsNullOrEmpty(x.IDdoc) && string.IsNullOrEmpty(x.LinhaGuid)).ToList();
                ArtigosServicos apiArt = new ArtigosServicos(CnnStrIdent);
                // Criar uma variavel caso haja já linhas na agenda pertecentes ao plano
                List<LinhaAgenda> LinhasCachePlanos = new List<LinhaAgenda>();
                // With more than one active responsible, manual lines already tied to a
                // responsible are kept aside. Their shares can then be summed back into one total.
                if (LstRespAluno.Count > 1) LinhasCachePlanos = LstLinhasSemId.FindAll(x => x.IdResponsavel > 0);
                foreach (var item in LstLinhasSemId)
                {
                    double? valorLinha = null;
                    if (LinhasCachePlanos.Count > 0)
                    {
                        // Shares of the same line are recognised by product, billing date,
                        // description and NC flag. Plan isn't compared, since every cached line
                        // has plan 0.
                        var linhasCacheBD = LinhasCachePlanos.FindAll(
                                                                       x => x.IdProduto == item.IdProduto &&
                                                                            x.DataFaturacaoEsperada ==
                                                                            item.DataFaturacaoEsperada &&
                                                                            x.Descricao ==
                                                                            item.Descricao && x.NC == item.NC);
                        // Example: two responsibles held 30.00 and 70.00 of one product on one
                        // date, so valorLinha is 100. AlterarLinhaAgenda rebuilds the group from
                        // 100 using each responsible's percentage. A sum of 0 becomes null, and
                        // CriaLinhas then copies the stored value, because the item is a saved
                        // line with an ID.
                        valorLinha = Utils.Arredonda(linhasCacheBD.Sum(x => x.Valor), 2);
                        if (valorLinha == 0) valorLinha = null;
                    }

                    // AlterarLinhaAgenda drops every unbilled line matching the item's date,
                    // product and plan before recreating them. Visiting each share of a split
                    // group in turn therefore rebuilds the whole group each time instead of
                    // stacking extra lines. The items come from the list read before the loop, and
                    // only their field values are used.
                    Ag = AlterarLinhaAgenda(Ag, item, LstRespAluno, CnnStrIdent, Utilizador, valorLinha);
                }

                return Ag;
            }
        }

        /// <summary>
        /// Cria novas linhas conforme o contribuinte
        /// </summary>
        /// <param name="LinhaAgenda"></param>
        /// <param name="LstResp"></param>
        private List<LinhaAgenda> CriarLinhasResponsaveis(List<LinhaAgenda> LinhaAgenda, List<Responsavel> LstResp)
        {
            // Builds per-responsible lines for plan lines and also rewrites the input lines: the
            // first qualifying responsible's ID and share are written onto Li itself. A null
            // responsible list returns an empty list and leaves the inputs untouched. Lines whose
            // DescricaoDocumento isn't empty are skipped.
            List<LinhaAgenda> LinhasNovas = new List<LinhaAgenda>();
            if (LstResp == null) return LinhasNovas;
            foreach (var Li in LinhaAgenda)
            {
                if (Li.DescricaoDocumento != "") continue;
                // agValor holds the rounded original Valor before Li.Valor is overwritten with the
                // first share. Later responsibles therefore start from the full amount, not from
                // the first share.
                double agValor = Utils.Arredonda(Li.Valor, 2);
                bool primeiro = true;
                // Obter os responsaveis que pagam o produto em questão para o totalizar
                // Caso não existam escolhe os que são associados para todos os produtos
                var respProduto = LstResp.FindAll(x => x.IdsProdutos.Contains(Li.IdProduto));
                var listaResp = LstResp;
                bool apesarInativo = false;
                if (respProduto.Count > 0)
                {
                    listaResp = respProduto;
                    apesarInativo = true;
                }

                // primeiro is reset for each line, so each plan line's first qualifying
                // responsible takes the branch that edits Li.
                foreach (var r in listaResp)
                {
                    int robj = r.Id;
                    if (r.ContribuicaoPerc > 0 || apesarInativo)
                    {
                        // The first share is computed here: Li.Valor times ContribuicaoPerc / 100,
                        // passed to Utils.Arredonda with 2. A product-specific responsible keeps
                        // the whole rounded Valor instead.
                        var valor = Utils.Arredonda(Li.Valor, 2);
                        if (!apesarInativo)
                            valor = Utils.Arredonda(Li.Valor * (r.ContribuicaoPerc / 100), 2);
                        if (primeiro)
                        {
                            // Setting IdResponsavel on Li is what makes AplicarPlano leave Li out,
                            // since it saves only inputs whose IdResponsavel is still 0. The line
                            // added next carries the same responsible and value, plus Observacao,
                            // DescrNC and DescrND.
                            Li.IdResponsavel = r.Id;
                            Li.Valor = valor;
                            primeiro = false;
                            LinhasNovas.Add(new LinhaAgenda(0,
                                Li.AgendaID,
                                Li.IdPlano,
                                Li.IdProduto,
                                Li.NomeProd,
                                Li.Descricao,
                                Li.Referencia,
                                Li.Iva,
                                Li.DataFaturacaoEsperada,
                                Li.Valor,
                                robj,
                                Li.DataAplicavel,
                                Li.Desconto,
                                "",
                                Li.PrSD,
                                Li.Quantidade,
                                Li.NC,
                                Li.ValorNC,
                                "",
                                Li.DataPrevNC,
                                Li.ND,
                                "",
                                Li.Observacao,
                                Li.TxDescontoNC,
                                false,
                                "",
                                "",
                                "",
                                Guid.NewGuid().ToString(),
                                Li.DescrNC,
                                Li.DescrND,
                                Li.PrecoUnitario,
                                Li.QuantVariavel));
                        }
                        else
                        {
                            // Every later responsible gets its own line, starting from the full
                            // agValor. CalculaValorFinal then applies that responsible's
                            // percentage, unlike the first share, which is computed inline above.
                            valor = agValor;
                            LinhaAgenda lin = new LinhaAgenda(0,
                                Li.AgendaID,
                                Li.IdPlano,
                                Li.IdProduto,
                                Li.NomeProd,
                                Li.Descricao,
                                Li.Referencia,
                                Li.Iva,
                                Li.DataFaturacaoEsperada,
                                valor,
                                robj,
                                Li.DataAplicavel,
                                Li.Desconto,
                                "",
                                Li.PrSD,
                                Li.Quantidade,
                                Li.NC,
                                Li.ValorNC,
                                "",
                                Li.DataPrevNC,
                                Li.ND,
                                "",
                                Li.Observacao,
                                Li.TxDescontoNC,
                                false,
                                "",
                                "",
                                "",
                                Guid.NewGuid().ToString(),
                                Li.DescrNC,
                                Li.DescrND,
                                Li.PrecoUnitario,
                                Li.QuantVariavel);
                            if (!apesarInativo)
                                lin.CalculaValorFinal(r.ContribuicaoPerc);
                            LinhasNovas.Add(lin);
                        }
                    }
                }
            }

            return LinhasNovas;
        }

        /// <summary>
        /// Obtém o Dicionario com o Id da agenda e o ano da agenda
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, int> GetDcIdAgendaAno()
        {
            Dictionary<int, int> dcAgAno = new Dictionary<int, int>();
            // Maps each agenda's ID to its AnoLetivo across all agendas.
            return GetAgendas().ToDictionary(k => k.ID, v => v.AnoLetivo);
        }

        /// <summary>
        /// Verifica se o nif da agenda está vazia e atribui-lhe o nif do pagamento
        /// </summary>
        /// <param name="Agenda"></param>
        /// <param name="Nif"></param>
        /// <param name="Utilizador"></param>
        public void TrataNIFAluno(Agenda Agenda, string Nif, string Utilizador)
        {
            // A payment NIF that is blank or "0" never overwrites anything. The agenda's NIF is
            // replaced only when it is blank or "0", and each change is saved with a new token. An
            // agenda holding any other NIF keeps it, even if the payment's NIF differs.
            if (Agenda == null) return;
            if (String.IsNullOrWhiteSpace(Nif) || Nif == "0") return;
            if (String.IsNullOrWhiteSpace(Agenda.NIF))
            {
                Agenda.NIF = Nif;
                SaveAgenda(Agenda, Utilizador);
            }
            else if (Agenda.NIF == "0")
            {
                Agenda.NIF = Nif;
                SaveAgenda(Agenda, Utilizador);
            }
        }

        /// <summary>
        /// Desliga as Linhas da agenda dos documentos de venda e remove os documentos
        /// </summary>
        /// <param name="Utilizador"></param>
        public void LimparDocumentosAgendas(string Utilizador)
        {
            // Linhas Agendas
            List<LinhaAgenda> agLinhas = GetLinhasAgendas();
            // Every line of every agenda has its document links and LinhaGuid cleared and is saved
            // one by one, before the document tables are emptied. Once all steps finish, no line
            // points at a removed document.
            foreach (var linha in agLinhas)
            {
                linha.DescricaoDocumento = "";
                linha.IDdoc = "";
                linha.IdDocProForma = "";
                linha.LinhaGuid = "";
                linha.IdDocNC = "";
                linha.IdDocND = "";
                SaveLinhaAgenda(linha, Utilizador);
            }

            // Sales documents, settlement documents and pending current-account documents are then
            // removed in full; nothing filters by agenda or year.
            DocumentosVendaService docVendasService = new DocumentosVendaService();
            docVendasService.RemoveAllDocumentosVenda();
            // Linhas de Documentos
            DocumentosLiquidacaoService s = new DocumentosLiquidacaoService();
            s.RemoveAllDocumentosLiquidacao();

            DocumentosPendentesCCService pendentesService = new DocumentosPendentesCCService();
            pendentesService.RemoveAllDocumentos();
        }

        /// <summary>
        /// Obtem um dicionário com o id da agenda e os nifs dos responsáveis
        /// </summary>
        /// <param name="LstAgenda"></param>
        /// <param name="DcResponsaveis"></param>
        /// <returns></returns>
        public Dictionary<int, List<string>> GetDcIdAgendaNifsResponsaveis(
            List<Agenda> LstAgenda, Dictionary<int, Responsavel> DcResponsaveis)
        {
            Dictionary<int, List<string>> dicionarioRetorno = new Dictionary<int, List<string>>();
            List<int> idsAluno = LstAgenda.Select(x => x.IdAluno).Distinct().ToList();
            foreach (var ag in LstAgenda)
            {
                // Every agenda gets a list, even when its student has no responsible. An agenda
                // listed twice in LstAgenda gets its NIFs appended twice.
                if (!dicionarioRetorno.ContainsKey(ag.ID))
                {
                    dicionarioRetorno.Add(ag.ID, new List<string>());
                }

                // The whole DcResponsaveis dictionary is scanned for each agenda to find that
                // student's responsibles. NIFs are deduplicated per agenda, so two responsibles
                // sharing a NIF give one entry.
                List<Responsavel> lstRespPorAluno = DcResponsaveis
                                                    .Where(x => x.Value.IdAluno == ag.IdAluno).Select(y => y.Value).ToList();
                dicionarioRetorno[ag.ID].AddRange(lstRespPorAluno.Select(x => x.Nif).Distinct());
            }

            return dicionarioRetorno;
        }


        /// <summary>
        /// Obten os guids para pedir resolução das pendencias de comunicação
        /// </summary>
        /// <param name="Ag"></param>
        /// <param name="LinhasAgenda"></param>
        /// <returns></returns>
        public List<GuidPedidos> GetListaGuidsSemDocumento(Agenda Ag, List<LinhaAgenda> LinhasAgenda)
        {
            // Selects lines with a LinhaGuid but no DescricaoDocumento and no IdDocNC, which are
            // requests not yet matched to a document. Each becomes one GuidPedidos keyed by the
            // agenda's school year as a string. Guids aren't deduplicated here.
            List<LinhaAgenda> LinhasAgendaSemdoc =
                    LinhasAgenda.FindAll(x => string.IsNullOrEmpty(x.DescricaoDocumento) &&
                                              !string.IsNullOrEmpty(x.LinhaGuid) &&
                                              string.IsNullOrEmpty(x.IdDocNC));
            List<GuidPedidos> LGuidPedido = new List<GuidPedidos>();
            var guids = LinhasAgendaSemdoc.Select(x => x.LinhaGuid).ToList();
            foreach (string gd in guids) LGuidPedido.Add(new GuidPedidos(Ag.AnoLetivo.ToString(), gd));
            return LGuidPedido;
        }

        /// <summary>
        /// Corrige os guids que não são gravados no sistema remoto da fatura electronica
        /// </summary>
        /// <param name="lstGuids"></param>
        /// <param name="LinhasAgenda"></param>
        public void CorrigeListaGuidsSemDocumento(List<string> lstGuids, List<LinhaAgenda> LinhasAgenda)
        {
            // Guids are deduplicated. Matching lines that still have no document and no IdDocNC
            // get their LinhaGuid cleared and are saved under the user name "RecuperarDocumentos".
            // Lines that gained a document in the meantime keep their guid.
            lstGuids = lstGuids.Select(x => x).Distinct().ToList();
            var lagenda = LinhasAgenda.FindAll(x => string.IsNullOrEmpty(x.DescricaoDocumento) &&
                                                    lstGuids.Contains(x.LinhaGuid) &&
                                                    string.IsNullOrEmpty(x.IdDocNC));
            foreach (var la in lagenda)
            {
                la.LinhaGuid = "";
                SaveLinhaAgenda(la, "RecuperarDocumentos");
            }
        }


        /// <summary>
        /// obtem os documentos para pesquisa com cada linha de agenda
        /// </summary>
        /// <param name="LstAgendas"></param>
        /// <param name="DcIdAgendaLinhas"></param>
        /// <param name="DadosAcesso"></param>
        /// <returns></returns>
        public List<DocRequestInfo> GetListaGuidPedidosProcessados(List<Agenda> LstAgendas,
            Dictionary<int, List<LinhaAgenda>> DcIdAgendaLinhas,
            AcessoServico DadosAcesso)
        {
            WsFaturacaoDocumentosV2 wsDoc = new WsFaturacaoDocumentosV2(DadosAcesso);
            List<GuidPedidos> LGuids = new List<GuidPedidos>();

            // Agendas with no entry in DcIdAgendaLinhas are skipped. All pending guids are
            // gathered first, so the service is asked only once.
            foreach (var ag in LstAgendas)
            {
                if (!DcIdAgendaLinhas.ContainsKey(ag.ID)) continue;
                List<LinhaAgenda> LstLinhas = DcIdAgendaLinhas[ag.ID];

                // Obtem a lista de guidsemdoc pedidos
                LGuids.AddRange(GetListaGuidsSemDocumento(ag, LstLinhas));
            }

            List<DocRequestInfo> resultado = new List<DocRequestInfo>();
            // When no guid is pending, the service isn't called and the result is an empty list.
            if (LGuids.Count > 0)
            {
                bool existe = DadosAcesso.Nif == "600063500";
                resultado = wsDoc.VerificarPedidos(LGuids, existe);
            }

            return resultado;
        }

        /// <summary>
        /// Identifica as Faturas que foram produzidas
        /// </summary>
        /// <param name="LstAgendas"></param>
        /// <param name="CnnIdent"></param>
        /// <param name="DadosAcesso"></param>
        /// <param name="Mocambique"></param>
        /// <param name="Utilizador"></param>
        /// <returns></returns>
        public List<ResultadosFaturacao> VerificaRecuperaDocumentos(List<Agenda> LstAgendas,
                string CnnIdent, AcessoServico DadosAcesso, bool Mocambique, string Utilizador)
        {
            // Lista de IDS agendas
            var idsAgendas = LstAgendas.Select(x => x.ID).ToList();
            // Lines of all given agendas are loaded in one call and reused both for gathering
            // guids and for the per-agenda step.
            Dictionary<int, List<LinhaAgenda>> DcIdAgendaLinhas = GetDicIdAgendaLinhasAgenda(idsAgendas);
            List<ResultadosFaturacao> ListaResultados = new List<ResultadosFaturacao>();
            List<DocRequestInfo> LProcessados = GetListaGuidPedidosProcessados(LstAgendas,
                                                DcIdAgendaLinhas,
                                                DadosAcesso);

            // Document IDs reported by the service are deduplicated, and their history records are
            // loaded in one call. With no IDs, DcDocCli stays empty and no line can be linked
            // below.
            List<string> LIds = LProcessados.Select(x => x.IDdoc).Distinct().ToList();
            Dictionary<string, DocumentosHistorico> DcDocCli = new Dictionary<string, DocumentosHistorico>();
            if (LIds.Count > 0)
            {
                FaturacaoService fService = new FaturacaoService();
                DadosFiltro dadosF = new DadosFiltro(LIds);
                DcDocCli = fService.GetDicIdDocDocumentosHistorico(CnnIdent, dadosF);
            }

            // Each agenda is then handled with the shared lists. If the service reported nothing
            // at all, the per-agenda step clears every pending guid.
            foreach (var ag in LstAgendas)
            {
                if (!DcIdAgendaLinhas.ContainsKey(ag.ID)) continue;
                List<LinhaAgenda> LstLinhas = DcIdAgendaLinhas[ag.ID];
                ListaResultados.AddRange(VerificaRecuperaDocumentos(ag, LstLinhas, CnnIdent,
                        DadosAcesso, DcDocCli, LProcessados, Utilizador));
            }

            return ListaResultados;
        }

        /// <summary>
        /// Identifica as Faturas que foram produzidas
        /// </summary>
        /// <param name="Ag"></param>
        /// <param name="LinhasAgenda"></param>
        /// <param name="CnnIdent"></param>
        /// <param name="DadosAcesso"></param>
        /// <param name="DcDocCli"></param>
        /// <param name="LProcessados"></param>
        /// <param name="Utilizador"></param>
        /// <returns></returns>
        public List<ResultadosFaturacao> VerificaRecuperaDocumentos(Agenda Ag,
                List<LinhaAgenda> LinhasAgenda, string CnnIdent, AcessoServico DadosAcesso,
                Dictionary<string, DocumentosHistorico> DcDocCli, List<DocRequestInfo> LProcessados, string Utilizador)
        {
            // Only the document codes AcessoServico gives for Fatura and FaturaRecibo are linked
            // back to lines. Documents of other types returned by the service are skipped, and
            // their lines keep the guid.
            List<ResultadosFaturacao> resultado = new List<ResultadosFaturacao>();
            //Lista de tipos de documentos que podem ter RecordIDAgenda
            HashSet<string> tiposRecibos = DadosAcesso.GetTiposDocs(new List<TipoDoc>
            {
                TipoDoc.FaturaRecibo,
                TipoDoc.Fatura
            });
            // Identificar os que não foram Processados
            List<GuidPedidos> lstGuids = GetListaGuidsSemDocumento(Ag, LinhasAgenda);
            WsFaturacaoDocumentosV2 wsDoc = new WsFaturacaoDocumentosV2(DadosAcesso);
            // Conjunto com todos IDS Guids
            List<GuidPedidos> listaIndices = new List<GuidPedidos>();
            listaIndices.AddRange(lstGuids);
            // LProcessados is the result for every agenda in the batch. When it is empty, each
            // pending guid of this agenda is cleared at once.
            if (LProcessados.Count == 0)
            {
                var guids = lstGuids.Select(x => x.Guid).Distinct().ToList();
                CorrigeListaGuidsSemDocumento(guids, LinhasAgenda);
            }
            else
            {
                // Filtrar as linhas pelos guids enviados
                var LGuids = lstGuids.Select(x => x.Guid).Distinct().ToList();
                // Only lines whose guid is among this agenda's pending guids are examined.
                var LAgs = LinhasAgenda.FindAll(x => LGuids.Contains(x.LinhaGuid));

                List<string> guidsCorrigir = new List<string>();
                // Obter os documentos criados
                List<DocumentosHistorico> LstDochist = new List<DocumentosHistorico>();
                List<LinhaAgenda> atualizarLinhas = new List<LinhaAgenda>();
                foreach (var Lag in LAgs)
                {
                    // A match needs the service's LinhaAgGuid to equal the line's guid, and the
                    // line to have no IDdoc and no IdDocNC. A line that already has an IDdoc never
                    // matches, so its guid goes into guidsCorrigir and is cleared.
                    var doc = LProcessados.Find(x => x.LinhaAgGuid == Lag.LinhaGuid && string.IsNullOrEmpty(Lag.IDdoc) && string.IsNullOrEmpty(Lag.IdDocNC));
                    if (doc == null)
                    {
                        // Caso o pedido da fatura retorne vazio ou o servidor esteja fora ou demore a criar o documento
                        // Para proximo update da agenda os documentos já foram criados
                        // Assim podemos apagar o Guid da agenda para ela poder ser Faturada
                        // Chama o método para acertar a lista de guids incorretos
                        guidsCorrigir.Add(Lag.LinhaGuid);
                        continue;
                    }
                    // Verifica se é esperado no programa este tipo de documento
                    if (!tiposRecibos.Contains(doc.TipoDoc)) continue;

                    // A document whose history record wasn't loaded is skipped, and its line keeps
                    // the guid.
                    if (!DcDocCli.ContainsKey(doc.IDdoc)) continue;
                    // Carrega o Documento e associa ao Id do doc
                    DocumentosHistorico docHis = DcDocCli[doc.IDdoc];
                    // Linking gives the line the service's IDdoc and a DescricaoDocumento taken
                    // from the history record. From then on the rest of this class treats the line
                    // as billed.
                    Lag.IDdoc = doc.IDdoc;
                    Lag.DescricaoDocumento = docHis.GetNomeDoc();
                    LstDochist.Add(docHis);
                    atualizarLinhas.Add(Lag);
                    resultado.Add(new ResultadosFaturacao("",
                        "",
                        true,
                        "Doc. recuperado com sucesso",
                        docHis.NomeEnt,
                        docHis.NIF,
                        docHis.GetNomeDoc(),
                        docHis.Iddoc,
                        docHis.TipoDoc,
                        docHis.NumDoc,
                        docHis.Serie,
                        docHis.Entidade,
                        docHis.TipoDoc));
                }

                // Lines in guidsCorrigir are cleared and saved by CorrigeListaGuidsSemDocumento
                // itself, so they don't also pass through atualizarLinhas.
                CorrigeListaGuidsSemDocumento(guidsCorrigir, LinhasAgenda);
                // After recovery, every line still holding a LinhaGuid but no IDdoc has its guid
                // cleared, unless the service reports a document made from it: lines skipped above
                // because their document type was not expected or their history record was not
                // loaded keep their guid, so they are not billed again.
                var ls = LinhasAgenda.FindAll(x => !string.IsNullOrEmpty(x.LinhaGuid) && string.IsNullOrEmpty(x.IDdoc) &&
                                                   !LProcessados.Exists(p => p.LinhaAgGuid == x.LinhaGuid && !string.IsNullOrEmpty(p.IDdoc)));
                foreach (var l in ls)
                {
                    l.LinhaGuid = "";
                    atualizarLinhas.Add(l);
                }
                // Linked and cleared lines are saved before the recovered documents are written
                // into the agenda.
                foreach (var lag in atualizarLinhas)
                {
                    SaveLinhaAgenda(lag, "RecuperarDocumentos");
                }

                if (LstDochist.Count > 0)
                {
                    FaturacaoService fService = new FaturacaoService();
                    // GravaDocumentoVendaNaAgenda is called once per entry in LstDochist. A
                    // document that several lines were linked to appears there once per line.
                    foreach (var dc in LstDochist)
                        fService.GravaDocumentoVendaNaAgenda(dc, Ag.ID, DadosAcesso, CnnIdent, Utilizador,
                                Ag.IdAluno);
                }
            }

            return resultado;
        }

        /// <summary>
        /// Remove todas linhas e agendas
        /// </summary>
        public void RemoveAllAgenda()
        {
            // Lines are deleted before agendas, so once both calls finish no line refers to a
            // removed agenda. Both deletes cover every row, with no filter.
            RemoveAllLinhaAgenda();
            DeleteAll<Agenda>();
        }

        /// <summary>
        /// Obtém as Linhas das Agendas pelo id da agenda
        /// </summary>
        /// <param name="idAgenda"></param>
        /// <returns></returns>
        public List<LinhaAgenda> GetLinhasAgendas(int idAgenda)
        {
            // Filtered on AgendaID; an agenda with no lines gives an empty list.
            return Get<LinhaAgenda>(ag => ag.AgendaID == idAgenda);
        }

        /// <summary>
        /// Obtém todas as linhas das agendas
        /// </summary>
        /// <returns></returns>
        public List<LinhaAgenda> GetLinhasAgendas()
        {
            return Get<LinhaAgenda>();
        }

        /// <summary>
        /// Obten dicionario com ids da Agenda e Linhas da Agenda
        /// </summary>
        /// <param name="DataInicio"></param>
        /// <param name="DataFim"></param>
        /// <returns></returns>
        public Dictionary<int, List<LinhaAgenda>> GetDicIdAgendaLinhasAgendaPeriodo(DateTime DataInicio, DateTime DataFim)
        {
            // Lines of the period are grouped by AgendaID. Agendas with no line in the period get
            // no key, so readers must check with ContainsKey.
            Dictionary<int, List<LinhaAgenda>> dcLinhas = new Dictionary<int, List<LinhaAgenda>>();
            List<LinhaAgenda> LstLinhas = GetLinhasAgendasPeriodo(DataInicio, DataFim);
            foreach (var li in LstLinhas)
            {
                if (!dcLinhas.ContainsKey(li.AgendaID)) dcLinhas.Add(li.AgendaID, new List<LinhaAgenda>());
                dcLinhas[li.AgendaID].Add(li);
            }

            return dcLinhas;
        }

        /// <summary>
        /// Obten dicionario com ids da Agenda e Linhas da Agenda
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<LinhaAgenda>> GetDicIdAgendaLinhasAgenda()
        {
            // Same grouping over every line of every agenda.
            Dictionary<int, List<LinhaAgenda>> dcLinhas = new Dictionary<int, List<LinhaAgenda>>();
            List<LinhaAgenda> LstLinhas = GetLinhasAgendas();
            foreach (var li in LstLinhas)
            {
                if (!dcLinhas.ContainsKey(li.AgendaID)) dcLinhas.Add(li.AgendaID, new List<LinhaAgenda>());
                dcLinhas[li.AgendaID].Add(li);
            }
            return dcLinhas;
        }

        /// <summary>
        /// Obten dicionario com ids da Agenda e Linhas da Agenda
        /// </summary>
        /// <param name="LstIdsAgendas"></param>
        /// <returns></returns>
        public Dictionary<int, List<LinhaAgenda>> GetDicIdAgendaLinhasAgenda(List<int> LstIdsAgendas)
        {
            Dictionary<int, List<LinhaAgenda>> dcLinhas = new Dictionary<int, List<LinhaAgenda>>();
            // An empty ID list returns an empty dictionary without a query. Agendas with no lines
            // again get no key.
            if (LstIdsAgendas.Count == 0) return dcLinhas;
            List<LinhaAgenda> LstLinhas = GetLinhasAgendas(LstIdsAgendas);
            foreach (var li in LstLinhas)
            {
                if (!dcLinhas.ContainsKey(li.AgendaID)) dcLinhas.Add(li.AgendaID, new List<LinhaAgenda>());
                dcLinhas[li.AgendaID].Add(li);
            }

            return dcLinhas;
        }

        /// <summary>
        /// Guarda ou altera uma linha da agenda
        /// </summary>
        /// <param name="p"></param>
        /// <param name="Utilizador"></param>
        /// <returns></returns>
        public LinhaAgenda SaveLinhaAgenda(LinhaAgenda p, string Utilizador)
        {
            // Unlike SaveAgenda, saving a line doesn't touch the agenda or its ConcurrencyToken.
            // Line edits alone are therefore not seen by VerificaSeHaAlteracoesPorOutroUtilizador.
            return base.Save(p, Utilizador);
        }

        /// <summary>
        /// Remove todas linhas da agenda
        /// </summary>
        public void RemoveAllLinhaAgenda()
        {
            // Deletes every LinhaAgenda row of every agenda.
            DeleteAll<LinhaAgenda>();
        }


        /// <summary>
        /// Gera as notas de credito que necessitam de ser processadas
        /// </summary>
        /// <param name="Ac"></param>
        /// <param name="DcPlanos"></param>
        /// <param name="DataDocumento"></param>
        /// <param name="DcIdDocEstado"></param>
        /// <param name="DcIdDoc"></param>
        /// <param name="Ag"></param>
        /// <param name="LinhasAgenda"></param>
        /// <param name="SerieDoc"></param>
        /// <param name="tipoDoc"></param>
        /// <returns></returns>
        public List<Documento> GeraNotasCreditoProcessar(AcessoServico Ac,
                Dictionary<int, PlanoPagamento> DcPlanos,
                DateTime DataDocumento, Dictionary<string, EstadoDocumento> DcIdDocEstado,
                Dictionary<string, DocumentoDeVenda> DcIdDoc,
                Agenda Ag, List<LinhaAgenda> LinhasAgenda, string SerieDoc,
                string tipoDoc)
        {
            // Obter as linhas da agenda com nota de crédito por emitir
            HashSet<string> tiposFaturas = Ac.GetTiposDocsFaturas();
            // Lines are loaded from the database only when null is passed.
            if (LinhasAgenda == null) LinhasAgenda = GetLinhasAgendas(Ag.ID);
            // A line qualifies for a credit note when all of these hold: NC is set, it has no
            // credit note yet (IdDocNC blank), it was billed (IDdoc set), ValorNC is above 0 and
            // not above Valor, and DcIdDocEstado has no entry for its invoice. Example: Valor 50
            // with ValorNC 10 qualifies; ValorNC 60 or 0 doesn't.
            var LAgendaSDoc = LinhasAgenda.FindAll(x => x.NC && string.IsNullOrWhiteSpace(x.IdDocNC)
                                                        && !string.IsNullOrWhiteSpace(x.IDdoc)
                                                        && x.ValorNC <= x.Valor &&
                                                        x.ValorNC > 0 && !DcIdDocEstado.ContainsKey(x.IDdoc));
            // Ordering by DescricaoDocumento sets the order in which credit notes and their lines
            // are built.
            LAgendaSDoc = LAgendaSDoc.OrderBy(x => x.DescricaoDocumento).ToList();
            List<Documento> DocsGerar = new List<Documento>();
            foreach (var Lag in LAgendaSDoc)
            {
                // Verifica o tipo de documento em questão
                if (!DcIdDoc.ContainsKey(Lag.IDdoc)) continue;
                var DocHis = DcIdDoc[Lag.IDdoc];
                if (!tiposFaturas.Contains(DocHis.TipoDoc)) continue;
                string Obs = "";
                if (DcPlanos.ContainsKey(Lag.IdPlano))
                {
                    PlanoPagamento Plano = DcPlanos[Lag.IdPlano];
                    // The line's plan can choose the series for this document type.
                    // EscolheSeriePlano receives the current SerieDoc and its result replaces it.
                    SerieDoc = Plano.EscolheSeriePlano(tipoDoc, SerieDoc);
                }

                string Contribuinte = DocHis.NIFEntidade;
                string NameEnt = DocHis.NomeEntidade;
                // Verifica se existe um documento ja na lista
                var Doc = DocsGerar.Find(x => x.Cliente.Nif == Contribuinte &&
                                              x.Serie == SerieDoc &&
                                              x.NumDocOriginal == Lag.IDdoc);
                if (Doc == null)
                {
                    Doc = new Documento();
                    Doc.AnoEconomico = Ag.AnoLetivo.ToString();
                    Doc.RefIdAgenda = Ag.ID;
                    Doc.Obs = Obs;
                    var DCliente = new DadosCliente();
                    DCliente.Nif = Contribuinte;
                    DCliente.Nome = NameEnt;
                    Doc.DataDoc = DataDocumento;
                    Doc.DataVencimento = DataDocumento;
                    Doc.LinhasDoc = new List<LinhasDocumento>();
                    Doc.TipoDocumento = tipoDoc;
                    Doc.Serie = SerieDoc;
                    // The credit-note line is built from the agenda line through
                    // ConvertLinhaDocumento. ValorNC becomes its value, and RefLinhaAgenda points
                    // back to the agenda line.
                    var LinDoc = Lag.ConvertLinhaDocumento(Lag.Referencia, false);
                    LinDoc.Valor = Lag.ValorNC;
                    LinDoc.Iva = Lag.Iva;
                    LinDoc.RefLinhaAgenda = Lag;
                    Doc.Cliente = DCliente;
                    Doc.NifResponsavel = "";
                    // Alterar o Valor para ficar em valor positivo
                    LinDoc.Valor = Math.Abs(LinDoc.Valor);
                    LinDoc.IDDoc = Lag.IDdoc;
                    Doc.LinhasDoc.Add(LinDoc);
                    Doc.TotalDocumento = Doc.LinhasDoc.Sum(x => x.Valor);
                    Doc.NumDocOriginal = Lag.IDdoc;
                    Doc.DescricaoDoc = DocHis.GetDescricaoDoc();


                    // A comment line naming the original document follows the first product line.
                    // Product lines for later agenda lines of the same invoice are appended after
                    // it.
                    var LinOB = new ExternalServices.Domain.LinhasDocumento();
                    LinOB.Descricao = "REF.Doc. " + Doc.DescricaoDoc;
                    LinOB.LinhaComentario = true;
                    Doc.LinhasDoc.Add(LinOB);

                    DocsGerar.Add(Doc);
                }
                else
                {
                    var LinDoc = Lag.ConvertLinhaDocumento(Lag.Referencia, false);
                    LinDoc.Valor = Lag.ValorNC;
                    LinDoc.Iva = Lag.Iva;
                    LinDoc.RefLinhaAgenda = Lag;
                    // Alterar o Valor para ficar em valor positivo
                    LinDoc.Valor = Math.Abs(LinDoc.Valor);
                    LinDoc.IDDoc = Lag.IDdoc;
                    Doc.LinhasDoc.Add(LinDoc);
                    // The total is recomputed over all LinhasDoc after each addition, the comment
                    // line included.
                    Doc.TotalDocumento = Doc.LinhasDoc.Sum(x => x.Valor);
                }
            }

            return DocsGerar;
        }


        /// <summary>
        /// Cria linhas da agenda a partir de um documento
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="CnnIdent"></param>
        /// <param name="DcIdDocLinhasDoc"></param>
        /// <param name="Agenda"></param>
        /// <param name="dadosAcesso"></param>
        /// <returns></returns>
        public List<LinhaAgenda> CriaLinhasDocumento(DocumentosHistorico Doc, string CnnIdent,
                Dictionary<string, List<LinhaPendentes>> DcIdDocLinhasDoc, Agenda Agenda,
                AcessoServico dadosAcesso)
        {
            // Only Fatura and FaturaRecibo documents can be turned into agenda lines; any other
            // type throws with the document's name.
            HashSet<string> tiposRecibos = dadosAcesso.GetTiposDocs(new List<TipoDoc>
            {
                TipoDoc.Fatura,
                TipoDoc.FaturaRecibo
            });
            if (!tiposRecibos.Contains(Doc.TipoDoc))
                throw new Exception("Doc. " + Doc.GetNomeDoc() +
                                    ". Só é possivel inserir registos do Tipo Fatura e Fatura recibo");
            List<LinhaAgenda> LinhasAgenda = new List<LinhaAgenda>();
            AgendaService Age = new AgendaService();
            // Verifica se não está na agenda para saber se pode ser carregado o documento
            DocumentosGeralService lService = new DocumentosGeralService();
            // The document must not already be in an agenda. If GetIdAgendaDoDocumento leads to an
            // existing agenda and some line already has this IDdoc, the method throws.
            int recId = lService.GetIdAgendaDoDocumento(Doc.Iddoc);
            Agenda ag = Age.GetAgenda(recId);
            if (ag != null)
            {
                var lins = Age.GetLinhasAgendasDocumento(Doc.Iddoc);
                if (lins.Count > 0)
                    throw new Exception("Este documento " + Doc.GetNomeDoc() + " já existe em agendas");
            }

            // A document missing from DcIdDocLinhasDoc, or present with no lines, throws the same
            // "não tem produtos" message.
            if (!DcIdDocLinhasDoc.ContainsKey(Doc.Iddoc))
                throw new Exception("Este documento " + Doc.GetNomeDoc() + " não tem produtos");
            var Linhas = DcIdDocLinhasDoc[Doc.Iddoc];
            if (Linhas.Count == 0)
                throw new Exception("Este documento " + Doc.GetNomeDoc() + " não tem produtos");

            // Encontrar os artigos das linhas do documento
            ArtigosServicos apiArtigos = new ArtigosServicos(CnnIdent);
            foreach (var li in Linhas)
            {
                // Linha sem referencia não pode ser inserida em agendas
                if (string.IsNullOrEmpty(li.Referencia)) continue;
                int idArt = 0;
                // The article is looked up by reference. When none is found, the line keeps
                // product ID 0 instead of failing.
                Artigos art = apiArtigos.Get(li.Referencia);
                if (art != null) idArt = art.Id;
                //Plano por defeito e sem responsavel
                LinhaAgenda linAg = new LinhaAgenda(0,
                    Agenda.ID,
                    0,
                    idArt,
                    li.Descricao,
                    li.Descricao,
                    li.Referencia,
                    0,
                    Doc.DataDoc,
                    li.TotalLinha,
                    0,
                    Doc.DataDoc,
                    0,
                    "",
                    li.TotalLinha,
                    1,
                    false,
                    0,
                    "",
                    new DateTime(1900, 1, 1),
                    false,
                    "",
                    "",
                    0,
                    false,
                    "",
                    "",
                    "",
                    Guid.NewGuid().ToString(),
                    "",
                    "",
                    0,
                    false);
                // Each line gets plan 0, responsible 0, the document date as billing date,
                // TotalLinha as value, Iva 0 and no credit or debit note, and AplicaDocumento(Doc)
                // is then called on it. Lines are returned unsaved. A document whose lines all
                // lack a reference yields an empty list without an exception.
                linAg.AplicaDocumento(Doc);
                LinhasAgenda.Add(linAg);
            }

            return LinhasAgenda;
        }

        /// <summary>
        /// Método que Valida se as linhas da agenda e realiza mensagem para Serviço Front-end
        /// </summary>
        /// <param name="LinhasAgenda"></param>
        /// <param name="CnnIdent"></param>
        /// <returns></returns>
        public List<string> ValidaProdutosRepetidos(List<LinhaAgenda> LinhasAgenda, string CnnIdent)
        {
            // Builds messages about duplicated unbilled lines in the agendas that LinhasAgenda
            // touches. Any exception, from SQL or elsewhere, is swallowed, and the messages built
            // so far are returned.
            List<string> msg = new List<string>();
            try
            {
                var hashIdsAgendaAnalisar = new HashSet<int>();
                List<int> LstIdsAgendas = LinhasAgenda.Select(x => x.AgendaID).Distinct().ToList();
                if (LstIdsAgendas.Count == 0) return msg;
                // Groups the unbilled lines (IdDoc null or empty) of those agendas by agenda,
                // plan, billing date, product, description, student and responsible, keeping
                // groups with more than one row. The student's name comes from the join, and
                // Utils.BuildIN formats the ID list into the SQL text.
                string select = @"SELECT COUNT(FATURACAO_LinhaAgenda.Id) AS N, 
                AgendaID,IdPlano,DataFaturacaoEsperada,IdProduto,Descricao,IdAluno,NOME,IdResponsavel 
                FROM FATURACAO_LinhaAgenda
                INNER JOIN FATURACAO_Agenda ON FATURACAO_Agenda.ID=FATURACAO_LinhaAgenda.AgendaID
                INNER JOIN I_IdentAluno ON I_IdentAluno.PK_IdentAluno=IdAluno
                WHERE ISNULL(IdDoc,'')='' 
                AND AgendaID IN {0}
                GROUP BY AgendaID,IdPlano,DataFaturacaoEsperada,IdProduto,Descricao,IdAluno,NOME,IdResponsavel
                HAVING COUNT(FATURACAO_LinhaAgenda.Id)>1";
                select = string.Format(select, Utils.BuildIN(LstIdsAgendas));
                DataTable listTable = SQL.Q(CnnIdent, select);
                if (listTable.Rows.Count == 0) return msg;
                hashIdsAgendaAnalisar.UnionWith(listTable.ColumnAsList<int>("AgendaID").Distinct());
                // Only agendas that appear in the query result are examined further.
                var lagendaAnalisar = LinhasAgenda.FindAll(x => hashIdsAgendaAnalisar.Contains(x.AgendaID));
                foreach (DataRow dataRow in listTable.Rows)
                {
                    int count = dataRow.Try("N", 0);
                    if (count <= 1) continue;
                    int idAgenda = dataRow.Try("AgendaID", 0);
                    if (idAgenda == 0) continue;
                    DateTime dataFaturacaoEsperada = dataRow.Try("DataFaturacaoEsperada", new DateTime(1900, 1, 1));
                    int idProd = dataRow.Try("IdProduto", 0);
                    int idPlano = dataRow.Try("IdPlano", 0);
                    var idResp = dataRow.Try("IdResponsavel", 0);
                    // A group is reported only when the caller's list holds a line with the same
                    // agenda, plan, product, billing date and responsible; description is grouped
                    // on but not compared here. Example: agenda 7 holds three unbilled lines of
                    // product 12, plan 3, one date, responsible 0 and one description. The query
                    // returns N = 3, and if LinhasAgenda contains such a line, the message reports
                    // (3).
                    bool exists = lagendaAnalisar.Exists(x => x.AgendaID == idAgenda && x.IdPlano == idPlano
                                                                                 && x.IdProduto ==
                                                                                 idProd && x.DataFaturacaoEsperada == dataFaturacaoEsperada &&
                                                                                 x.IdResponsavel == idResp);
                    if (!exists) continue;
                    string desc = dataRow.Try("Descricao", "");
                    string nome = dataRow.Try("NOME", "");
                    string e = $"Para o Aluno {nome} existem ({count}) produtos iguais para a mesma data ({dataFaturacaoEsperada.ToString("dd-MM-yyyy")}) com a descrição {desc}";
                    msg.Add(e);
                }
            }
            catch (Exception)
            {
                //no-op
            }

            return msg;
        }

        /// <summary>
        /// Devolve uma lista com o ids dos documentos de
        /// </summary>
        /// <param name="IdRec"></param>
        /// <returns></returns>
        public List<string> GetIdsDocumentoDoRecibo(string IdRec)
        {
            DocumentosLiquidacaoService recibosService = new DocumentosLiquidacaoService();
            List<LinhaDocumentoDeLiquidacao> lstLinhasDoRecibo = recibosService.GetLinhasDocumento(IdRec);
            // Returns the distinct original-document IDs referenced by the receipt's lines; a
            // receipt with no lines gives an empty list.
            return lstLinhasDoRecibo.Select(x => x.IdDocOrig).Distinct().ToList();
        }

        /// <summary>
        /// Dado um documento obtem as Linhas associadas
        /// </summary>
        /// <param name="IdDoc"></param>
        /// <returns></returns>
        public List<LinhaAgenda> GetLinhasAgendasDocumento(string IdDoc)
        {
            return Get<LinhaAgenda>(ag => ag.IDdoc == IdDoc);
        }

        /// <summary>
        /// Obtem as linhas da agenda para fazer a Faturação
        /// </summary>
        /// <param name="idAluno"></param>
        /// <param name="inicio"></param>
        /// <param name="fim"></param>
        /// <returns></returns>
        public List<LinhaAgenda> GetLinhasAgendasParaFaturar(int idAluno, DateTime inicio,
                DateTime fim)
        {
            var dict = GetDicIdAlunoLinhasAgendasParaFaturar(new List<int>
             {
                 idAluno
             }, inicio, fim);
            // A student with no agenda has no key and gets an empty list.
            if (!dict.ContainsKey(idAluno)) return new List<LinhaAgenda>();
            return dict[idAluno];
        }

        /// <summary>
        /// Obtem as linhas da agenda para fazer a Faturação
        /// </summary>
        /// <param name="idsAluno"></param>
        /// <param name="inicio"></param>
        /// <param name="fim"></param>
        /// <returns></returns>
        public Dictionary<int, List<LinhaAgenda>> GetDicIdAlunoLinhasAgendasParaFaturar(List<int> idsAluno, DateTime inicio,
                DateTime fim)
        {
            Dictionary<int, List<LinhaAgenda>> dic = new Dictionary<int, List<LinhaAgenda>>();
            if (idsAluno.Count == 0) return dic;
            // The two empty checks avoid the line query when there are no students or no agendas
            // for them.
            List<Agenda> lstAgendas = GetAgendasLstIdsAlunos(idsAluno);
            if (lstAgendas.Count == 0) return dic;
            List<int> idsAgs = lstAgendas.Select(x => x.ID).Distinct().ToList();
            var lstLinhas = GetLinhasAgendasParaFaturar(idsAgs, inicio, fim);
            // Lines reach students through their agenda. A student with agendas in several years
            // gets all those lines merged into one list, and one with agendas but no lines gets an
            // empty list. Assigned lines are removed from lstLinhas, so later searches scan fewer
            // items.
            foreach (var ag in lstAgendas)
            {
                if (!dic.ContainsKey(ag.IdAluno))
                {
                    dic.Add(ag.IdAluno, new List<LinhaAgenda>());
                }

                var cache = lstLinhas.FindAll(x => x.AgendaID == ag.ID);
                if (cache.Count > 0)
                {
                    dic[ag.IdAluno].AddRange(cache);
                    foreach (var c in cache) lstLinhas.Remove(c);
                }
            }

            return dic;
        }
        /// <summary>
        /// Obtem o Dicionario com o IdDoc e o Responsavel que deve ser enviado o email
        /// </summary>
        /// <param name="lstIdsDocs"></param>
        /// <param name="tipoDoc"></param>
        /// <param name="acesso"></param>
        /// <returns></returns>
        private Dictionary<string, Responsavel> GetDicIdDocResponsaveisParaEnvioEmail(
            List<string> lstIdsDocs, TipoDoc tipoDoc, AcessoServico acesso)
        {
            // Maps document IDs of one type to the responsible to email. The connection is opened
            // only to read its connection string.
            Dictionary<string, Responsavel> dcResp = new Dictionary<string, Responsavel>();
            if (lstIdsDocs.Count == 0) return dcResp;
            using (var db = DBFactory.Open())
            {
                // GetDocsResponsaveisAlunos supplies document-to-responsible rows. Rows without a
                // responsible (IdResponsavel not above 0) are left out before the responsibles are
                // loaded in one batch.
                List<DocumentosEmail> lstDocsEmail = GetDocsResponsaveisAlunos(lstIdsDocs, tipoDoc, acesso);
                if (lstDocsEmail.Count == 0) return dcResp;
                ResponsaveisFinanceiros apiResp = new ResponsaveisFinanceiros(db.ConnectionString);
                var lstDocsResp = lstDocsEmail.FindAll(x => x.IdResponsavel > 0);
                var lstIds = lstDocsResp.Select(x => x.IdResponsavel).Distinct().ToList();
                var dc = apiResp.GetDc(lstIds);
                foreach (var doc in lstDocsResp)
                {
                    if (string.IsNullOrEmpty(doc.IDdoc)) continue;
                    if (doc.IdResponsavel > 0 && dc.ContainsKey(doc.IdResponsavel))
                    {
                        var resp = dc[doc.IdResponsavel];
                        // The first active responsible found for a document wins. An inactive one
                        // is skipped without blocking a later active one for the same document.
                        if (!dcResp.ContainsKey(doc.IDdoc))
                        {
                            if (!resp.Inativo) dcResp.Add(doc.IDdoc, resp);
                        }
                    }
                }

                return dcResp;
            }
        }

        /// <summary>
        /// Obtem o Dicionario com o IdDoc e o Responsavel que deve ser enviado o email
        /// </summary>
        /// <param name="lstIdsDocs"></param>
        /// <param name="acesso"></param>
        /// <returns></returns>
        public Dictionary<string, Responsavel> GetDicIdDocResponsaveisParaEnvioEmail(
            List<string> lstIdsDocs, AcessoServico acesso)
        {
            Dictionary<string, Responsavel> dcResp = new Dictionary<string, Responsavel>();
            if (lstIdsDocs.Count == 0) return dcResp;
            // Types are tried in this order: Fatura, Recibo, NotaCredito, NotaDebito, and an
            // earlier type's responsible is never replaced. Each later query covers the full ID
            // list but only fills documents still missing. The early return needs the number of
            // mapped documents to equal lstIdsDocs.Count, so repeated IDs in the input make every
            // type be queried. Example: 3 IDs, 2 found as invoices; receipts are queried, and if
            // the third turns up there, the credit and debit note queries are skipped.
            dcResp = GetDicIdDocResponsaveisParaEnvioEmail(lstIdsDocs, TipoDoc.Fatura, acesso);
            if (dcResp.Count == lstIdsDocs.Count) return dcResp;
            var dcResp2 = GetDicIdDocResponsaveisParaEnvioEmail(lstIdsDocs, TipoDoc.Recibo, acesso);
            foreach (var kv in dcResp2.Keys)
            {
                var id = kv;
                if (!dcResp.ContainsKey(id)) dcResp.Add(id, dcResp2[id]);
            }
            if (dcResp.Count == lstIdsDocs.Count) return dcResp;

            dcResp2 = GetDicIdDocResponsaveisParaEnvioEmail(lstIdsDocs, TipoDoc.NotaCredito, acesso);
            foreach (var kv in dcResp2.Keys)
            {
                var id = kv;
                if (!dcResp.ContainsKey(id)) dcResp.Add(id, dcResp2[id]);
            }

            if (dcResp.Count == lstIdsDocs.Count) return dcResp;

            dcResp2 = GetDicIdDocResponsaveisParaEnvioEmail(
                lstIdsDocs, TipoDoc.NotaDebito, acesso);
            foreach (var kv in dcResp2.Keys)
            {
                var id = kv;
                if (!dcResp.ContainsKey(id)) dcResp.Add(id, dcResp2[id]);
            }

            return dcResp;
        }


        /// <summary>
        /// Obtem os pendentes por responsavel financeiro
        /// </summary>
        /// <param name="lstDocs"></param>
        /// <param name="acesso"></param>
        /// <returns></returns>
        public Dictionary<int, ResponsavelDocumentoPendente> GetPendentesPorResponsavelFinanceiro(
            List<DocumentosPendentes> lstDocs, AcessoServico acesso)
        {
            Dictionary<int, ResponsavelDocumentoPendente> lstRetorno =
                    new Dictionary<int, ResponsavelDocumentoPendente>();
            if (lstDocs.Count == 0) return lstRetorno;
            Dictionary<string, DocumentosPendentes> dcDocumentosPendentes =
                    new Dictionary<string, DocumentosPendentes>();
            // Pending documents are keyed by IdDoc; when an IdDoc repeats, the last one wins.
            foreach (var doc in lstDocs.Distinct())
            {
                dcDocumentosPendentes[doc.IdDoc] = doc;
            }
            List<string> lstIdsDocs = lstDocs.Select(x => x.IdDoc).ToList();
            // Responsible links are collected for four document types. Only rows with a
            // responsible, a student and a document ID are kept.
            var lstDocsResp = GetDocsResponsaveisAlunos(lstIdsDocs, TipoDoc.Fatura, acesso);
            lstDocsResp.AddRange(GetDocsResponsaveisAlunos(lstIdsDocs, TipoDoc.NotaCredito,
                    acesso));
            lstDocsResp.AddRange(GetDocsResponsaveisAlunos(lstIdsDocs, TipoDoc.Recibo, acesso));
            lstDocsResp.AddRange(GetDocsResponsaveisAlunos(lstIdsDocs, TipoDoc.FaturaAdiantamento, acesso));
            lstDocsResp = lstDocsResp.FindAll(x =>
                                                x.IdResponsavel > 0 && x.IdAluno > 0 &&
                                                !string.IsNullOrEmpty(x.IDdoc));
            if (lstDocsResp.Count == 0) return lstRetorno;
            ResponsaveisFinanceiros apiResp = new ResponsaveisFinanceiros(BaseService.DBFactory.ConnectionString);
            var cacheDocs = lstDocsResp.FindAll(x => x.IdResponsavel > 0);
            List<int> idsResponsaveis = cacheDocs.Select(x => x.IdResponsavel).Distinct().ToList();
            var dc = apiResp.GetDc(idsResponsaveis);
            // If no responsibles are found, or no student IDs remain, an empty dictionary is
            // returned.
            if (dc.Count == 0) return lstRetorno;
            List<int> idsAlunos = lstDocsResp.Select(x => x.IdAluno).Distinct().ToList();
            if (idsAlunos.Count == 0) return lstRetorno;
            // Student IDs are split by Utils.GetSplittedList with 2000, and each part's IN list
            // goes into its own query.
            List<List<int>> idsAlunosSplit = Utils.GetSplittedList(idsAlunos, 2000);
            Dictionary<int, DadosAluno> dcAlunos = new Dictionary<int, DadosAluno>();
            foreach (var split in idsAlunosSplit)
            {
                string selectAlunos =
                        $"SELECT PK_IdentAluno, NOME, NumeroProcesso FROM I_IdentAluno WHERE PK_IdentAluno IN {Utils.BuildIN(split)}";
                DataTable dadosAlunos = SQL.Q(BaseService.DBFactory.ConnectionString, selectAlunos);
                foreach (DataRow row in dadosAlunos.Rows)
                {
                    int id = row.Try("PK_IdentAluno", 0);
                    string nomeAluno = row.Try("NOME", "");
                    int numProcesso = row.Try("NumeroProcesso", 0);
                    dcAlunos[id] = new DadosAluno(id, nomeAluno, "", "", "",
                        "", "", numProcesso, "", "", "");
                }
            }

            foreach (var cac in lstDocsResp)
            {
                // Caso não exista no dicionario aluno-nome salta
                if (!dcAlunos.ContainsKey(cac.IdAluno)) continue;
                // Caso não exista no dicionario Id ResponsavelF- Doc. salta
                if (!dc.ContainsKey(cac.IdResponsavel)) continue;
                // A responsible gets an entry as soon as one of its rows passes the student and
                // responsible checks, even when that row's document isn't in lstDocs. Responsibles
                // can therefore appear with an empty list.
                var resp = dc[cac.IdResponsavel];
                // Se o id do responsavel é diferente de null - preenche o pendente por entidade
                if (!lstRetorno.ContainsKey(resp.Id))
                {
                    lstRetorno.Add(resp.Id, new ResponsavelDocumentoPendente(resp,
                        new List<ResponsavelDocumentoPendente.AlunoDocsPendentes>()));
                }

                if (!dcDocumentosPendentes.ContainsKey(cac.IDdoc)) continue;
                // Se o id do responsável excistir no dicionário preenche o aluno-doc
                var da = dcAlunos[cac.IdAluno];
                DocumentosPendentes doc = dcDocumentosPendentes[cac.IDdoc];
                // One entry is added per row that passed. The same document can appear more than
                // once if it came back from more than one of the four queries.
                lstRetorno[resp.Id].ListaAlunosDoc.Add(
                        new ResponsavelDocumentoPendente.AlunoDocsPendentes(
                        da.IdAluno, da.Nome, da.NumProcesso, doc));
            }

            return lstRetorno;
        }


        /// <summary>
        /// Obtem os pendentes dos pendentes em débito
        /// </summary>
        /// <param name="lstDocsSel"></param>
        /// <param name="lstDocsAll"></param>
        /// <returns></returns>
        public Dictionary<int, PendestesPorFamilia> GetPendentesPorFamilia(List<DocumentosPendentes> lstDocsSel, List<DocumentosPendentes> lstDocsAll)
        {
            // cada familia (aluno) vai ao dicionario e obtem o single record
            Dictionary<int, PendestesPorFamilia> dcRetorno = new Dictionary<int, PendestesPorFamilia>();

            // For each selected pending document whose NIF belongs to a student, builds a family
            // entry keyed by that student. While the entry has no documents, it pulls in all
            // pending documents of the student's siblings found in lstDocsAll, along with their
            // responsibles' emails.
            if (lstDocsAll.Count == 0) return dcRetorno;
            // Only NIFs accepted by Utils.IsNumeric are used. They are converted to int for the IN
            // list, so students are found by NFiscal among the numeric NIFs of all pending
            // documents.
            var lstIds = lstDocsAll
                         .FindAll(x => Utils.IsNumeric(x.Nif))
                         .Select(x => Convert.ToInt32(x.Nif)).Distinct().ToList();
            if (lstIds.Count == 0) return dcRetorno;
            // Guarda os contribuintes dos Alunos, UMA Doc-UM aluno
            List<List<int>> LstNifsSplit = Utils.GetSplittedList(lstIds, 2000);
            // nif, dados aluno
            Dictionary<string, DadosAluno> dcDocAluno = new Dictionary<string, DadosAluno>();
            Dictionary<int, DadosAluno> dcAlunoData = new Dictionary<int, DadosAluno>();
            // Para cada bloco de alunos
            foreach (var ids in LstNifsSplit)
            {
                // Obter os alunos para identificar as próximas entidades
                string selectAlunos =
                        $"SELECT PK_IdentAluno, NOME, NumeroProcesso, NFiscal FROM I_IdentAluno WHERE NFiscal IN {Utils.BuildIN(ids)}";
                DataTable dadosAlunos = SQL.Q(BaseService.DBFactory.ConnectionString, selectAlunos);
                foreach (DataRow row in dadosAlunos.Rows)
                {
                    int id = row.Try("PK_IdentAluno", 0);
                    string nomeAluno = row.Try("NOME", "");
                    int numProcesso = row.Try("NumeroProcesso", 0);
                    string contribuinte = row.Try("NFiscal", "");
                    var dcAluno = new DadosAluno(id, nomeAluno, "", "", "",
                        "", contribuinte, numProcesso, "", "", "");
                    // Students are indexed by NFiscal, to match a document's Nif, and by ID, for
                    // siblings. A later row with the same NFiscal replaces an earlier one.
                    dcDocAluno[contribuinte] = dcAluno;
                    dcAlunoData[id] = dcAluno;
                }
            }

            // Identificar os irmãos para depois se encontrarem documentos com os contribuintes deles serem
            // associados ao aluno do documento que está em pendente
            Dictionary<int, List<DadosAluno>> dcAlunoIrmao = new Dictionary<int, List<DadosAluno>>();
            // Sibling pairs come from the family table, where the relationship description is
            // Irmão or Irmã and DeletedOn is null. All such pairs are read, not only those of the
            // loaded students.
            string selectIrmaos =
                    "SELECT fk_aluno,fk_alunoRelacionado FROM I_FamiliaAluno INNER JOIN u_parentesco ON pk_parentesco=fk_parentesco WHERE u_parentesco.descricao IN('Irmão','Irmã') AND I_FamiliaAluno.DeletedOn IS NULL ";
            DataTable dadosIrmaos =
                    SQL.Q(BaseService.DBFactory.ConnectionString, selectIrmaos);
            foreach (DataRow row in dadosIrmaos.Rows)
            {
                int id = row.Try("fk_aluno", 0);
                int idIrmao = row.Try("fk_alunoRelacionado", 0);
                // Every fk_aluno gets a key, but a sibling is added to its list only when already
                // loaded, that is, when its NIF was among the pending documents.
                if (!dcAlunoIrmao.ContainsKey(id)) dcAlunoIrmao.Add(id, new List<DadosAluno>());
                if (!dcAlunoData.ContainsKey(idIrmao)) continue;
                var aluno = dcAlunoData[idIrmao];
                dcAlunoIrmao[id].Add(aluno);
            }
            // Obtem os Emails e entidades dos Alunos/irmãos
            ResponsaveisFinanceiros apiResp = new ResponsaveisFinanceiros(BaseService.DBFactory.ConnectionString);
            // Retorna os Responsaveis de cada aluno List<int> -> List<Responsavel>
            Dictionary<int, List<Responsavel>> dcIdAlunoEntidades = apiResp.GetDcIdAlunoResponsaveis(dcAlunoData.Keys.ToList());
            Dictionary<int, List<DocumentosPendentes>> dcDocsPendentePorAluno =
                    new Dictionary<int, List<DocumentosPendentes>>();
            // Adiciona temporariamente os doc-pendentes dos alunos
            foreach (var pen in lstDocsAll)
            {
                // All pending documents, not only the selected ones, are grouped by the student
                // whose NFiscal equals the document's Nif. Documents with any other NIF are
                // ignored.
                var contribuinte = pen.Nif;
                if (!dcDocAluno.ContainsKey(contribuinte)) continue;
                var dadoAluno = dcDocAluno[contribuinte];
                if (!dcDocsPendentePorAluno.ContainsKey(dadoAluno.IdAluno))
                    dcDocsPendentePorAluno.Add(dadoAluno.IdAluno, new List<DocumentosPendentes>());
                dcDocsPendentePorAluno[dadoAluno.IdAluno].Add(pen);
            }

            // Obter os emails dos respectivos Alunos e respetivas entidades
            // Percorrer os Documentos Selecionados e Pesquisar para cada um a familia
            HashSet<int> hashAlunosExistentes = new HashSet<int>();
            foreach (var pen in lstDocsSel)
            {
                var contribuinte = pen.Nif;
                // Caso o contribuinte do documento seja de um aluno 
                // Saltar se já foi inserido para não repetir
                if (!dcDocAluno.ContainsKey(contribuinte)) continue;
                var dadoAluno = dcDocAluno[contribuinte];
                // A student already pulled in as someone's sibling is skipped, so its documents
                // aren't reported under two families. The student itself isn't added to this set,
                // so a second selected document of the same student gets past this check.
                if (hashAlunosExistentes.Contains(dadoAluno.IdAluno)) continue;
                // Obter os Emails do Aluno
                HashSet<string> entidadesUnicas = new HashSet<string>();
                if (dcIdAlunoEntidades.ContainsKey(dadoAluno.IdAluno))
                {
                    var enti = dcIdAlunoEntidades[dadoAluno.IdAluno];
                    // entidadesUnicas starts from this student's responsibles' emails and grows
                    // with the siblings' emails below; duplicates collapse in the HashSet.
                    entidadesUnicas = new HashSet<string>(enti.Select(x => x.Email));
                }

                if (!dcRetorno.ContainsKey(dadoAluno.IdAluno))
                {
                    dcRetorno.Add(dadoAluno.IdAluno, new PendestesPorFamilia(dadoAluno.IdAluno, dadoAluno.Nome, dadoAluno.NumProcesso,
                            new List<PendestesPorFamilia.IrmaoDocsPendentes>(), entidadesUnicas.ToList()));
                }

                // Caso não encontre documentos no aluno vai aos irmãos
                if (dcRetorno[dadoAluno.IdAluno].ListaAlunosDoc.Count == 0)
                {
                    // se o aluno não tem irmãos salta
                    if (!dcAlunoIrmao.ContainsKey(dadoAluno.IdAluno)) continue;
                    // Siblings are pulled in only while the student's list is still empty. Each
                    // sibling with pending documents contributes all of them and is marked in
                    // hashAlunosExistentes.
                    var lstAlunos = dcAlunoIrmao[dadoAluno.IdAluno];
                    foreach (var irmao in lstAlunos)
                    {
                        if (!dcDocsPendentePorAluno.ContainsKey(irmao.IdAluno)) continue;
                        // Se o array de documentos do irmaõ é maior que 0 preenche os emails e regista as informações do array de documentos
                        var lDoc = dcDocsPendentePorAluno[irmao.IdAluno];
                        if (dcIdAlunoEntidades.ContainsKey(irmao.IdAluno))
                        {
                            var enti = dcIdAlunoEntidades[irmao.IdAluno];
                            entidadesUnicas.UnionWith(enti.Select(x => x.Email));
                        }

                        foreach (var doc in lDoc)

                            dcRetorno[dadoAluno.IdAluno].ListaAlunosDoc.Add(
                                    new PendestesPorFamilia.IrmaoDocsPendentes(irmao.IdAluno, irmao.Nome, irmao.NumProcesso, doc));
                        hashAlunosExistentes.Add(irmao.IdAluno);
                    }
                }

                // Caso tenha documentos ou não adiciona sempre no index 0 os dados do aluno e do pendente selecionado
                dcRetorno[dadoAluno.IdAluno].ListaAlunosDoc.Insert(0, new PendestesPorFamilia.IrmaoDocsPendentes(dadoAluno.IdAluno, dadoAluno.Nome, dadoAluno.NumProcesso, pen));
                dcRetorno[dadoAluno.IdAluno].LstEmails = entidadesUnicas.ToList();
            }

            return dcRetorno;
        }

        /// <summary>
        /// Metodo Para apagar produtos da agenda
        /// </summary>
        /// <param name="anoLetivo"></param>
        /// <param name="idProd"></param>
        /// <param name="referencia"></param>
        /// <param name="nomeProd"></param>
        /// <param name="descricaoProd"></param>
        public void ApagaProdutosAgenda(int anoLetivo, int idProd, string referencia, string nomeProd, string descricaoProd)
        {
            // Deletes, for one school year across all agendas, the unbilled manual lines (iddoc
            // null or empty, plan 0) that match the description, reference, product ID and product
            // name exactly. Values are passed as SQL parameters. Plan lines and billed lines are
            // left in place.
            string delete = @"DELETE FROM FATURACAO_LinhaAgenda FROM FATURACAO_Agenda INNER JOIN FATURACAO_LinhaAgenda ON FATURACAO_Agenda.ID=FATURACAO_LinhaAgenda.AgendaID WHERE descricao=@descricao AND referencia=@referencia AND idProduto=@idProd AND NomeProd=@nomeProd AND AnoLetivo=@anoLetivo AND ISNULL(iddoc,'')='' AND idplano=0";
            SQL.X(BaseService.DBFactory.ConnectionString, delete,
                    SQL.Parameter("descricao", descricaoProd), SQL.Parameter("referencia", referencia), SQL.Parameter("anoLetivo", anoLetivo), SQL.Parameter("idProd", idProd),
                    SQL.Parameter("nomeProd", nomeProd));
        }

        /// <summary>
        /// Faturação Eletronica Documentos Email
        /// </summary>
        public class DocumentosEmail
        {
            /// <summary>
            /// Row shape for the document-to-responsible lookups. The constructor starts Email and
            /// IDdoc as empty strings rather than null.
            /// </summary>
            public int IdResponsavel { get; set; }
            public string IDdoc { get; set; }
            public int AgendaID { get; set; }
            public string Email { get; set; }
            public int IdAluno { get; set; }

            public DocumentosEmail()
            {
                Email = "";
                IDdoc = "";
            }
        }

        public class Resp
        {
            public bool OK { get; set; }
            public string Msg { get; set; }
        }
    }
}
