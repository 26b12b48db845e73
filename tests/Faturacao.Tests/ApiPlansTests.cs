/*
 * Drives the payment-plan, financial-responsible, staff-permission and local-customer services
 * against the database TestHost.Cnn names, and checks what each one stores and returns. Rows that
 * the services only read (student records, guardians, users and profiles) are written straight to
 * the database with Microsoft.Data.Sqlite through the Sql helper, and Utilizadores builds a
 * separate users database per test. Each test uses its own school years, student ids and NIFs, so
 * its counts and lookups involve only its own rows in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Cliente;
using Faturacao.DBASE.Services.Cliente;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Payment plans, financial responsibles, staff permissions and local customers, from the host's call.</summary>
    public class ApiPlansTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own
        /// PlanosDePagamento, but all of them work on the same TestHost.Cnn database.
        /// </summary>
        readonly PlanosDePagamento planos = new PlanosDePagamento(TestHost.Cnn);

        /// <summary>
        /// The billing date doubles as AplicavelAte and NotaCredito is on, so every line is
        /// credit-note eligible; tests set the discount fields afterwards.
        /// </summary>
        static LinhasPlano Linha(int produto, DateTime data) =>
            new LinhasPlano { IdProduto = produto, DataFaturacaoEsperada = data, AplicavelAte = data, NotaCredito = true };

        [Fact]
        public void Plano_GuardadoCopiadoParaOutroAnoComAsLinhas_LinhasApagadas()
        {
            // With id 0 the name check finds the plan in its year; with the plan's own id it is
            // expected to be false, so the plan itself is not counted as a clash.
            int id = planos.Save(new PlanoPagamento(0, "Plano Cópia", 202324, new List<LinhasPlano> { Linha(7, new DateTime(2024, 2, 29)) }));
            Assert.True(planos.ExisteNomePlano(0, "Plano Cópia", 202324));
            Assert.False(planos.ExisteNomePlano(id, "Plano Cópia", 202324));

            // Copying from 202324 to 202425 moves 29 Feb 2024 by one year; 2025 has no 29
            // February, so both the billing date and DataPrevNC are expected on 28 Feb 2025.
            var copia = planos.CopiarPlano(planos.Get(id), 202425);
            var l = Assert.Single(planos.Get(copia.Id).LinhasPlano);
            Assert.Equal((202425, copia.Id, new DateTime(2025, 2, 28), new DateTime(2025, 2, 28)), (copia.AnoLetivo, l.IdPlano, l.DataFaturacaoEsperada, l.DataPrevNC));
            // A second copy into the same year, where the name is now taken, is expected to get
            // the suffix " (1)".
            Assert.Equal("Plano Cópia (1)", planos.CopiarPlano(copia, 202425).Nome);

            // Only the lines go; the plan itself can still be read afterwards.
            planos.DeleteLinhasPlano(id);
            Assert.Empty(planos.Get(id).LinhasPlano);
        }

        [Fact]
        public void Plano_AlunoComVariasLinhasContadoUmaVez()
        {
            int id = planos.Save(new PlanoPagamento(0, "Plano Alunos", 2031, new List<LinhasPlano>()));
            // Identical agenda lines on the new plan; the empty guid and document fields keep
            // those values from being null.
            LinhaAgenda L() => new LinhaAgenda { IdPlano = id, IdProduto = 1, Descricao = "Propina", DataFaturacaoEsperada = new DateTime(2031, 10, 1), LinhaGuid = "", DescricaoDocumento = "", IDdoc = "" };
            var agendas = new AgendaService();
            // Student 3101 gets two lines on the plan and 3102 gets one, so the expected count of
            // 2 shows students are counted once, not lines.
            agendas.SaveAgenda(new Agenda(0, 2031, 3101, "231000001"), new List<LinhaAgenda> { L(), L() }, "ana");
            agendas.SaveAgenda(new Agenda(0, 2031, 3102, "231000002"), new List<LinhaAgenda> { L() }, "ana");

            Assert.Equal(2, planos.GetNumAlunosAssociados(id));
            // The result is keyed by plan id for the year 2031.
            Assert.Equal(new[] { 3101, 3102 }, planos.GetDcIdsAlunosAssociados(2031)[id].Select(a => a.IdAluno).OrderBy(x => x));
        }

        [Fact]
        public void Series_PorDefeitoSoNosPlanosSemSeries_RecalcularRepoeTodas()
        {
            TestHost.GravaAcessoFaturacao();
            int sem = planos.Save(new PlanoPagamento(0, "Sem séries", 2032, new List<LinhasPlano>()));
            var com = new PlanoPagamento(0, "Com séries", 2032, new List<LinhasPlano>());
            com.LstTiposSeries.Add(new SeriesDocs { TipoDoc = "FA", Serie = "X" });
            planos.Save(com);

            // Only the plan without series is expected to get the default FA series "A"; the plan
            // with series X keeps it as its single series.
            planos.AplicarSeriesPlanosSemSeries();
            Assert.Equal("A", planos.Get(sem).LstTiposSeries.Single(s => s.TipoDoc == "FA").Serie);
            Assert.Equal("X", Assert.Single(planos.Get(com.Id).LstTiposSeries).Serie);
            // Recalculating is expected to replace X with A on every plan, including those that
            // already had series.
            planos.RecalcularSeriesPlanos();
            Assert.Equal("A", planos.Get(com.Id).LstTiposSeries.Single(s => s.TipoDoc == "FA").Serie);
        }

        [Fact]
        public void Precos_TomadosDoProduto_ComDescontoENotaDeCredito()
        {
            // The price 100.004 is expected to show as 100 on the plan lines, with VAT 23 and the
            // reference copied over.
            int prod = new ArtigosServicos(TestHost.Cnn).Save(new Artigos { Referencia = "PREC-1", Descricao = "Propina", Preco = 100.004, Iva = 23 });
            var comDesconto = Linha(prod, new DateTime(2033, 10, 1));
            (comDesconto.Desconto, comDesconto.ValorNC, comDesconto.TxDescontoNC) = (10, 1, 5);
            // This line has only an NC rate and no ValorNC; it is expected to end at 100 with
            // ValorNC and its rate both set to 0.
            var semNC = Linha(prod, new DateTime(2033, 11, 1));
            semNC.TxDescontoNC = 5;
            // The third line points at product -1 and is expected to end with value 0.
            var plano = new PlanoPagamento(0, "Preços", 2033, new List<LinhasPlano> { comDesconto, semNC, Linha(-1, new DateTime(2033, 12, 1)) });
            planos.Save(plano);

            var agendas = new AgendaService();
            // One agenda line valued 50 on the first plan date, to see whether the price update
            // reaches agenda lines.
            int agenda = agendas.SaveAgenda(new Agenda(0, 2033, 3301, "233000001"), new List<LinhaAgenda> { new LinhaAgenda { IdPlano = plano.Id, IdProduto = prod, Valor = 50,
                DataFaturacaoEsperada = comDesconto.DataFaturacaoEsperada, LinhaGuid = "", DescricaoDocumento = "", IDdoc = "" } }, "ana");

            planos.AtualizarPrecosComBaseNoProduto(new List<PlanoPagamento> { plano }, "1", "ana", true);
            var l = planos.Get(plano.Id).LinhasPlano;
            // The agenda line at 50 is expected to become 90, and lines for the other two plan
            // dates appear with 100 and 0, in date order.
            Assert.Equal(new[] { 90d, 100d, 0d }, agendas.GetLinhasAgendas(agenda).OrderBy(x => x.DataFaturacaoEsperada).Select(x => x.Valor));
            Assert.Equal((100, 90, 5, 23, "PREC-1"), (l[0].PrSD, l[0].Valor, l[0].ValorNC, l[0].Iva, l[0].Referencia));
            Assert.Equal((100, 0, 0), (l[1].Valor, l[1].ValorNC, l[1].TxDescontoNC));
            Assert.Equal(0, l[2].Valor);
        }

        /// <summary>Runs host SQL with values @p0, @p1... on the database.</summary>
        static void Sql(string cnn, string sql, params object[] v)
        {
            // Each call opens and closes its own connection; values bind by position as @p0,
            // @p1..., and one CommandText may carry several statements.
            using (var db = new SqliteConnection(cnn))
            {
                db.Open();
                var cmd = db.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A users database with application 3: each user (id, name, e-mail, profiles) in its profiles.</summary>
        static string Utilizadores(params (int id, string nome, string email, string[] perfis)[] users)
        {
            // A new database with its own connection string, so its users stay apart from
            // TestHost.Cnn.
            var cnn = TestHost.NewDatabase();
            // Application 3 is the key every profile row below refers to.
            Sql(cnn, "INSERT INTO Aplicacao (PK_Aplicacao, Nome) VALUES (3, 'Inovar Alunos')");
            foreach (var u in users)
            {
                // NomesUtilizadores takes its values by column position: the id and then the
                // login.
                Sql(cnn, "INSERT INTO utilizador (PK_Utilizador, Login, Email) VALUES (@p0, @p1, @p2); INSERT INTO NomesUtilizadores VALUES (@p0, @p1)", u.id, u.nome, u.email);
                foreach (var perfil in u.perfis)
                    Sql(cnn, "INSERT INTO PerfilDaAplicacao (FK_Aplicacao, Nome) VALUES (3, @p1); INSERT INTO UtilizadorNoPerfil VALUES (@p0, last_insert_rowid())", u.id, perfil);
            }
            return cnn;
        }

        [Fact]
        public void Responsaveis_GuardadosPorAluno_ContribuicaoComDiferenca_CriadosParaOAluno()
        {
            var api = new ResponsaveisFinanceiros(TestHost.Cnn);
            int pai = api.Save(new Responsavel { IdAluno = 3501, Nif = "235000001", NomeResponsavel = "Pai", ContribuicaoPerc = 30 }, "ana");
            api.Save(new Responsavel { IdAluno = 3501, Nif = "235000002", ContribuicaoPerc = 40 }, "ana");
            double diferenca = 0;
            // 30 + 40 = 70, so the total is invalid and the difference reported is 100 - 70 = 30.
            Assert.False(api.TotalContribuicaoResponsaveisValido(3501, ref diferenca));
            Assert.Equal(30, diferenca);
            Assert.True(api.ExisteResponsavelAluno(0, "235000001", 3501));

            // The NIF ending 001 is already on the student, so it is expected to be updated (new
            // name, ModifiedBy rui) while keeping its 30, not the 99 passed; the new 003 at 30
            // brings the total to 30 + 40 + 30 = 100.
            api.CriarResponsaveisAluno(new List<Responsavel> {
                new Responsavel { IdAluno = 3501, Nif = "235000001", NomeResponsavel = "Pai Novo", ContribuicaoPerc = 99 },
                new Responsavel { IdAluno = 3501, Nif = "235000003", ContribuicaoPerc = 30 } }, 3501, "rui");
            Assert.True(api.TotalContribuicaoResponsaveisValido(3501, ref diferenca));
            Assert.Equal(("Pai Novo", 30d, "rui"), (api.Get(pai).NomeResponsavel, api.Get(pai).ContribuicaoPerc, api.Get(pai).ModifiedBy));
            Assert.Equal(3, api.GetResponsaveisAluno(3501).Count);

            var irmao = api.Get(api.Save(new Responsavel { IdAluno = 3502, Nif = "235000004", ContribuicaoPerc = 100 }, "ana"));
            // A responsible saved for student 3502 is passed for 3501: 3502 keeps its single row
            // and 3501 gains a fourth.
            api.CriarResponsaveisAluno(new List<Responsavel> { irmao }, 3501, "rui");
            Assert.Equal("235000004", Assert.Single(api.GetResponsaveisAluno(3502)).Nif);
            Assert.Equal(4, api.GetResponsaveisAluno(3501).Count);
        }

        [Fact]
        public void Responsaveis_AlteracaoNaFichaDoAlunoNotificada_EmailsGravados()
        {
            // The mother's postal code parts 4700 and 123 are expected to end up joined as
            // "4700-123".
            Sql(TestHost.Cnn, "INSERT INTO I_IdentAluno (PK_IdentAluno, NOME, MAE, NFiscalMAE, Email_Mae, CP4Mae, CP3Mae, PAI, NFiscalPAI) VALUES (3601, 'Rita', 'Marta', @p0, 'marta@mail.pt', '4700', '123', 'Paulo', '0')", "236000001");
            Sql(TestHost.Cnn, "INSERT INTO d_EncarregadoEducacao (nif, email, nome, residencia) VALUES (@p0, 'ee@mail.pt', 'Tio Rui', 'Rua A')", "236000002");
            var api = new ResponsaveisFinanceiros(TestHost.Cnn);
            int mae = api.Save(new Responsavel { IdAluno = 3601, Nif = "236000001", Parentesco = "Mãe", NomeResponsavel = "Marta", Email = "velho@mail.pt" }, "ana");
            int ee = api.Save(new Responsavel { IdAluno = 3601, Nif = "236000002", Parentesco = "EE", Email = "" }, "ana");
            var users = Utilizadores((36, "Sara", "sara@escola.pt", new[] { "Secretaria" }));
            int Mensagens() => InovarMais.Core.SQL.Q(TestHost.Cnn, "SELECT * FROM D_Mensagens WHERE Destinatario = 'sara@escola.pt'").Rows.Count;

            // The first check finds the responsibles out of line with the student record and sends
            // one message to the user's e-mail.
            api.VerificaAlteracaoResponsaveis(3601, "ana", 36, users);
            Assert.Equal(1, Mensagens());
            // Copies the mother's data from the student record and fills the EE row from
            // d_EncarregadoEducacao by NIF; after that, the second check is expected to send
            // nothing more.
            api.GravaEmailResponsaveis(3601, "ana", 36);
            Assert.Equal(("marta@mail.pt", "4700-123"), (api.Get(mae).Email, api.Get(mae).CodPostal));
            Assert.Equal(("ee@mail.pt", "Tio Rui", "Rua A"), (api.Get(ee).Email, api.Get(ee).NomeResponsavel, api.Get(ee).Morada));
            api.VerificaAlteracaoResponsaveis(3601, "ana", 36, users);
            Assert.Equal(1, Mensagens());
        }

        [Fact]
        public void Permissoes_GuardadasPorFuncionario_DocentesDeFora_Apagadas()
        {
            // Bruno has only the Docente profile and is expected to be left out; Carla also has
            // Pessoal Administrativo and stays in, and Admin (id 5) is expected not to be listed.
            var users = Utilizadores((5, "Admin", "", new[] { "Secretaria" }), (71, "Ana", "", new[] { "Secretaria" }),
                (72, "Bruno", "", new[] { "Docente" }), (73, "Carla", "", new[] { "Docente", "Pessoal Administrativo" }));
            Assert.Empty(new PermissoesService(TestHost.Cnn, "").GetAllPessoalConfiguracoes());
            var srv = new PermissoesService(TestHost.Cnn, users);
            // Clears permissions that other tests may have left in the shared database, so the
            // "none configured" check starts from empty.
            srv.DeleteAll();
            var todos = srv.GetAllPessoalConfiguracoes();
            Assert.Equal(new[] { "Ana", "Carla" }, todos.Select(f => f.Nome));
            Assert.False(srv.TemPermisssoesConfiguradas());

            todos[0].Permissoes.Single(p => p.Funcionalidade == TipoFuncionalidade.CriarNC).Permite = true;
            srv.SetFuncionariosConfiguracoes(todos.Take(1).ToList());
            Assert.True(srv.TemPermisssoesConfiguradas());
            var ana = srv.GetFuncionarioConfiguracoes(71);
            // Saving one permission is expected to store a row for every TipoFuncionalidade value,
            // with only CriarNC allowed.
            Assert.Equal(Enum.GetValues(typeof(TipoFuncionalidade)).Length, ana.Permissoes.Count);
            Assert.Equal(new[] { TipoFuncionalidade.CriarNC }, ana.Permissoes.Where(p => p.Permite).Select(p => p.Funcionalidade));
            Assert.Equal(ana.Permissoes.Count, new APIPermissoes(TestHost.Cnn).Get(71).Count);

            srv.DeleteAll();
            Assert.False(srv.TemPermisssoesConfiguradas());
        }

        [Fact]
        public void ClientesLocais_GuardadosPorAluno_EmailsUmPorAlunoEEntidade()
        {
            Sql(TestHost.Cnn, "INSERT INTO I_IdentAluno (PK_IdentAluno, NOME, NumeroProcesso, EmailInstitucional) VALUES (3801, 'Zé', 380, 'ze@escola.pt')");
            var srv = new ClienteService();
            // The customer is saved with an empty code first; the update then gives it C3801.
            srv.SaveClienteAluno(new AlunoCliente(0, 3801, ""), "ana");
            srv.AtualizaCodigoClienteAluno(3801, "C3801", "rui");
            Assert.Equal("C3801", srv.GetDicIdAlunoCliente(new List<int> { 3801 })[3801].Codigo);

            srv.SaveAlunoEmailInstitucional(new AlunoEmailInstitucional { IdAluno = 3801 }, "ana");
            // The second save for the same student is expected to update the existing row, leaving
            // a single row with EnvAmbos on.
            srv.SaveAlunoEmailInstitucional(new AlunoEmailInstitucional { IdAluno = 3801, EnvAmbos = true }, "ana");
            var email = Assert.Single(srv.GetAlunosEmailInstitucional(new List<int> { 3801 }));
            Assert.Equal(("Zé", 380, "ze@escola.pt", true), (email.NomeAluno, email.NumProcesso, email.EmailInstitucional, email.EnvAmbos));

            srv.SaveClienteContacto("E3801", "a@mail.pt", "ana");
            // A second contact for the same entity is expected to replace the first, keeping only
            // the last e-mail.
            srv.SaveClienteContacto("E3801", "b@mail.pt", "ana");
            Assert.Equal("b@mail.pt", Assert.Single(srv.GetDictCodCliClientesContactos(new List<string> { "E3801" })).Value.Email);
        }
    }
}
