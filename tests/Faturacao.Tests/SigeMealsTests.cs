/*
 * Checks how SIGEservice reads a month of meals from a SigeSoapServer holding two meal types and
 * six daily totals for three pupils. Rows are joined by pupil, meal type and fine flag, the access
 * settings choose consumed or booked meals, and a login the server rejects becomes a failed
 * result. Each test starts its own server and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Faturacao.Services;
using Stubs;
using Xunit;

namespace Faturacao.Tests
{
    public class SigeMealsTests
    {
        /// <summary>
        /// The server accepts only the user and password it is built with; passing another password
        /// makes the service's calls fail.
        /// </summary>
        static SigeSoapServer Servidor(string password = "<SIGE_PASSWORD>")
        {
            SigeSoapServer.TotalRefeicao T(int mes, int dia, long proc, long refeitorio, int consumidas, int marcadas, bool? multa) =>
                new SigeSoapServer.TotalRefeicao { Data = new DateTime(2024, mes, dia), Processo = proc, RefeitorioID = refeitorio, Consumidas = consumidas, Marcadas = marcadas, IsMulta = multa };
            return new SigeSoapServer("sigeuser", password, "<SIGE_SALT>",
                new[] { new SigeSoapServer.Refeitorio { ID = 1, Nome = "Almoço" }, new SigeSoapServer.Refeitorio { ID = 2, Nome = "Lanche" } },
                new[] { T(3, 4, 10, 1, 1, 1, false), T(3, 5, 10, 1, 1, 1, false), T(3, 6, 10, 1, 1, 0, false), T(3, 6, 11, 2, 0, 1, null), T(3, 7, 12, 1, 1, 0, null), T(4, 1, 10, 1, 5, 5, false) });
        }

        /// <summary>
        /// Renders each row as process/type/fine/consumed/booked, ordered by process then fine
        /// flag, so each assertion compares one string.
        /// </summary>
        static string Linhas(List<ExternalServices.Domain.RefeicoesConsumidas> l) =>
            string.Join(" ", l.OrderBy(x => x.processo).ThenBy(x => x.ComMulta).Select(x => $"{x.processo}/{x.TipoRefeicaoID}/{x.ComMulta}/{x.consumidas}/{x.Marcadas}"));

        [Fact]
        public void RefeicoesDoMes_ConsumidasJuntasPorAlunoTipoEMulta_ETiposDeRefeicao()
        {
            using (var sige = Servidor())
            {
                var svc = new SIGEservice(sige.Url);
                var r = svc.GetRefeicoesSIGE(2024, 3, null, null, new AcessoServico());

                Assert.True(r.Success);
                // consumed without booking is a fine, with or without IsMulta; pupil 11 ate nothing; April is out of the month
                Assert.Equal("10/1/False/2/2 10/1/True/1/0 12/1/True/1/0", Linhas(r.Dados));
                // Meal types come back keyed by refeitório ID with their names.
                Assert.Equal(new Dictionary<long, string> { { 1, "Almoço" }, { 2, "Lanche" } }, svc.GetTipoRefeicoes());
            }
        }

        [Fact]
        public void RefeicoesDoMes_SincMarcadas_FiltraPorMarcadasSemMultaAutomatica()
        {
            using (var sige = Servidor())
            {
                var r = new SIGEservice(sige.Url).GetRefeicoesSIGE(2024, 3, null, 31, new AcessoServico { SincRefeiMarcadasSIGE = true });
                // With SincRefeiMarcadasSIGE only rows with bookings remain and no fine is added:
                // pupil 10's two booked meals and pupil 11's unconsumed booking. The unbooked
                // meals of pupils 10 and 12 drop out.
                Assert.Equal("10/1/False/2/2 11/2/False/0/1", Linhas(r.Dados));
            }
        }

        [Fact]
        public void RefeicoesDoMes_ServicoRecusa_DevolveInsucesso()
        {
            using (var sige = Servidor("outra"))
            {
                var r = new SIGEservice(sige.Url).GetRefeicoesSIGE(2024, 3, 1, 5, new AcessoServico());
                // A rejected login gives Success false, no data and status BadRequest.
                Assert.False(r.Success);
                Assert.Null(r.Dados);
                Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
            }
        }
    }
}
