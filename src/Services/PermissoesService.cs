/*
 * Builds and stores per-employee feature permissions by combining entries saved through
 * APIPermissoes with employee lists read by SQL. Those lists come from a users database and from a
 * second database reached through cnnIdent. A read lists the employees first, then expands each
 * one's saved entries into one PermissaoFuncionario per TipoFuncionalidade value, and any feature
 * with no saved entry defaults to not allowed. Saving and deleting pass straight to APIPermissoes.
 * Static helpers map user ids to names or logins for callers that hold only a connection string.
 */
using Faturacao.API.V2;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.Services
{
    public class PermissoesService
    {
        APIPermissoes APIPermissoes;
        API.V1.AcessoAoServico ApiAcesso;
        AcessoServico DadosAcesso;
        string CnnUtilizadores;
        string CnnIdent;

        /// <summary>
        /// cnnIdent serves both API objects and the teacher lookup, while cnnUtilizadores serves
        /// the employee and profile queries.
        /// </summary>
        public PermissoesService(string cnnIdent, string cnnUtilizadores)
        {
            CnnUtilizadores = cnnUtilizadores;
            CnnIdent = cnnIdent;
            APIPermissoes = new APIPermissoes(CnnIdent);
            ApiAcesso = new API.V1.AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get((int)TipoUtilizadorSite.FaturacaoGeral);

            // When no access record exists for FaturacaoGeral, an all-empty record is used, so
            // DadosAcesso and its WsUrl are never null after construction.
            if (DadosAcesso == null)
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);

            if (DadosAcesso.WsUrl == null)
                DadosAcesso.WsUrl = "";
        }

        public List<FuncionarioPermissoes> GetAllPessoalConfiguracoes()
        {
            // All saved permissions are loaded in one call and then split per employee in memory,
            // instead of making one API call per employee.
            var permissoes = APIPermissoes.Get();
            var funcionarios = GetFuncionarios();
            var lista = new List<FuncionarioPermissoes>();
            foreach (var funcionario in funcionarios)
            {
                var configuracoes = new FuncionarioPermissoes
                {
                    FK_Funcionario = funcionario.PK_Funcionario,
                    Nome = funcionario.Nome,
                };
                var checkeds = permissoes.FindAll(x => x.FK_Func == funcionario.PK_Funcionario).ToList();
                // Each employee gets one entry for every feature, whether or not anything was
                // saved for it.
                configuracoes.Permissoes = PermissoesFuncionario(funcionario, checkeds);
                lista.Add(configuracoes);
            }

            // The result is sorted by name even though GetFuncionarios already orders by name.
            // This keeps the order fixed whatever order the loop produced.
            var deVolta = lista.OrderBy(x => x.Nome).ToList();
            return deVolta;
        }
        public FuncionarioPermissoes GetFuncionarioConfiguracoes(int fkFuncionario)
        {
            var permissoes = APIPermissoes.Get(fkFuncionario);
            // If the user is not found, GetFuncionario returns a new, unfilled Funcionario.
            // PermissoesFuncionario matches saved entries by that object's PK_Funcionario, so
            // saved entries carrying a different FK_Func are not used.
            var funcionario = GetFuncionario(fkFuncionario);
            var configuracoes = new FuncionarioPermissoes
            {
                Nome = funcionario.Nome,
                FK_Funcionario = funcionario.PK_Funcionario
            };

            configuracoes.Permissoes = PermissoesFuncionario(funcionario, permissoes);

            return configuracoes;
        }
        public List<FuncionarioPermissoes> SetFuncionariosConfiguracoes(List<FuncionarioPermissoes> conf)
        {
            // Each item's list is replaced by what SaveAll returns, and the same list objects
            // passed in are handed back.
            foreach (var item in conf)
            {
                item.Permissoes = APIPermissoes.SaveAll(item.Permissoes);
            }
            return conf;
        }
        public void DeleteAll()
        {
            APIPermissoes.DeleteAll();
        }
        /// <summary>
        /// Walks TipoFuncionalidade in Enum.GetValues order, which sorts by underlying value. For
        /// each feature it uses the first saved entry for this employee, or else a new entry with
        /// Permite false. With a null or empty saved list every entry is a default, so the result
        /// always holds exactly one entry per enum value.
        /// </summary>
        private List<PermissaoFuncionario> PermissoesFuncionario(Funcionario funcionario,
            List<PermissaoFuncionario> permissoesGuardadas)
        {
            var enumTipoFuncionalidadeLista = new List<PermissaoFuncionario>();
            foreach (TipoFuncionalidade tipo in Enum.GetValues(typeof(TipoFuncionalidade)))
            {
                var jaExiste = permissoesGuardadas == null ? null : permissoesGuardadas.Find(x => x.FK_Func == funcionario.PK_Funcionario &&
                    x.Funcionalidade == tipo);

                if (jaExiste == null)
                {
                    jaExiste = new PermissaoFuncionario
                    {
                        FK_Func = funcionario.PK_Funcionario,
                        Funcionalidade = tipo,
                        Permite = false
                    };
                }
                enumTipoFuncionalidadeLista.Add(jaExiste);
            }

            return enumTipoFuncionalidadeLista;
        }

        /// <summary>
        /// Keeps only ids that int.TryParse accepts, so { "12", "abc" } gives { "12" }. Only these
        /// reach the SQL text. A null input gives null back, and the filter runs lazily when
        /// enumerated.
        /// </summary>
        private static IEnumerable<string> IdsNumericos(IEnumerable<string> ids)
        {
            if (ids == null) return null;
            return ids.Where(x => int.TryParse(x, out _));
        }

        public static Dictionary<string, string> GetUtilizadores(IEnumerable<string> idsUtilizadores, string conUsers)
        {
            var aDevolver = new Dictionary<string, string>();
            // With a blank connection string it returns an empty dictionary and runs no query.
            if (string.IsNullOrWhiteSpace(conUsers)) return aDevolver;

            var strSql = string.Format(@"select distinct u.PK_Utilizador , nu.Nome
                         from utilizador u 
	                        inner join NomesUtilizadores nu on nu.FK_Utilizador = u.PK_Utilizador
	                        inner join UtilizadorNoPerfil unp on unp.FK_Utilizador = u.PK_Utilizador
	                        inner join PerfilDaAplicacao pda on pda.PK_PerfilDaAplicacao = unp.FK_PerfilDaAplicacao
	                        inner join Aplicacao app on app.PK_Aplicacao = pda.FK_Aplicacao
                        where PK_Utilizador  in {0}
                        order by nu.Nome", IdsNumericos(idsUtilizadores).BuildIn());

            var tabela = SQL.Q(conUsers, strSql, SQL.EmptyParam);
            foreach (System.Data.DataRow row in tabela.Rows)
            {
                // The indexer overwrites rather than adds, so a user with several names, which the
                // distinct query can return, keeps the last one in name order.
                aDevolver[row.Try("PK_Utilizador")] = row.Try("Nome");
            }
            return aDevolver;
        }

        public static Dictionary<string, string> GetLogin(IEnumerable<string> idsUtilizadores, string conUsers)
        {
            var aDevolver = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(conUsers)) return aDevolver;

            // This query has no profile joins, so it also returns logins of users who have no
            // application profile.
            var strSql = string.Format(@"select distinct u.PK_Utilizador , Login
                         from utilizador u 
	                         where PK_Utilizador  in {0}", IdsNumericos(idsUtilizadores).BuildIn());

            var tabela = SQL.Q(conUsers, strSql, SQL.EmptyParam);
            foreach (System.Data.DataRow row in tabela.Rows)
            {
                aDevolver[row.Try("PK_Utilizador")] = row.Try("Login");
            }
            return aDevolver;
        }


        /// <summary>
        /// Ids of users in the 'Pessoal Administrativo' profile of application 3. They are returned
        /// as a set for fast lookups inside the GetFuncionarios loop.
        /// </summary>
        private HashSet<int> GetIdsUtilzPerfilPessoalAdministrativo()
        {
            var strSql = @" select FK_Utilizador from UtilizadorNoPerfil
                inner join PerfilDaAplicacao on FK_PerfilDaAplicacao=PK_PerfilDaAplicacao
                where FK_Aplicacao=3 and nome='Pessoal Administrativo'";

            var tabela = SQL.Q(CnnUtilizadores, strSql, SQL.EmptyParam);
            return new HashSet<int>(tabela.ColumnAsList<int>("FK_Utilizador"));
        }

        /// <summary>
        /// Returns employees of application 3, excluding user 5 and people treated as teachers. A
        /// teacher is skipped unless they also hold the administrative profile.
        /// </summary>
        private List<Funcionario> GetFuncionarios()
        {
            if (string.IsNullOrWhiteSpace(CnnUtilizadores)) return new List<Funcionario>();
            var ids_sao_docentes = new HashSet<int>(GetDocentes());
            var idsPessoalAdministrativo = GetIdsUtilzPerfilPessoalAdministrativo();

            // The profile name is part of the distinct row, so a user with two profiles comes back
            // as two rows and is deduplicated in the loop below.
            var strSql = @"select distinct u.PK_Utilizador AS 'PK_Funcionario', nu.Nome,pda.Nome AS NomePerfil
                         from utilizador u 
	                        inner join NomesUtilizadores nu on nu.FK_Utilizador = u.PK_Utilizador
	                        inner join UtilizadorNoPerfil unp on unp.FK_Utilizador = u.PK_Utilizador
	                        inner join PerfilDaAplicacao pda on pda.PK_PerfilDaAplicacao = unp.FK_PerfilDaAplicacao
	                        inner join Aplicacao app on app.PK_Aplicacao = pda.FK_Aplicacao
                            where app.PK_Aplicacao = 3 and PK_Utilizador <> 5
                         order by nu.Nome";

            var tabela = SQL.Q(CnnUtilizadores, strSql, SQL.EmptyParam);

            var devolver = new List<Funcionario>();
            var ids_checkeds = new HashSet<string>();

            foreach (System.Data.DataRow row in tabela.Rows)
            {
                var pkUtilz = row.Try("PK_Funcionario", 0);
                var nomeUtilz = row.Try("Nome");
                var nomePerfil = row.Try<string>("NomePerfil", "");

                // The dedup key is only recorded once a row is accepted. For example, user 10 with
                // profiles "Docente" and "Secretaria", not in D_Professor and not administrative,
                // is skipped on the "Docente" row but accepted on the "Secretaria" row.
                var idCheckados = pkUtilz + "#" + nomeUtilz;
                if (ids_checkeds.Contains(idCheckados)) continue;

                // se for um docente e nao for pessoal administrativo, avança
                var ok = nomePerfil.Contains("Docente") || ids_sao_docentes.Contains(pkUtilz);
                if (ok && !idsPessoalAdministrativo.Contains(pkUtilz))
                    continue;

                var funcionario = new Funcionario();
                funcionario.PK_Funcionario = pkUtilz;
                funcionario.Nome = nomeUtilz;
                
                devolver.Add(funcionario);

                ids_checkeds.Add(idCheckados);
            }
            return devolver;
        }
        /// <summary>
        /// Looks up one employee under the same rules as the list query, including the exclusion of
        /// user 5. It returns a new, unfilled Funcionario when no row matches, and the first row
        /// when several do.
        /// </summary>
        public Funcionario GetFuncionario(int FK_Funcionario)
        {
            var strSql = string.Format(@"select distinct u.PK_Utilizador, nu.Nome, u.Email
                    from utilizador u 
	                inner join NomesUtilizadores nu on nu.FK_Utilizador = u.PK_Utilizador
	                inner join UtilizadorNoPerfil unp on unp.FK_Utilizador = u.PK_Utilizador
	                inner join PerfilDaAplicacao pda on pda.PK_PerfilDaAplicacao = unp.FK_PerfilDaAplicacao
	                inner join Aplicacao app on app.PK_Aplicacao = pda.FK_Aplicacao
                    where app.PK_Aplicacao = 3 and PK_Utilizador <> 5
                        AND u.PK_Utilizador = {0}
                order by nu.Nome", FK_Funcionario);

            var tabela = SQL.Q(CnnUtilizadores, strSql, SQL.EmptyParam);

            if (tabela.Rows.Count == 0) return new Funcionario();

            return new Funcionario
            {
                PK_Funcionario = tabela.Rows[0].Try("PK_Utilizador", 0),
                Nome = tabela.Rows[0].Try<string>("Nome", ""),
                Email = tabela.Rows[0].Try<string>("Email", "")
            };
        }
        /// <summary>
        /// Same lookup as GetFuncionario except that user 5 is not excluded.
        /// </summary>
        public Funcionario GetUtilizador(int FK_Funcionario)
        {
            var strSql = string.Format(@"select distinct u.PK_Utilizador, nu.Nome, u.Email
                    from utilizador u 
	                inner join NomesUtilizadores nu on nu.FK_Utilizador = u.PK_Utilizador
	                inner join UtilizadorNoPerfil unp on unp.FK_Utilizador = u.PK_Utilizador
	                inner join PerfilDaAplicacao pda on pda.PK_PerfilDaAplicacao = unp.FK_PerfilDaAplicacao
	                inner join Aplicacao app on app.PK_Aplicacao = pda.FK_Aplicacao
                    where app.PK_Aplicacao = 3
                        AND u.PK_Utilizador = {0}
                order by nu.Nome", FK_Funcionario);

            var tabela = SQL.Q(CnnUtilizadores, strSql, SQL.EmptyParam);

            if (tabela.Rows.Count == 0) return new Funcionario();

            return new Funcionario
            {
                PK_Funcionario = tabela.Rows[0].Try("PK_Utilizador", 0),
                Nome = tabela.Rows[0].Try<string>("Nome", ""),
                Email = tabela.Rows[0].Try<string>("Email", "")
            };
        }

        /// <summary>
        /// Users linked to a teacher record. This is read over cnnIdent, not the users connection.
        /// </summary>
        private List<int> GetDocentes()
        {
            var strSql = @" select distinct FK_Utilizador
	                      from D_LigacaoUtilizadorProfessor up 
		                    inner join D_Professor p on p.PK_Professor = up.FK_Professor";
            var tabela = SQL.Q(CnnIdent, strSql, SQL.EmptyParam);
            return tabela.Distinct("FK_Utilizador").ToList();
        }

        /// <summary>
        /// Tells callers whether any permission has been saved at all.
        /// </summary>
        public bool TemPermisssoesConfiguradas()
        {
            return APIPermissoes.HaConfiguracoesGuardadas();
        }
    }
}
