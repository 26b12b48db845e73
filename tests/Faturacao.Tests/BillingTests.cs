using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Billing agendas, the sales documents made from them, current accounts (issue 8, jobs 1-3).</summary>
    public class BillingTests
    {
        static readonly DateTime Out = new DateTime(2031, 10, 1), Nov = new DateTime(2031, 11, 1);

        public BillingTests() { _ = TestHost.Cnn; }

        static LinhaAgenda Linha(int plano, int produto, DateTime data, int resp, double valor = 100) => new LinhaAgenda
        {
            IdPlano = plano, IdProduto = produto, DataFaturacaoEsperada = data, DataAplicavel = data, IdResponsavel = resp, Valor = valor, PrSD = valor,
            Quantidade = 1, Descricao = "Produto " + produto, LinhaGuid = "", DescricaoDocumento = "", IDdoc = "", IdDocNC = ""
        };

        [Fact]
        public void Agenda_GravadaComLinhas_AlteracaoDeOutroDetetada_LinhasAgrupadas()
        {
            var srv = new AgendaService();
            var minha = new Agenda(0, 2031, 8101, "211111111");
            int id = srv.SaveAgenda(minha, new List<LinhaAgenda> { Linha(1, 10, Out, 1), Linha(1, 10, Out, 2), Linha(1, 11, Out, 0), Linha(1, 10, Nov, 0) }, "ana");

            var grupos = new FaturacaoService().DevLinhasAgendaAgrupada(srv.GetAgenda(id), TestHost.Cnn, false);
            Assert.Equal(3, grupos.Count);
            var g = grupos.Single(x => x.LinhaPrincipal.IdProduto == 10 && x.LinhaPrincipal.DataFaturacaoEsperada == Out);
            Assert.Equal(new[] { 1, 2 }, g.Linhas.Select(x => x.IdResponsavel));
            Assert.Null(grupos.Single(x => x.LinhaPrincipal.IdProduto == 11).Linhas);

            Assert.False(srv.VerificaSeHaAlteracoesPorOutroUtilizador(minha));
            srv.SaveAgenda(srv.GetAgenda(id), "rui");
            Assert.True(srv.VerificaSeHaAlteracoesPorOutroUtilizador(minha));
            Assert.True(srv.VerificaSeHaAlteracoesPorOutroUtilizador(new List<Agenda> { minha }));
        }
    }
}
