/*
 * Manages the financial guardians (Responsavel) of students: saving, querying, cloning and
 * deleting them through a SisoDb session. It also compares them against the father, mother and
 * guardian data held in the i_identAluno and d_EncarregadoEducacao tables, which are read with raw
 * SQL over CnnStr. GravaEmailResponsaveis copies changed contact data from those tables into the
 * matching records and logs each change. VerificaAlteracaoResponsaveis only detects a difference
 * and registers a notification to the current user. Both use CheckDadosDiferentes's rule, which
 * treats email as authoritative and every other field only when the source value is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE;
using SisoDb;
using SisoDb.Querying;
using Faturacao.Helpers;
using System.Data.SqlClient;
using System.Data;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using Faturacao.Logs;
using Faturacao.Services;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.API.V1
{
    public partial class ResponsaveisFinanceiros : API
    {
        /// <summary>
        /// Connection identifier used for the raw SQL queries against the student and guardian
        /// tables; SisoDb work goes through DAL.DB instead.
        /// </summary>
        private string CnnStr;
        public ResponsaveisFinanceiros(string identCnn)
            : base(identCnn)
        {
            // The same identifier is also handed to the base API, so both access paths point at
            // one database.
            this.CnnStr = identCnn;
        }

        #region CommandQuery Methods
        /// <summary>
        /// Grava Responsavel
        /// </summary>
        /// <param name="Resp"></param>
        /// <returns>Id do Responsável</returns>
        public int Save(Responsavel Resp, string UtilizadorLog)
        {
            // Exists decides between update and insert by Id alone, so a record whose Id is not
            // stored is inserted even if a guardian with the same NIF already exists.
            using (var db = DAL.DB.GetSession())
            {
                if (db.Exists<Responsavel>(Resp.Id))
                {
                    // Only the modification stamp changes on update; the creation fields keep
                    // whatever the caller's object carries.
                    Resp.ModifiedOn = DateTime.Now;
                    Resp.ModifiedBy = UtilizadorLog;

                    db.Update(Resp);
                }
                else
                {
                    // A new record gets identical creation and modification timestamps from a
                    // single DateTime.Now read.
                    Resp.CreatedOn = DateTime.Now;
                    Resp.CreatetBy = UtilizadorLog;
                    Resp.ModifiedOn = Resp.CreatedOn;
                    Resp.ModifiedBy = UtilizadorLog;

                    db.Insert(Resp);
                }

                // Returns the Id as it stands on the object after the write, for both the update
                // and the insert path.
                return Resp.Id;
            }
        }

        #endregion

        #region Queries Methods

        public List<Responsavel> Get()
        {
            using (var db = DAL.DB.GetSession())
            {
                // Loads every guardian of every student; callers filter in memory.
                return db.Query<Responsavel>().ToList();
            }
        }
        public Dictionary<int, Responsavel> GetDc()
        {
            using (var db = DAL.DB.GetSession())
            {
                // Same full load as Get(), keyed by the record Id.
                return db.Query<Responsavel>().ToList().ToDictionary(x => x.Id);
            }
        }

        public Dictionary<string, Responsavel> GetDcNifResp()
        {
            Dictionary<string, Responsavel> dc = new Dictionary<string, Responsavel>();
            List<Responsavel> lst = this.Get();
            foreach (Responsavel r in lst)
            {
                // A NIF can appear once per student, so the same person may exist several times;
                // only the first record met for each NIF is kept and the rest are dropped.
                if (!dc.ContainsKey(r.Nif)) dc.Add(r.Nif, r);
            }
            return dc;
        }
        

        public double GetTotalContribuicaoResponsaveis(int IdAluno)
        {
            List<Responsavel> lstResponsaveis = GetResponsaveisAluno(IdAluno);
            // Sums the percentage field over the student's guardians; with no guardians the sum is
            // 0.
            return lstResponsaveis.Sum(x => x.ContribuicaoPerc);
        }

        public bool TotalContribuicaoResponsaveisValido(int IdAluno, ref double Diferenca)
        {

            //O Responsável financeiro pode não ter a percentagem de contribuição associada
            double TotalContribuicao = GetTotalContribuicaoResponsaveis(IdAluno);
            // Distance from 100 regardless of sign, e.g. shares 60 and 30 give a total of 90 and
            // Diferenca 10; shares 70 and 50 give 120 and also 10.
            Diferenca = Math.Abs(100 - TotalContribuicao);

            // A total of exactly 0 is accepted as "no percentages set", so it returns true even
            // though Diferenca is 100; any other total must be exactly 100.
            if (TotalContribuicao != 100 && TotalContribuicao != 0)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region TransactionBlock Methods

        public void SaveAll(List<Responsavel> LstResp, string UtilizadorLog)
        {
            // Each Save opens its own session, so items saved before a throwing item stay saved.
            foreach (Responsavel r in LstResp) this.Save(r, UtilizadorLog);
        }

        public Responsavel Get(int IdResponsavel)
        {
            using (var db = DAL.DB.GetSession())
            {
                // Looks up a single guardian by primary key.
                return db.GetById<Responsavel>(IdResponsavel);
            }
        }

        public List<Responsavel> GetResponsaveisAluno(int IdAluno)
        {
            using (var db = DAL.DB.GetSession())
            {
                // Includes inactive guardians; callers such as VerificaAlteracaoResponsaveis
                // filter on Inativo themselves.
                return db.Query<Responsavel>().Where(x => x.IdAluno == IdAluno).ToList();
            }
        }

        public void Delete(int IdResponsavel)
        {
            using (var db = DAL.DB.GetSession())
            {
                // Deletes by Id without checking PodeApagar; callers must do that first.
                db.DeleteById<Responsavel>(IdResponsavel);
            }
        }
        public void Delete(Responsavel Resp)
        {
            using (var db = DAL.DB.GetSession())
            {
                // Only the Id of the passed object is used.
                db.DeleteById<Responsavel>(Resp.Id);
            }
        }

        public bool ExisteResponsavelAluno(int IdResp, string Nif, int IdAluno)
        {
            using (var db = DAL.DB.GetSession())
            {
                // Excluding IdResp lets the check run while editing a record without matching the
                // record itself, so it reports only another guardian of the same student with the
                // same NIF.
                return db.Query<Responsavel>().Where(x => x.Nif == Nif && x.Id != IdResp && x.IdAluno == IdAluno).Count() > 0;
            }
        }

        public Responsavel GetResponsavelAluno(string Nif, int IdAluno)
        {
            using (var db = DAL.DB.GetSession())
            {
                // Returns the first match or null; NIF plus student is the key
                // CriarResponsaveisAluno uses to decide between update and insert.
                return db.Query<Responsavel>().Where(x => x.Nif == Nif && x.IdAluno == IdAluno).FirstOrDefault();
            }
        }

        /// <summary>
        /// Clona lista de Responsaveis Para um aluno.
        /// Neste metodo Não é limpa a lista antes de adicionar
        /// O Id DO Responsavel só é limpo quando este não existe no aluno; caso já exista
        /// no aluno, é sempre atualizado o registado
        /// </summary>
        /// <param name="LstResp">Lista de Responsaveis a adicionar</param>
        /// <param name="IdAluno"></param>
        public void CriarResponsaveisAluno(List<Responsavel> LstResp, int IdAluno, string UtilizadorLog)
        {
            // Holds the guardian already registered for the target student with the current NIF,
            // if any.
            Responsavel RespAtual;
            foreach (Responsavel r in LstResp)
            {
                RespAtual = GetResponsavelAluno(r.Nif, IdAluno);
                if (RespAtual != null)
                {
                    // Only address, locality, name, relationship and phone are refreshed; email,
                    // NIF, postal code and contribution percentage of the existing record are left
                    // as they were.
                    RespAtual.Localidade = r.Localidade;
                    RespAtual.Morada = r.Morada;
                    RespAtual.NomeResponsavel = r.NomeResponsavel;
                    RespAtual.Parentesco = r.Parentesco;
                    RespAtual.Telefone = r.Telefone;
                    this.Save(RespAtual, UtilizadorLog);
                }
                else
                {
                    // The caller's object is modified in place and reused as the new record.
                    r.IdAluno = IdAluno;
                    // Clearing the Id keeps Save from updating the source record, which belongs to
                    // another student, so the clone takes the insert branch.
                    r.Id = 0;
                    Save(r, UtilizadorLog);
                }
            }

        }

        public bool PodeApagar(int IdResponsavel)
        {
            Faturacao.DBASE.Services.Agendas.AgendaService AgendaService = new Faturacao.DBASE.Services.Agendas.AgendaService();
            // A guardian may be deleted only when no billing agenda references it.
            return !AgendaService.ExisteResponsavelAgendas(IdResponsavel);
        }

        public void ClearAll()
        {
            using (var db = DAL.DB.GetSession())
            {
                // Removes every guardian record of every student.
                db.Clear<Responsavel>();
            }
        }

        

        #endregion

        public Dictionary<int, List<Responsavel>> GetDcIdAlunoResponsaveis(List<int> lstIdsAlunos)
        {
            // Groups the guardians returned by GetResponsaveisAlunos for the requested students by
            // student id; students with no guardian get no key at all.
            List<Responsavel> lstResponsaveis = GetResponsaveisAlunos(lstIdsAlunos);
            Dictionary<int, List<Responsavel>> dcAlunoResponsaveis = new Dictionary<int, List<Responsavel>>();
            foreach(Responsavel resp in lstResponsaveis)
            {
                //Não me interessa saber quem o aluno é, pois não efetua pagamentos
                if(resp.IdAluno == 0)
                {
                    // Records with IdAluno 0 are not tied to any student and are left out of the
                    // grouping.
                    continue;
                }
                if (!dcAlunoResponsaveis.ContainsKey(resp.IdAluno)) dcAlunoResponsaveis.Add(resp.IdAluno, new List<Responsavel>());
                dcAlunoResponsaveis[resp.IdAluno].Add(resp);
            }
            return dcAlunoResponsaveis;
        }


        public Dictionary<int, List<Responsavel>> GetDcIdAlunoResponsaveis()
        {
            // Same grouping as the overload above, but over every guardian in the store.
            List<Responsavel> lstResponsaveis = Get();
            Dictionary<int, List<Responsavel>> dcAlunoResponsaveis = new Dictionary<int, List<Responsavel>>();
            foreach (Responsavel resp in lstResponsaveis)
            {
                //Não me interessa saber quem o aluno é, pois não efetua pagamentos
                if (resp.IdAluno == 0)
                {
                    continue;
                }
                if (!dcAlunoResponsaveis.ContainsKey(resp.IdAluno)) dcAlunoResponsaveis.Add(resp.IdAluno, new List<Responsavel>());
                dcAlunoResponsaveis[resp.IdAluno].Add(resp);
            }
            return dcAlunoResponsaveis;
        }



        public void GravaEmailResponsaveis(int idAluno, string utilizadorLOG, int userID)
        {
            // Id 0 means no student, so there is nothing to read.
            if (idAluno == 0) return;
            string sql = "SELECT Email_Pai, NFiscalPAI, Email_Mae,NFiscalMAE, moradaPai, moradaMae, CP3Pai, CP3Mae, CP4Pai, CP4Mae,CPLocalidadePai,CPLocalidadeMae, PAI, MAE "+ 
                        "FROM i_identAluno WHERE pk_identAluno=@idAluno ";

            // Reads the father and mother columns of the student's identification row; only the
            // first row is used.
            DataTable dt = SQL.Q(CnnStr, sql, SQL.Parameter<int>("idAluno", idAluno));
            if (dt.Rows.Count == 0) return;
            // Maps NIF to the contact data taken as the source of truth for that NIF.
            Dictionary<string, Responsavel> dcResponsaveisBase = new Dictionary<string, Responsavel>();

            DataRow row = dt.Rows[0];
            string nfiscalPai = row.Try<string>("NFiscalPAI", "");
            string nfiscalMae = row.Try<string>("NFiscalMAE", "");
            string emailPai = row.Try<string>("Email_Pai", "");
            string emailMae = row.Try<string>("Email_Mae", "");
            string moradaPai = row.Try<string>("moradaPai", "");
            string moradaMae = row.Try<string>("moradaMae", "");
            string localidadePai = row.Try<string>("CPLocalidadePai", "");
            string localidadeMae = row.Try<string>("CPLocalidadeMae", "");
            string CP3Pai = row.Try<string>("CP3Pai", "");
            string CP4Pai = row.Try<string>("CP4Pai", "");
            string CP3Mae = row.Try<string>("CP3Mae", "");
            string CP4Mae = row.Try<string>("CP4Mae", "");
            string nomePai = row.Try<string>("PAI", "");
            string nomeMae = row.Try<string>("MAE", "");

            Responsavel r;
            // A NIF of "0" or empty means the parent is not identified and is skipped.
            if (nfiscalPai != "0" && !string.IsNullOrEmpty(nfiscalPai))
            {
                r = new Responsavel();
                r.Email = emailPai;
                r.Morada = moradaPai;
                r.Localidade = localidadePai;
                r.NomeResponsavel = nomePai;
                // Postal code is rebuilt as CP4-CP3, e.g. "4700" and "123" give "4700-123"; when
                // both parts are empty the result is "-", which is ignored later.
                r.CodPostal = CP4Pai + "-" + CP3Pai;
                dcResponsaveisBase[nfiscalPai] = r;
            }
            if(nfiscalMae != "0" && !string.IsNullOrEmpty(nfiscalMae))
            {
                r = new Responsavel();
                r.Email = emailMae;
                r.Morada = moradaMae;
                r.Localidade = localidadeMae;
                r.NomeResponsavel = nomeMae;
                r.CodPostal = CP4Mae + "-" + CP3Mae;
                // Assignment through the indexer, so if the mother has the same NIF as the father
                // her data replace his.
                dcResponsaveisBase[nfiscalMae] = r;
            }
                
            List<Responsavel> lstResp = GetResponsaveisAluno(idAluno);
            // Guardians with the EE relationship add a second source: their rows in
            // d_EncarregadoEducacao.
            List<Responsavel> lstEE = lstResp.FindAll(x => x.Parentesco == "EE" && x.Nif != "0" && !string.IsNullOrEmpty(x.Nif));
            if(lstEE.Count > 0)
            {
                // Distinct so each NIF is queried once even when several EE records share it.
                IEnumerable<string> icNifEE = lstEE.Select(x => x.Nif).Distinct();
                sql = "SELECT DISTINCT nif, email, nome, residencia FROM d_EncarregadoEducacao WHERE ISNULL(nif,0)<>0 AND nif=@nif";
                foreach (string nifEE in icNifEE)
                {
                    dt = SQL.Q(CnnStr, sql, SQL.Parameter<string>("nif", nifEE));
                    foreach(DataRow rw in dt.Rows)
                    {
                        string nif = rw.Try<string>("nif", "");
                        string email = rw.Try<string>("email", "");
                        string nome = rw.Try<string>("nome", "");
                        string residencia = rw.Try<string>("residencia", "");
                        r = new Responsavel();
                        r.Email = email;
                        r.Morada = residencia;
                        r.Localidade = "";
                        r.NomeResponsavel = nome;
                        r.CodPostal = "";
                        // Add only when absent, so father or mother data from the student row win
                        // over the EE table for the same NIF.
                        if (!dcResponsaveisBase.ContainsKey(nif)) dcResponsaveisBase.Add(nif, r);
                    }
                }
                
            }

            if (dcResponsaveisBase.Count == 0) return;

            List<Responsavel> lstRespFinanceiros = new List<Responsavel>();
            using (var db = DAL.DB.GetSession())
            {
                string[] allNifs = dcResponsaveisBase.Keys.ToArray();
                // The lookup is by NIF only, not by student, so every stored record with one of
                // these NIFs is updated, including those under other students.
                lstRespFinanceiros = db.Query<Responsavel>().Where(x => x.Nif.QxIn(allNifs)).ToList();
            }

            if (lstRespFinanceiros.Count == 0) return;
            LogsService log = new LogsService();

            // Previous values, kept so the log entry can show before and after.
            string ldata, lmorada, llocal, lnome, lcodp;
            

            foreach(Responsavel resp in lstRespFinanceiros)
            {
                if (!dcResponsaveisBase.ContainsKey(resp.Nif)) continue;
                ldata = resp.Email;
                lmorada = resp.Morada;
                llocal = resp.Localidade;
                lnome = resp.NomeResponsavel;
                lcodp = resp.CodPostal;
                Responsavel resp2 = dcResponsaveisBase[resp.Nif];
                string email = resp2.Email;

                bool add = false;
                // Email is copied whenever it differs, even when the source email is empty, so a
                // cleared email in the source clears it here too.
                if (resp.Email != email)
                {
                    resp.Email = email;
                    add = true;
                }
                // The other fields are copied only when the source value is non-empty, so a blank
                // source never wipes stored data.
                if (resp2.NomeResponsavel != "" && resp.NomeResponsavel != resp2.NomeResponsavel)
                {
                    resp.NomeResponsavel = resp2.NomeResponsavel;
                    add = true;
                }
                if (resp2.Morada != "" && resp.Morada != resp2.Morada)
                {
                    resp.Morada = resp2.Morada;
                    add = true;
                }
                if (resp2.Localidade != "" && resp.Localidade != resp2.Localidade)
                {
                    resp.Localidade = resp2.Localidade;
                    add = true;
                }
                if (resp2.CodPostal != "" && resp.CodPostal != resp2.CodPostal)
                {
                    // "-" comes from two empty postal code parts and is not treated as a real
                    // value.
                    if (resp2.CodPostal != "-")
                    {
                        resp.CodPostal = resp2.CodPostal;
                        add = true;
                    }
                }

                

                // Records with no effective change are neither saved nor logged.
                if (!add)
                {
                    continue;
                }

                string logInfo = "Resp. ID:{0}, entidade:{1}, nome:{2}, nomeAnt:{3}, email:{4}, emailAnt:{5}, morada:{6}, moradaAnt:{7}, localidade:{8}, localidadeAnt:{9}, postal:{10}, postalAnterior:{11}";
                logInfo = string.Format(logInfo, resp.Id, resp.Nif, resp.NomeResponsavel, lnome, resp.Email, ldata, resp.Morada, lmorada, resp.Localidade, llocal, resp.CodPostal, lcodp);

                // Saved first, then logged with the before and after values captured above.
                Save(resp, utilizadorLOG);
                log.GravaLogGeneralizado(userID.ToString(), "ResponsaveisFinanceiros ()=> GravaDadosResponsaveisIdentAluno", "Alterou dados resp. financeiro", logInfo, utilizadorLOG);
                
            }

            
        }

        /// <summary>
        /// Compares the student's active Mãe, Pai and EE guardians with the identification data and
        /// registers at most one notification per call, at the first guardian found different.
        /// </summary>
        public void VerificaAlteracaoResponsaveis(int idAluno, string utilizadorLOG, int userID, string cnnUtilizadores)
        {
            if (idAluno == 0) return;

            string sql = "SELECT Email_Pai, NFiscalPAI, Email_Mae,NFiscalMAE, moradaPai, moradaMae, CP3Pai, CP3Mae, CP4Pai, CP4Mae,CPLocalidadePai,CPLocalidadeMae, PAI, MAE " +
                        "FROM i_identAluno WHERE pk_identAluno=@idAluno ";
            // Same source row as GravaEmailResponsaveis; without it there is nothing to compare.
            DataTable dt = SQL.Q(CnnStr, sql, SQL.Parameter<int>("idAluno", idAluno));
            if (dt.Rows.Count == 0) return;

            FaturacaoService serv = new FaturacaoService();
            PermissoesService permServ = new PermissoesService(this.CnnStr, cnnUtilizadores);
            Funcionario f = permServ.GetUtilizador(userID);
            // The notification goes to the calling user's email, so the check stops when the user
            // is unknown or has an invalid address.
            if (f.PK_Funcionario == 0 || !Faturacao.Helpers.Utils.IsValidEmail(f.Email))
            {
                return;
            }
            string assunto = "Verificação de dados dos responsáveis financeiros";


            DataRow row = dt.Rows[0];
            string nfiscalPai = row.Try<string>("NFiscalPAI", "");
            string nfiscalMae = row.Try<string>("NFiscalMAE", "");
            string emailPai = row.Try<string>("Email_Pai", "");
            string emailMae = row.Try<string>("Email_Mae", "");
            string moradaPai = row.Try<string>("moradaPai", "");
            string moradaMae = row.Try<string>("moradaMae", "");
            string localidadePai = row.Try<string>("CPLocalidadePai", "");
            string localidadeMae = row.Try<string>("CPLocalidadeMae", "");
            string CP3Pai = row.Try<string>("CP3Pai", "");
            string CP4Pai = row.Try<string>("CP4Pai", "");
            string CP3Mae = row.Try<string>("CP3Mae", "");
            string CP4Mae = row.Try<string>("CP4Mae", "");
            string nomePai = row.Try<string>("PAI", "");
            string nomeMae = row.Try<string>("MAE", "");

            Responsavel respMae = null;
            Responsavel respPai = null;
            // Unlike GravaEmailResponsaveis, the candidates carry a relationship label and are
            // matched by that label, not by NIF.
            if (nfiscalPai != "0" && !string.IsNullOrEmpty(nfiscalPai))
            {
                respPai = new Responsavel();
                respPai.Email = emailPai;
                respPai.Morada = moradaPai;
                respPai.Localidade = localidadePai;
                respPai.NomeResponsavel = nomePai;
                respPai.CodPostal = CP4Pai + "-" + CP3Pai;
                respPai.Parentesco = "Pai";
            }
            if (nfiscalMae != "0" && !string.IsNullOrEmpty(nfiscalMae))
            {
                respMae = new Responsavel();
                respMae.Email = emailMae;
                respMae.Morada = moradaMae;
                respMae.Localidade = localidadeMae;
                respMae.NomeResponsavel = nomeMae;
                respMae.CodPostal = CP4Mae + "-" + CP3Mae;
                respMae.Parentesco = "Mãe";
            }

            List<Responsavel> lstResp = GetResponsaveisAluno(idAluno);
            bool ir_alterar = false;
            // The first line of the notification body; the name of the differing guardian is
            // appended below it.
            string msg = "Houve alterações na identificação do aluno que requer atenção na ficha dos responsáveis financeiros na agenda de faturação do aluno";
            List<string> lstMensagens = new List<string>();
            lstMensagens.Add(msg);
            // Only an active guardian labelled Mãe is checked, and only when the student row has a
            // mother NIF.
            Responsavel mae = lstResp.Find(x => x.Parentesco == "Mãe" && !x.Inativo);
            if (mae !=null && respMae != null)
            {
                
                ir_alterar = CheckDadosDiferentes(mae, respMae);

                if (ir_alterar)
                {
                    lstMensagens.Add("Resp. " + mae.NomeResponsavel);

                    string msgFinal = string.Join(Environment.NewLine, lstMensagens);
                    serv.RegistaMensagemNotificacao(f.Email, assunto, msgFinal, utilizadorLOG);
                    // Returning here means a mother difference hides any father or EE difference
                    // until the next call.
                    return;
                }


            }

            // The father is checked only when the mother was absent or unchanged.
            Responsavel pai = lstResp.Find(x => x.Parentesco == "Pai" && !x.Inativo);
            if (pai != null && respPai != null)
            {
                ir_alterar = CheckDadosDiferentes(pai, respPai);
                if (ir_alterar)
                {
                    lstMensagens.Add("Resp. " + pai.NomeResponsavel);

                    string msgFinal = string.Join(Environment.NewLine, lstMensagens);
                    serv.RegistaMensagemNotificacao(f.Email, assunto, msgFinal, utilizadorLOG);
                    return;
                }
                

            }

            Responsavel encEdu = lstResp.Find(x => x.Parentesco == "EE" && !x.Inativo);
            if(encEdu != null)
            {
                sql = "SELECT DISTINCT nif, email, nome, residencia FROM d_EncarregadoEducacao WHERE ISNULL(nif,0)<>0 AND nif = @nfiscal";
                // The EE row is found by the guardian's NIFfaturacao field, not by Nif, and only
                // the first row returned is compared.
                dt = SQL.Q(CnnStr, sql, SQL.Parameter<string>("nfiscal", encEdu.NIFfaturacao));
                if (dt.Rows.Count == 0) return;
                DataRow rw = dt.Rows[0];
                string nif = rw.Try<string>("nif", "");
                string email = rw.Try<string>("email", "");
                string nome = rw.Try<string>("nome", "");
                string residencia = rw.Try<string>("residencia", "");
                Responsavel r = new Responsavel();
                r.Email = email;
                r.Morada = residencia;
                // Locality and postal code are set empty, so CheckDadosDiferentes compares only
                // email, name and address for an EE.
                r.Localidade = "";
                r.NomeResponsavel = nome;
                r.CodPostal = "";
                // Returns in both branches, so after an EE is checked nothing further runs.
                ir_alterar = CheckDadosDiferentes(encEdu, r);
                if (ir_alterar)
                {
                    lstMensagens.Add("Resp. " + encEdu.NomeResponsavel);

                    string msgFinal = string.Join(Environment.NewLine, lstMensagens);
                    serv.RegistaMensagemNotificacao(f.Email, assunto, msgFinal, utilizadorLOG);
                    return;
                }
                else
                {
                    return;
                }
                
            }
            

            
        }

        /// <summary>
        /// resp is the stored guardian and resp2 the source data; the rules match the copy rules in
        /// GravaEmailResponsaveis, so this returns true exactly when that method would change
        /// something.
        /// </summary>
        private bool CheckDadosDiferentes(Responsavel resp, Responsavel resp2)
        {
            // Any email difference counts, including an empty source email against a stored one.
            if (resp.Email != resp2.Email)
            {
                return true;
            }
            if (resp2.NomeResponsavel != "" && resp.NomeResponsavel != resp2.NomeResponsavel)
            {
                return true;
            }
            if (resp2.Morada != "" && resp.Morada != resp2.Morada)
            {
                return true;
            }
            if (resp2.Localidade != "" && resp.Localidade != resp2.Localidade)
            {
                return true;
            }
            if (resp2.CodPostal != "" && resp.CodPostal != resp2.CodPostal)
            {
                // A postal code of "-" comes from two empty parts and never counts as a
                // difference.
                if (resp2.CodPostal != "-")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
