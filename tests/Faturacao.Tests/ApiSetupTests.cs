/*
 * Exercises the set-up side of the program against the shared test database TestHost.Cnn. It
 * covers the access-settings record with id 1, the update run that rewrites it, the document types
 * and series read from it, local and external products, per-cycle product settings, products sent
 * to the ERP, and families with their subfamilies. Several tests start from TestHost.Acesso1() and
 * read back through the AcessoAoServico field, so both the object it hands out and the stored row
 * matter. Codes and references carry an API1 prefix, which sets these rows apart from others in
 * the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Services;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
using Faturacao.Logs;
using Faturacao.Services;
using InovarMais.Core;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Set-up, access settings, products and families, from the host's calls.</summary>
    public class ApiSetupTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets a fresh AcessoAoServico.
        /// Acesso_GravadoELido_EmCacheAteGravarDeNovo shows that Get(1) may still return the very
        /// object TestHost.Acesso1() gave.
        /// </summary>
        readonly AcessoAoServico aas = new AcessoAoServico(TestHost.Cnn);

        [Fact]
        public void Atualizacoes_UmaVez_ESoComOAcesso1()
        {
            var ac = TestHost.Acesso1();
            // The old host is set on the in-memory record and then saved by Troca, so the update
            // run has a value to replace.
            ac.EmailSMTP = "smtp-antigo.example";
            // record 1 moved aside to id -1 and back
            void Troca(int id) { SQL.X(TestHost.Cnn, "UPDATE AcessoServicoStructure SET Id = -Id WHERE Id IN (1, -1)"); ac.Id = id; aas.Save(ac); }

            // With the row parked at -1 there is no record 1, and the run is expected to write no
            // Inovar_ATv4 log.
            Troca(-1);
            new AtualizacoesService(TestHost.Cnn).Run();
            Assert.Null(new LogsService().GetLogGenerico("Inovar_ATv4"));

            // Back at id 1, the run is expected to replace the old SMTP host with
            // mail.servidor.example and to log Inovar_ATv1.
            Troca(1);
            new AtualizacoesService(TestHost.Cnn).Run();
            Assert.Equal("mail.servidor.example", aas.Get(1).EmailSMTP);
            Assert.NotNull(new LogsService().GetLogGenerico("Inovar_ATv1"));

            // The log rows are deleted and the old host is saved again, yet a third run is still
            // expected to leave the host alone. So whatever keeps the update from repeating is not
            // only these LogFat rows.
            SQL.X(TestHost.Cnn, "DELETE FROM LogFat WHERE ActionDetailsDescription LIKE 'Inovar_ATv%'");
            ac.EmailSMTP = "smtp-antigo.example";
            aas.Save(ac);
            new AtualizacoesService(TestHost.Cnn).Run();
            Assert.Equal("smtp-antigo.example", aas.Get(1).EmailSMTP);
        }

        [Fact]
        public void Acesso_GravadoELido_EmCacheAteGravarDeNovo()
        {
            var ac = TestHost.Acesso1();
            // Get(1) returns the same instance TestHost.Acesso1() gave, and that instance carries
            // the default subject for sales documents.
            Assert.Same(ac, aas.Get(1));
            Assert.Equal("Documentos de venda", ac.AssuntoDocsVenda);

            ac.EmailEscola = "secretaria@escola.example";
            aas.Save(ac);
            // After Save, Get(1) returns a new object read back from the database, and it carries
            // the changed school e-mail.
            var lido = aas.Get(1);
            Assert.NotSame(ac, lido);
            Assert.Equal("secretaria@escola.example", lido.EmailEscola);
        }

        [Fact]
        public void TiposDocPredefinidos_UmaVez_SoSemConfiguracaoPropria()
        {
            var ac = TestHost.Acesso1();
            ac.TipoDocs = new List<ConfigTipoDoc> { new ConfigTipoDoc("FA", "FA", "Fatura", "", ModuloFaturacao.Vendas, TipoDoc.SemIdentificacao, "", true) };
            ac.Nif = "600063500";
            aas.Save(ac);
            // Under a NIF other than TestHost.NifEscola, the one own FA type comes back as the
            // only type.
            Assert.Single(aas.GetConfiguracaoTipoDocs(1));

            // Under TestHost.NifEscola the same call yields 11 types, the first an invoice with
            // nature D, although TipoDocs still holds the one FA entry.
            ac.Nif = TestHost.NifEscola;
            aas.Save(ac);
            var tipos = aas.GetConfiguracaoTipoDocs(1);
            Assert.Equal(11, tipos.Count);
            Assert.Equal((TipoDoc.Fatura, "D"), (tipos[0].TipoIdent, tipos[0].Natureza));
            // Saving the reread record again must not add a second set, so the count stays at 11.
            aas.Save(aas.Get(1));
            Assert.Equal(11, aas.GetConfiguracaoTipoDocs(1).Count);
        }

        [Fact]
        public void Series_PorAnosERecibos()
        {
            // Series are written through the V2 documents web-service class built from record 1;
            // the out messages are not checked.
            var ws = new WsFaturacaoDocumentosV2(TestHost.Acesso1());
            ws.GravaSerieDocumentoVenda(out string msg, new SeriesDocs("FA", "Fatura", "Fatura", "S24", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), "", "", ""));
            ws.GravaSerieDocumentoVenda(out msg, new SeriesDocs("FA", "Fatura", "Fatura", "S2324", new DateTime(2023, 9, 1), new DateTime(2024, 8, 31), "", "", ""));
            ws.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RE", "Recibo", "Recibo", "R24", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), "", "", ""));

            // S24 lies inside 2024, so it is listed for the range 2024 to 2024. S2324 runs from 1
            // Sep 2023 to 31 Aug 2024 and is expected only once the range starts in 2023.
            var series = aas.GetListaSeries(2024, 2024).Select(s => s.Serie).ToList();
            Assert.Contains("S24", series);
            Assert.DoesNotContain("S2324", series);
            Assert.Contains(aas.GetListaSeries(2023, 2024), s => s.Serie == "S2324");
            // S24 also ends in 24, so finding only R24 shows that the receipt list holds receipt
            // series and not sales series.
            Assert.Equal(new[] { "R24" }, aas.GetListaSeriesRecibos().Where(s => s.Serie.EndsWith("24")).Select(s => s.Serie));
            Assert.Equal("Contas correntes", aas.GetModulosFaturacao()[ModuloFaturacao.ContaCorrente]);
            Assert.Equal("Recibo", aas.GetTiposDocsFaturacao()[TipoDoc.Recibo]);
        }

        [Fact]
        public void Produtos_GravadosLidosPorIdEReferencia_AtivosEReferenciaRepetida()
        {
            var api = new ArtigosServicos(TestHost.Cnn);
            int id = api.Save(new Artigos { Referencia = "API1-PR", Descricao = "Mensalidade", Preco = 95 });
            int anulado = api.Save(new Artigos { Referencia = "API1-AN", Descricao = "Antigo", Anulado = true });

            Assert.Equal(95, api.Get(id).Preco);
            Assert.Equal(id, api.Get("API1-PR").Id);
            // Get(true) leaves out the cancelled product, and Get(false) includes it.
            Assert.DoesNotContain(api.Get(true), a => a.Id == anulado);
            Assert.Contains(api.Get(false), a => a.Id == anulado);
            // The first argument is an id to leave out of the check. With 0 the reference is
            // found; with the product's own id it is not.
            Assert.True(api.ExisteArtigoReferencia(0, "API1-PR"));
            Assert.False(api.ExisteArtigoReferencia(id, "API1-PR"));
        }

        [Fact]
        public void ProdutosExternosEConfiguracaoPorCiclo()
        {
            var ext = new ArtigosExternosServicos(TestHost.Cnn);
            int id = ext.Save(new ArtigoExterno { Referencia = "API1-EX", Descricao = "Almoço" });
            Assert.Equal("Almoço", ext.Get(id).Descricao);
            Assert.True(ext.ExisteArtigoReferencia(0, "API1-EX"));
            ext.Delete(id);
            // After Delete, Get by the same id returns null.
            Assert.Null(ext.Get(id));

            var conf = new ConfProdutoCicloService();
            var c = conf.SaveConf(new ConfProdutoCiclo(0, id, 903, 4.5, 12, true, 1), "ana");
            // The lookup key joins the third and fifth constructor arguments, 903 and 12, as
            // "903,12", and ValorMaximo comes back as the 4.5 given.
            Assert.Equal(4.5, conf.GetDcIdNivelTipoRefeicaoProduto()["903,12"].ValorMaximo);
            conf.Remove(c.ID);
            // After Remove, GetId for that ID returns null.
            Assert.Null(conf.GetId(c.ID));
        }

        [Fact]
        public void Produtos_EnviadosAoERP_ORecusadoDaMensagem()
        {
            // Called only for its effect; the returned record is discarded.
            TestHost.Acesso1();
            var msgs = new ProdutosService(TestHost.Cnn).CriaProdutosNoPrimavera(new List<Artigos>
                { new Artigos { Referencia = "API1-ERP", Descricao = "Seguro", Preco = 12 }, new Artigos { Descricao = "Sem referência" } });

            // Of the two products, only the one without a reference comes back as a message. The
            // other is created and can be read back with price 12.
            Assert.Equal(new[] { "Produto sem referência" }, msgs);
            Assert.Equal(12, new ProdutosBase(TestHost.Acesso1()).GetProduto("API1-ERP", out _).Preco);
        }

        [Fact]
        public void Familias_GravadasListadasPorFamiliaApagadas()
        {
            var api = new APIFamilias(TestHost.Cnn);
            var fam = api.SaveFamilia(new Familias { Familia = "API1F", Descricao = "Refeições" });
            var sub = api.SaveSubFamilia(new SubFamilias { Familia = "API1F", SubFamilia = "ALM", Descricao = "Almoços" });
            // Listing subfamilies by family code returns exactly the one saved, ALM.
            Assert.Equal("ALM", Assert.Single(api.GetSubFamilias("API1F")).SubFamilia);

            // The subfamily is removed before its family; after that, neither list holds anything
            // for API1F.
            api.ApagaSubFamilia(sub);
            api.ApagaFamilia(fam);
            Assert.Empty(api.GetSubFamilias("API1F"));
            Assert.DoesNotContain(api.GetFamilias(), f => f.Familia == "API1F");
        }

        [Fact]
        public void FamiliasService_ERPPrimeiroDepoisLocal()
        {
            TestHost.Acesso1();
            var srv = new FamiliasService(TestHost.Cnn);
            var fam = new Familias { Familia = "API1S", Descricao = "Serviços" };
            var sub = new SubFamilias { Familia = "API1S", SubFamilia = "TRA", Descricao = "Transporte" };
            // An empty string marks success for each save and delete call here; any other text is
            // a refusal message.
            Assert.Equal("", srv.GravaFamilia(fam));
            Assert.Equal("", srv.GravaSubFamilia(sub));
            // The saved subfamily is expected in the table's second row, not the first.
            Assert.Equal("TRA", srv.GetDTSubFamilias("API1S").Rows[1][0]);

            // Deleting a family that still has a subfamily is refused, and the family stays in the
            // list.
            Assert.NotEqual("", srv.ApagarFamilia(fam));
            Assert.Contains(srv.GetFamilias(), f => f.Familia == "API1S");
            // A subfamily under an unknown family is refused, and nothing is stored for that
            // family.
            Assert.NotEqual("", srv.GravaSubFamilia(new SubFamilias { Familia = "API1-NAO", SubFamilia = "X" }));
            Assert.Empty(srv.GetSubFamilias("API1-NAO"));

            // Once its subfamily is gone, the family can be deleted.
            Assert.Equal("", srv.ApagarSubFamilia(sub));
            Assert.Equal("", srv.ApagarFamilia(fam));
            Assert.DoesNotContain(srv.GetFamilias(), f => f.Familia == "API1S");
        }
    }
}
