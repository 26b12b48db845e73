/*
 * Tests three rules against the shared test database: the IBAN check-digit test, agenda saving,
 * and the delete guard on products. An agenda that already exists for a student and year is kept
 * as it was, and a product that a payment plan uses can't be deleted.
 */
using System;
using System.Collections.Generic;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.Helpers;
using Xunit;

namespace Faturacao.Tests
{
    public class ServiceRulesTests
    {
        /// <summary>
        /// Reading TestHost.Cnn makes sure the shared database and every connection string are set
        /// before a service is built.
        /// </summary>
        public ServiceRulesTests() { _ = TestHost.Cnn; }

        [Fact]
        public void Utils_IsValidateIBAN_ChecksMod97()
        {
            Assert.True(Utils.IsValidateIBAN("PT50 0002 0123 1234 5678 9015 4"));
            // This IBAN differs from the valid one only in its last digit, so the mod-97 check
            // over the rearranged number no longer gives 1.
            Assert.False(Utils.IsValidateIBAN("PT50 0002 0123 1234 5678 9015 5"));
        }

        [Fact]
        public void AgendaService_SaveAgenda_SavedAgendaOfSameStudentAndYearWins()
        {
            var srv = new AgendaService();
            var linha = new LinhaAgenda { Descricao = "Propina", IdProduto = 1, DataFaturacaoEsperada = new DateTime(2024, 10, 1), LinhaGuid = "", DescricaoDocumento = "", IDdoc = "" };
            int first = srv.SaveAgenda(new Agenda(0, 2024, 991, "123456789"), new List<LinhaAgenda> { linha }, "ana");
            // Same student 991 and year 2024 with another NIF and other lines: the save returns
            // the first agenda's id and leaves its NIF and lines as they were.
            int second = srv.SaveAgenda(new Agenda(0, 2024, 991, "987654321"), new List<LinhaAgenda> { new LinhaAgenda { Descricao = "Outra" } }, "rui");

            Assert.Equal(first, second);
            Assert.Equal("123456789", srv.GetAgenda(991, 2024).NIF);
            Assert.Equal("Propina", Assert.Single(srv.GetLinhasAgendas(first)).Descricao);
        }

        [Fact]
        public void ArtigosServicos_PodeApagar_RefusesProductUsedByAPlan()
        {
            var artigos = new ArtigosServicos(TestHost.Cnn);
            int usado = artigos.Save(new Artigos { Referencia = "P1", Descricao = "Propina" });
            int livre = artigos.Save(new Artigos { Referencia = "P2", Descricao = "Livro" });
            // The plan's only line points at the first product, so that product is used and the
            // second is free.
            new PlanosDePagamento(TestHost.Cnn).Save(new PlanoPagamento(0, "Plano A", 2024, new List<LinhasPlano> { new LinhasPlano { IdProduto = usado } }));

            Assert.False(artigos.PodeApagar(usado));
            Assert.True(artigos.PodeApagar(livre));
        }
    }
}
