using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Payment plans, financial responsibles, staff permissions and local customers, from the host's call.</summary>
    public class ApiPlansTests
    {
        readonly PlanosDePagamento planos = new PlanosDePagamento(TestHost.Cnn);

        static LinhasPlano Linha(int produto, DateTime data) =>
            new LinhasPlano { IdProduto = produto, DataFaturacaoEsperada = data, AplicavelAte = data, NotaCredito = true };

        [Fact]
        public void Plano_GuardadoCopiadoParaOutroAnoComAsLinhas_LinhasApagadas()
        {
            int id = planos.Save(new PlanoPagamento(0, "Plano Cópia", 202324, new List<LinhasPlano> { Linha(7, new DateTime(2024, 2, 29)) }));
            Assert.True(planos.ExisteNomePlano(0, "Plano Cópia", 202324));
            Assert.False(planos.ExisteNomePlano(id, "Plano Cópia", 202324));

            var copia = planos.CopiarPlano(planos.Get(id), 202425);
            var l = Assert.Single(planos.Get(copia.Id).LinhasPlano);
            Assert.Equal((202425, copia.Id, new DateTime(2025, 2, 28), new DateTime(2025, 2, 28)), (copia.AnoLetivo, l.IdPlano, l.DataFaturacaoEsperada, l.DataPrevNC));
            Assert.Equal("Plano Cópia (1)", planos.CopiarPlano(copia, 202425).Nome);

            planos.DeleteLinhasPlano(id);
            Assert.Empty(planos.Get(id).LinhasPlano);
        }

        [Fact]
        public void Plano_AlunoComVariasLinhasContadoUmaVez()
        {
            int id = planos.Save(new PlanoPagamento(0, "Plano Alunos", 2031, new List<LinhasPlano>()));
            LinhaAgenda L() => new LinhaAgenda { IdPlano = id, IdProduto = 1, Descricao = "Propina", DataFaturacaoEsperada = new DateTime(2031, 10, 1), LinhaGuid = "", DescricaoDocumento = "", IDdoc = "" };
            var agendas = new AgendaService();
            agendas.SaveAgenda(new Agenda(0, 2031, 3101, "231000001"), new List<LinhaAgenda> { L(), L() }, "ana");
            agendas.SaveAgenda(new Agenda(0, 2031, 3102, "231000002"), new List<LinhaAgenda> { L() }, "ana");

            Assert.Equal(2, planos.GetNumAlunosAssociados(id));
            Assert.Equal(new[] { 3101, 3102 }, planos.GetDcIdsAlunosAssociados(2031)[id].Select(a => a.IdAluno).OrderBy(x => x));
        }

        [Fact]
        public void Series_PorDefeitoSoNosPlanosSemSeries_RecalcularRepoeTodas()
        {
            var ac = new AcessoServico(1, "231000009", "s", "", false, false);
            ac.TipoDocs.Add(new ConfigTipoDoc("FA", "FA", "Fatura", "A", ModuloFaturacao.Vendas, TipoDoc.Fatura, "D", true));
            new AcessoAoServico(TestHost.Cnn).Save(ac);
            int sem = planos.Save(new PlanoPagamento(0, "Sem séries", 2032, new List<LinhasPlano>()));
            var com = new PlanoPagamento(0, "Com séries", 2032, new List<LinhasPlano>());
            com.LstTiposSeries.Add(new SeriesDocs { TipoDoc = "FA", Serie = "X" });
            planos.Save(com);

            planos.AplicarSeriesPlanosSemSeries();
            Assert.Equal("A", planos.Get(sem).LstTiposSeries.Single(s => s.TipoDoc == "FA").Serie);
            Assert.Equal("X", Assert.Single(planos.Get(com.Id).LstTiposSeries).Serie);
            planos.RecalcularSeriesPlanos();
            Assert.Equal("A", planos.Get(com.Id).LstTiposSeries.Single(s => s.TipoDoc == "FA").Serie);
        }

        [Fact]
        public void Precos_TomadosDoProduto_ComDescontoENotaDeCredito()
        {
            int prod = new ArtigosServicos(TestHost.Cnn).Save(new Artigos { Referencia = "PREC-1", Descricao = "Propina", Preco = 100.004, Iva = 23 });
            var comDesconto = Linha(prod, new DateTime(2033, 10, 1));
            (comDesconto.Desconto, comDesconto.ValorNC, comDesconto.TxDescontoNC) = (10, 1, 5);
            var semNC = Linha(prod, new DateTime(2033, 11, 1));
            semNC.TxDescontoNC = 5;
            var plano = new PlanoPagamento(0, "Preços", 2033, new List<LinhasPlano> { comDesconto, semNC, Linha(-1, new DateTime(2033, 12, 1)) });
            planos.Save(plano);

            var agendas = new AgendaService();
            int agenda = agendas.SaveAgenda(new Agenda(0, 2033, 3301, "233000001"), new List<LinhaAgenda> { new LinhaAgenda { IdPlano = plano.Id, IdProduto = prod, Valor = 50,
                DataFaturacaoEsperada = comDesconto.DataFaturacaoEsperada, LinhaGuid = "", DescricaoDocumento = "", IDdoc = "" } }, "ana");

            planos.AtualizarPrecosComBaseNoProduto(new List<PlanoPagamento> { plano }, "1", "ana", true);
            var l = planos.Get(plano.Id).LinhasPlano;
            Assert.Equal(new[] { 90d, 100d, 0d }, agendas.GetLinhasAgendas(agenda).OrderBy(x => x.DataFaturacaoEsperada).Select(x => x.Valor));
            Assert.Equal((100, 90, 5, 23, "PREC-1"), (l[0].PrSD, l[0].Valor, l[0].ValorNC, l[0].Iva, l[0].Referencia));
            Assert.Equal((100, 0, 0), (l[1].Valor, l[1].ValorNC, l[1].TxDescontoNC));
            Assert.Equal(0, l[2].Valor);
        }
    }
}
