/*
 * Exercises the billing path against a database reached through TestHost.Cnn. An agenda is saved
 * with lines, and each line is split among the student's financial responsibles by percentage. The
 * lines become sales documents per responsible, WsFaturacaoDocumentosV2 issues them, and
 * VerificaRecuperaDocumentos writes the issued ids back onto the lines. Later tests build on that
 * state to check credit notes, receipts, current accounts, pending and settled lines, and the
 * payment map. The helpers run in a fixed order, AgendaComResponsaveis first and Fatura second,
 * and each test passes its own student number so the agenda, NIFs and product references it
 * creates are its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Billing agendas, the sales documents made from them, current accounts.</summary>
    public class BillingTests
    {
        /// <summary>
        /// Two fixed dates one month apart: Out is the expected billing and document date of most
        /// lines, and Nov is a later one used for extra lines and credit notes.
        /// </summary>
        static readonly DateTime Out = new DateTime(2024, 10, 1), Nov = new DateTime(2024, 11, 1);

        /// <summary>
        /// The read of TestHost.Cnn is discarded; it only makes sure TestHost is touched whenever
        /// xUnit builds this class for a test.
        /// </summary>
        public BillingTests() { _ = TestHost.Cnn; }

        /// <summary>
        /// Builds an unsaved agenda line whose expected and applicable dates are the same and whose
        /// PrSD equals Valor. The text fields start as empty strings, and an empty LinhaGuid is
        /// also the state a line returns to when its request was never processed.
        /// </summary>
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

            // Grouping is by product and expected date. The two product-10 lines on Out form one
            // group holding responsibles 1 and 2, while product 11 and the product-10 line on Nov
            // stay alone, giving 3 groups; a group of one line has Linhas null.
            var grupos = new FaturacaoService().DevLinhasAgendaAgrupada(srv.GetAgenda(id), TestHost.Cnn, false);
            Assert.Equal(3, grupos.Count);
            var g = grupos.Single(x => x.LinhaPrincipal.IdProduto == 10 && x.LinhaPrincipal.DataFaturacaoEsperada == Out);
            Assert.Equal(new[] { 1, 2 }, g.Linhas.Select(x => x.IdResponsavel));
            Assert.Null(grupos.Single(x => x.LinhaPrincipal.IdProduto == 11).Linhas);

            // Change detection compares the in-memory agenda with what is stored. Right after its
            // own save nothing differs, but once a reloaded copy is saved by another user the
            // stale object reports a change, through both the single and the list overload.
            Assert.False(srv.VerificaSeHaAlteracoesPorOutroUtilizador(minha));
            srv.SaveAgenda(srv.GetAgenda(id), "rui");
            Assert.True(srv.VerificaSeHaAlteracoesPorOutroUtilizador(minha));
            Assert.True(srv.VerificaSeHaAlteracoesPorOutroUtilizador(new List<Agenda> { minha }));
        }

        /// <summary>A student with two responsibles (60% and 40%) and an agenda with two products applied to them.</summary>
        internal static Agenda AgendaComResponsaveis(int aluno, out Dictionary<int, Artigos> produtos, out Dictionary<int, Responsavel> resps)
        {
            var artigos = new ArtigosServicos(TestHost.Cnn);
            int prop = artigos.Save(new Artigos { Referencia = "P" + aluno, Descricao = "Propina", Preco = 100 });
            int livro = artigos.Save(new Artigos { Referencia = "L" + aluno, Descricao = "Livro", Preco = 30 });
            var api = new ResponsaveisFinanceiros(TestHost.Cnn);
            // Two responsibles with 60 and 40 percent. Their NIFs are "21" plus the student number
            // plus 1 or 2, and the agenda uses a final 9, so for student 8201 they are 2182011,
            // 2182012 and 2182019.
            foreach (var (nome, nif, perc) in new[] { ("Ana", "21" + aluno + "1", 60), ("Rui", "21" + aluno + "2", 40) })
                api.Save(new Responsavel(0, aluno, nome, nif, perc, false, "Outro", "", "", "", "", "", "", false, nif, nif), "t");

            var srv = new AgendaService();
            var ag = new Agenda(0, 2024, aluno, "21" + aluno + "9");
            srv.SaveAgenda(ag, null, "t");
            // Lines are applied with responsible 0 and are split here: the 100 product becomes 60
            // and 40 and the 30 product 18 and 12, four lines in all, as the billing test checks.
            Assert.True(srv.AplicarLinhaAgenda(ag, Linha(0, prop, Out, 0, 100), TestHost.Cnn, "t", false));
            Assert.True(srv.AplicarLinhaAgenda(ag, Linha(0, livro, Out, 0, 30), TestHost.Cnn, "t", false));
            produtos = artigos.GetDcArtigos(false);
            resps = api.GetResponsaveisAluno(aluno).ToDictionary(x => x.Id);
            return ag;
        }

        /// <summary>As the host bills an agenda: documents grouped by responsible, issued, then recovered onto the agenda lines;
        /// returns the issued documents.</summary>
        internal static List<Documento> Fatura(Agenda ag, AcessoServico ac, Dictionary<int, Artigos> produtos, Dictionary<int, Responsavel> resps)
        {
            var srv = new AgendaService();
            var fs = new FaturacaoService();
            var linhas = srv.GetLinhasAgendas(ag.ID);
            // Grouped generation makes one document per responsible from the lines read just
            // above, with the agenda's NIF as the client data passed in and Out as both dates.
            var docs = fs.GeraListaDocumentosAgendaAgrupado(ag.ID, 2024, new DadosCliente { Nif = ag.NIF, Nome = "Eva" }, "FA", Out, Out, produtos, resps, linhas, false, TestHost.Cnn, false);
            // Guids go onto the documents and their lines, and the lines are saved with them
            // before any document is issued, so the recovery step at the end can match each issued
            // document back to its lines by guid.
            fs.AtribuirGuidsDocumentosLinhaAgenda(docs, ac);
            foreach (var l in linhas) srv.SaveLinhaAgenda(l, "t");
            var ws = new WsFaturacaoDocumentosV2(ac);
            var criados = docs.Select(d => ws.CriaDocumento(d, TestHost.Cnn, "t")).ToList();
            Assert.All(criados, r => Assert.True(r.Success, r.Message));
            // Recovery writes each issued document's id and description onto its lines, where the
            // billing test expects IDdoc and "FA A/" plus the number; the returned documents are
            // the Dados of each issue result.
            srv.VerificaRecuperaDocumentos(new List<Agenda> { ag }, TestHost.Cnn, ac, false, "t");
            return criados.Select(r => r.Dados).ToList();
        }

        [Fact]
        public void DocumentosDaAgenda_PorResponsavel_EmitidosERegistadosComALinha()
        {
            var ac = TestHost.GravaAcessoFaturacao();
            var ag = AgendaComResponsaveis(8201, out var produtos, out var resps);
            var linhas = new AgendaService().GetLinhasAgendas(ag.ID);
            // Ordered by responsible and then value, the four lines are 18 and 60 for the first
            // responsible (60% of 30 and of 100) and 12 and 40 for the second.
            Assert.Equal(new[] { 18.0, 60.0, 12.0, 40.0 }, linhas.OrderBy(l => l.IdResponsavel).ThenBy(l => l.Valor).Select(l => l.Valor));
            // Individual generation makes one document per line, so 4; each is dated Out although
            // Nov is passed as the first date.
            var individuais = new FaturacaoService().GeraListaDocumentosAgendaIndividual(ag.ID, 2024, new DadosCliente { Nif = ag.NIF }, "FA", Nov, Out, produtos, resps, linhas, false, TestHost.Cnn, false);
            Assert.Equal(4, individuais.Count);
            Assert.All(individuais, d => Assert.Equal(Out, d.DataDoc));
            var aluno = new DadosCliente { Nif = ag.NIF };
            // With FaturarEmNomeAluno set on one responsible, both generators run with the
            // student's client data, and the only check is that the passed DadosCliente still has
            // IdResponsavel 0. The flag is cleared again so Fatura bills each responsible.
            resps.Values.First().FaturarEmNomeAluno = true;
            new FaturacaoService().GeraListaDocumentosAgendaIndividual(ag.ID, 2024, aluno, "FA", Nov, Out, produtos, resps, linhas, false, TestHost.Cnn, false);
            new FaturacaoService().GeraListaDocumentosAgendaAgrupado(ag.ID, 2024, aluno, "FA", Out, Out, produtos, resps, linhas, false, TestHost.Cnn, false);
            Assert.Equal(0, aluno.IdResponsavel);
            resps.Values.First().FaturarEmNomeAluno = false;

            var docs = Fatura(ag, ac, produtos, resps);
            // One document per responsible: 60+18 = 78 for the 60% responsible and 40+12 = 52 for
            // the other, ordered by NIF ending 1 then 2, all in series A.
            Assert.Equal(new[] { 78.0, 52.0 }, docs.OrderBy(d => d.Cliente.Nif).Select(d => d.TotalDocumento));
            Assert.All(docs, d => Assert.Equal("A", d.Serie));
            var guardados = new DocumentosVendaService().GetDocumentosAgenda(ag.ID);
            Assert.Equal(2, guardados.Count);
            // Every agenda line points at one of the two stored documents through IDdoc and
            // carries the description "FA A/" plus that document's number.
            Assert.All(new AgendaService().GetLinhasAgendas(ag.ID), l => Assert.Contains(guardados, d => d.ExternalIDdoc == l.IDdoc && l.DescricaoDocumento == "FA A/" + d.Numero));
            Assert.Equal(ag.ID, new DocumentosGeralService().GetIdAgendaDoDocumento(guardados[0].ExternalIDdoc));
            // The agenda's current-account debits add up to the full billed 100 + 30 = 130.
            Assert.Equal(130, new DocumentosGeralService().GetContaCorrenteAgenda(ag.ID, ac).Sum(c => c.Debito));
        }

        [Fact]
        public void NotasDeCredito_SoParaLinhasFaturadas_ContraAFatura()
        {
            var ac = TestHost.GravaAcessoFaturacao();
            var ag = AgendaComResponsaveis(8202, out var produtos, out var resps);
            Fatura(ag, ac, produtos, resps);
            var srv = new AgendaService();
            var fs = new FaturacaoService();
            // The 60 line is the first responsible's share of the 100 product, already billed by
            // Fatura, and gets a credit of 20.
            var credito = srv.GetLinhasAgendas(ag.ID).First(l => l.Valor == 60);
            credito.NC = true; credito.ValorNC = 20;
            srv.SaveLinhaAgenda(credito, "t");
            // A second credit line for the same product and responsible that was never billed, so
            // it has no IDdoc.
            var semDoc = Linha(0, credito.IdProduto, Nov, credito.IdResponsavel, 60);
            semDoc.NC = true; semDoc.ValorNC = 20; semDoc.AgendaID = ag.ID;
            srv.SaveLinhaAgenda(semDoc, "t");

            // Only one credit-note group comes out, for the billed line, with its value negated to
            // -20.
            var grupoNC = Assert.Single(fs.DevLinhasAgendaAgrupada(ag, TestHost.Cnn, true), g => g.SaoNotasDeCredito);
            Assert.Equal(-20, grupoNC.LinhaPrincipal.Valor);
            // With the fourth argument false no credit note is produced. With true exactly one is
            // produced, tied to the credited line's invoice by NumDocOriginal, totalling a
            // positive 20 in series A, and the service issues it as type NC.
            Assert.Empty(fs.GeraListaNotasDeCredito(Nov, new List<Agenda> { ag }, TestHost.Cnn, false, "NC"));
            var nc = Assert.Single(fs.GeraListaNotasDeCredito(Nov, new List<Agenda> { ag }, TestHost.Cnn, true, "NC"));
            Assert.Equal(credito.IDdoc, nc.NumDocOriginal);
            Assert.Equal(20, nc.TotalDocumento);
            Assert.Equal("A", nc.Serie);
            var r = new WsFaturacaoDocumentosV2(ac).CriaDocumento(nc, TestHost.Cnn, "t");
            Assert.True(r.Success, r.Message);
            Assert.Equal("NC", r.Dados.TipoDocumento);
        }

        [Fact]
        public void ContaCorrente_Extrato_LinhasPendentesELiquidadas_RecebimentosPorModo()
        {
            var ac = TestHost.GravaAcessoFaturacao();
            var ag = AgendaComResponsaveis(8301, out var produtos, out var resps);
            var docs = Fatura(ag, ac, produtos, resps);
            Documento ana = docs.Single(d => d.TotalDocumento == 78), rui = docs.Single(d => d.TotalDocumento == 52);
            var pago = new DateTime(2024, 11, 13);
            // The MB payment mode is recorded with the service first; a receipt with that mode,
            // dated pago, then settles the 78 invoice in full.
            Assert.True(new DocumentosBaseV3(ac).GravaModoPagamento(new ModosPagamento("MB", "Multibanco", "")).Success);
            Assert.NotNull(new WsFaturacaoDocumentosV2(ac).CriaRecibo(new List<Documento> { ana }, "MB", "A", "RE", out string msg, "", pago, "t", "", ""));
            var fs = new FaturacaoService();

            // For the paid NIF between Out and pago the header shows debit 78, credit 78 and
            // balance 0. The details are an FA with 2 entries in ListaPen and an RE whose Obs
            // begins with "FA A\" plus the invoice number.
            var cc = Assert.Single(fs.GetContaCorrenteGeral(TestHost.Cnn, ana.Cliente.Nif, Out, pago, true, false));
            Assert.Equal((78.0, 78.0, 0.0), (cc.LinhaCabecalho.Debito, cc.LinhaCabecalho.Credito, cc.LinhaCabecalho.Saldo));
            Assert.Equal(new[] { "FA", "RE" }, cc.LinhasDetalhe.Select(l => l.TipoDoc));
            Assert.Equal(2, cc.LinhasDetalhe[0].ListaPen.Count);
            Assert.StartsWith("FA A\\" + ana.Numero, cc.LinhasDetalhe[1].Obs);
            var series = new DocumentosGeralService();
            // After RE series A is saved with its second flag false, the call with the last two
            // arguments set to false and true lists only the FA. The config is then saved back
            // with both flags true.
            series.SaveSerieConfig(new SerieConfig(0, "RE", "A", true, false), "t");
            Assert.Equal("FA", Assert.Single(Assert.Single(fs.GetContaCorrenteGeral(TestHost.Cnn, ana.Cliente.Nif, Out, pago, false, true)).LinhasDetalhe).TipoDoc);
            series.SaveSerieConfig(new SerieConfig(0, "RE", "A", true, true), "t");

            // The unpaid 52 invoice leaves a balance of 52. Once SaveDocumentoIncobravel marks it
            // uncollectable, the same query returns a header with balance 0 and no detail lines.
            var porNif = fs.GetContaCorrenteGeralByNIF(TestHost.Cnn, rui.Cliente.Nif);
            Assert.True(porNif.Success, porNif.Message);
            Assert.Equal(52, Assert.Single(porNif.Dados).LinhaCabecalho.Saldo);
            new DocumentosGeralService().SaveDocumentoIncobravel("FA", "A", rui.Numero, "t");
            var semIncobravel = Assert.Single(fs.GetContaCorrenteGeralByNIF(TestHost.Cnn, rui.Cliente.Nif).Dados);
            Assert.Equal((0.0, 0), (semIncobravel.LinhaCabecalho.Saldo, semIncobravel.LinhasDetalhe.Count));

            // The paid invoice's history record is stored on the agenda, after which the agenda's
            // current account for that NIF sums to a zero balance.
            var hist = fs.GetDicIdDocDocumentosHistorico(TestHost.Cnn, new DadosFiltro(new List<string> { ana.IDdoc }))[ana.IDdoc];
            fs.GravaDocumentoVendaNaAgenda(hist, ag.ID, ac, TestHost.Cnn, "t", 8301);
            Assert.Equal(0, new DocumentosGeralService().GetContaCorrenteAgenda(ag.ID, ac).Where(c => c.NifCliente == ana.Cliente.Nif).Sum(c => c.Saldo));

            // Pending lines by NIF still list the uncollectable invoice's 2 lines but nothing for
            // the paid NIF, whose invoice shows a single settlement of 78.
            var pendentes = fs.GetDcNifLinhasPendendentes(TestHost.Cnn);
            Assert.Equal(2, pendentes[rui.Cliente.Nif].Count);
            Assert.False(pendentes.ContainsKey(ana.Cliente.Nif));
            Assert.Equal(78, Assert.Single(fs.GetDcIdDocLinhasLiquidacao(TestHost.Cnn)[ana.IDdoc]).ValorRecebido);

            // Payments received on pago grouped by mode: a single Multibanco row of 78 for the
            // paid NIF.
            var mapa = Assert.Single(fs.GetMapaRecebimentosModoPagamento(TestHost.Cnn, pago, pago, "0", true));
            Assert.Equal(("Multibanco", 78.0, ana.Cliente.Nif), (mapa.ModoPag, mapa.Total, mapa.Nif));
        }

        [Fact]
        public void CriaLinhas_ValorRepartidoPelasQuotas_OResponsavelDoProdutoFicaComTudo()
        {
            var srv = new AgendaService();
            var ag = new Agenda(5, 2024, 1, "");
            // R builds an in-memory responsible with a percentage and assigned product ids;
            // nothing is saved, and agenda 5 is only passed as a value.
            static Responsavel R(int id, double perc, params int[] produtos) => new Responsavel { Id = id, ContribuicaoPerc = perc, IdsProdutos = produtos.ToList() };
            var linha = Linha(1, 7, Out, 0, 50);

            // The 50 line is split by quota, 70% giving 35 and 30% giving 15, and the 0%
            // responsible gets no line.
            var repartidas = srv.CriaLinhas(ag, linha, new List<Responsavel> { R(1, 70), R(2, 30), R(3, 0) }, null);
            Assert.Equal(new[] { (1, 35.0), (2, 15.0) }, repartidas.Select(l => (l.IdResponsavel, l.Valor)));
            // When a responsible lists product 7 in IdsProdutos, that responsible alone receives
            // the whole 50, whatever the quotas.
            Assert.Equal((2, 50.0), srv.CriaLinhas(ag, linha, new List<Responsavel> { R(1, 70), R(2, 30, 7) }, null).Select(l => (l.IdResponsavel, l.Valor)).Single());
            // If every responsible has 0%, a single line is kept with IdResponsavel 0.
            Assert.Equal(0, Assert.Single(srv.CriaLinhas(ag, linha, new List<Responsavel> { R(3, 0) }, null)).IdResponsavel);
            // With LinhaGuid set and no responsibles at all, CriaLinhas returns null instead of a
            // list.
            linha.LinhaGuid = "pedido";
            Assert.Null(srv.CriaLinhas(ag, linha, new List<Responsavel>(), null));
        }

        [Fact]
        public void AplicarPlano_AgendaNova_UmaLinhaPorResponsavelComAQuota()
        {
            var artigos = new ArtigosServicos(TestHost.Cnn);
            var api = new ResponsaveisFinanceiros(TestHost.Cnn);
            foreach (var (nif, perc) in new[] { ("218501001", 60), ("218501002", 40) })
                api.Save(new Responsavel { IdAluno = 8501, Nif = nif, ContribuicaoPerc = perc }, "t");
            var plano = new List<LinhasPlano>();
            // Three plan lines, one product each, of 185.50, 185.50 and 42.30, billed in three
            // consecutive months.
            foreach (var (valor, mes) in new[] { (185.50, 10), (185.50, 11), (42.30, 12) })
                plano.Add(new LinhasPlano { IdProduto = artigos.Save(new Artigos { Referencia = "PL" + mes, Descricao = "Propina" }), Valor = valor,
                                            DataFaturacaoEsperada = new DateTime(2025, mes, 1), AplicavelAte = new DateTime(2025, mes, 1) });
            int idPlano = new PlanosDePagamento(TestHost.Cnn).Save(new PlanoPagamento(0, "Plano 8501", 2025, plano));

            var ag = new AgendaService().AplicarPlano(idPlano, 8501, 2025, new DateTime(2025, 9, 1), "218501009", false, false, TestHost.Cnn, "t");
            var linhas = new AgendaService().GetLinhasAgendas(ag.ID);
            // 60% gives 111.3, 111.3 and 25.38, and 40% gives 74.2, 74.2 and 16.92 (42.30 × 0.4).
            // The six lines sum back to the plan's 413.30 once rounded to cents.
            Assert.Equal(new[] { 111.3, 111.3, 25.38, 74.2, 74.2, 16.92 }, linhas.OrderBy(l => l.IdResponsavel).ThenBy(l => l.DataFaturacaoEsperada).Select(l => l.Valor));
            Assert.Equal(413.30, Math.Round(linhas.Sum(l => l.Valor), 2));
            // a plan that no longer exists, for a student with no agenda that year
            Assert.Null(new AgendaService().AplicarPlano(999999, 8502, 2025, new DateTime(2025, 9, 1), "218502009", false, false, TestHost.Cnn, "t"));
        }

        [Fact]
        public void PedidoQueOServicoNaoProcessou_LinhaVoltaASerFaturavel()
        {
            var ac = TestHost.GravaAcessoFaturacao();
            var srv = new AgendaService();
            var ag = new Agenda(0, 2024, 8401, "218401009");
            var linha = Linha(1, 7, Out, 0);
            // A fresh guid the service has never seen marks a request that was sent but never
            // processed.
            linha.LinhaGuid = Guid.NewGuid().ToString();
            // a request the service did turn into a document, of a type not recovered onto lines, keeps its guid
            var nc = new Documento { TipoDocumento = "NC", Serie = "A", DataDoc = Out, DocGuid = Guid.NewGuid().ToString(), Cliente = new DadosCliente { Nif = ag.NIF, NIFFaturacao = ag.NIF, Nome = "Eva" } };
            nc.LinhasDoc.Add(new LinhasDocumento("P1", "Propina", 100, 0, 0, 1, true, 100));
            Assert.True(new WsFaturacaoDocumentosV2(ac).CriaDocumento(nc, TestHost.Cnn, "t").Success);
            var feita = Linha(1, 8, Out, 0);
            feita.LinhaGuid = nc.DocGuid;
            srv.SaveAgenda(ag, new List<LinhaAgenda> { linha, feita }, "t");

            // Recovery returns no document. The line with the unknown guid has its LinhaGuid
            // cleared to "" so it can be billed again, while the line matched to the NC keeps the
            // NC's guid.
            Assert.Empty(srv.VerificaRecuperaDocumentos(new List<Agenda> { ag }, TestHost.Cnn, ac, false, "t"));
            Assert.Equal(new[] { "", nc.DocGuid }, srv.GetLinhasAgendas(ag.ID).OrderBy(l => l.IdProduto).Select(l => l.LinhaGuid));
        }

        [Fact]
        public void SemDadosDeAcesso_ContaCorrenteNaoChamaOServico()
        {
            var api = new AcessoAoServico(TestHost.Cnn);
            try
            {
                // With this access record in place, the by-NIF query fails with "Sem dados de
                // acesso" and the ranged query returns nothing; the finally block saves the usual
                // access again for the other tests.
                api.Save(new AcessoServico(1, TestHost.NifEscola, "", TestHost.Invoicing.Url, false, false));
                var r = new FaturacaoService().GetContaCorrenteGeralByNIF(TestHost.Cnn, "213000001");
                Assert.Equal((false, "Sem dados de acesso"), (r.Success, r.Message));
                Assert.Empty(new FaturacaoService().GetContaCorrenteGeral(TestHost.Cnn, "213000001", Out, Nov, true, false));
            }
            finally { TestHost.GravaAcessoFaturacao(); }
        }
    }
}
