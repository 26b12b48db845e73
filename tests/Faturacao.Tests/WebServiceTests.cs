/*
 * Tests drive the invoicing web service client classes against one InvoicingServer that the
 * Servidor fixture creates for the whole class. The fixture registers the ERP and SIGE accounts
 * and seeds the reference tables (document types, banks, CAE, company) that later tests read back.
 * Each test builds its AcessoServico through Acesso, pointing at the fixture's URL. Varying the
 * NIF there switches account, and varying the secret breaks authentication. The server's stored
 * clients, families, products and documents persist across tests, so each test uses its own client
 * NIFs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.ExternalServices.WebServiceFaturacao.Clientes;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
using Stubs;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>The invoicing web services (ERP and SIGE) through the *Base classes, against the stand-in.</summary>
    public class WebServiceTests : IClassFixture<WebServiceTests.Servidor>
    {
        /// <summary>
        /// Both NIFs are registered with the same secret. The SIGE tests select their account by
        /// passing NifSIGE to Acesso.
        /// </summary>
        const string Nif = "509999990", NifSIGE = "507358023", Secret = "s3gredo";

        public class Servidor : IDisposable
        {
            public readonly InvoicingServer Srv = new InvoicingServer();

            public Servidor()
            {
                Srv.SetAcesso(Nif, Secret);
                Srv.SetAcesso(NifSIGE, Secret);
                Srv.SetReference("tiposDocumento", new[] { new { Documento = "FA", Descricao = "Fatura", Natureza = "D" } });
                // The values seeded here are the only entries of their tables, which is why
                // Series_TiposDoc_ModosPagamento_Bancos_CAE can use Assert.Single on them.
                Srv.SetReference("bancos", new[] { new { Conta = "PT50000000000000000000000", Descr = "Banco Um" } });
                Srv.SetReference("cae", new[] { new { Codigo = "85201", Nome = "Ensino básico" } });
                Srv.SetReference("empresa", new { Nome = "Escola do Monte" });
                // Reading TestHost.Invoicing starts the process-wide server and points the access
                // URL settings at it. Registering Nif there lets a GeraisBase built without an
                // access record answer TemAcesso(Nif).
                TestHost.Invoicing.SetAcesso(Nif, Secret);
            }

            /// <summary>
            /// Only this class's server is disposed; TestHost.Invoicing outlives the class.
            /// </summary>
            public void Dispose() => Srv.Dispose();
        }

        readonly string url;

        /// <summary>
        /// xUnit builds one Servidor per test class and hands the same instance to every test
        /// instance.
        /// </summary>
        public WebServiceTests(Servidor s) => url = s.Srv.Url;

        /// <summary>
        /// The record is never saved, only passed to the client classes. An empty secret makes them
        /// refuse before any request is sent.
        /// </summary>
        AcessoServico Acesso(string nif = Nif, string secret = Secret)
        {
            var ac = new AcessoServico(1, nif, secret, url, false, false);
            ac.TipoDocs.Add(new ConfigTipoDoc("FA", "FA", "Fatura", "A", ModuloFaturacao.Vendas, TipoDoc.Fatura, "D", true));
            return ac;
        }

        static DadosCliente Cliente(string nif, string nome) => new DadosCliente { Nif = nif, NIFFaturacao = nif, Nome = nome };

        [Fact]
        public void Ligacao_TesteEAcessoDoNif()
        {
            Assert.True(new GeraisBase(Acesso()).TesteLigacao(out string msg), msg);
            Assert.True(new GeraisBase().TemAcesso(Nif));
            // A wrong secret reaches the server and is rejected there, unlike the empty secret in
            // the next test.
            Assert.False(new GeraisBase(Acesso(secret: "errado")).TesteLigacao(out msg));
        }

        [Fact]
        public void SemDadosDeAcesso_NaoChamaOServico()
        {
            Assert.False(new GeraisBase(Acesso(secret: "")).TesteLigacao(out string msg));
            Assert.Equal("Sem dados de acesso", msg);
            Assert.Null(new ClientesBase(Acesso(secret: "")).GetClienteNif("123456789", out msg));
            Assert.Equal("Sem dados de acesso", msg);
            // A null access record also gives false, without an exception.
            Assert.False(new GeraisBase(null).TesteLigacao(out msg));
        }

        [Fact]
        public void Clientes_GravadoLidoPorNifECodigo_Apagado()
        {
            var ws = new ClientesBase(Acesso());
            // No CodEntidade is given, so a non-empty code on the returned client shows the server
            // assigned one.
            var novo = ws.GuardarCliente(Cliente("234567890", "Ana Lima"), out string msg);
            Assert.False(string.IsNullOrEmpty(novo.CodEntidade), msg);

            Assert.Equal("Ana Lima", ws.GetClienteNif("234567890", out msg).Nome);
            Assert.Equal("234567890", ws.GetCliente(novo.CodEntidade, out msg).Nif);
            Assert.True(ws.RemoveCliente("234567890", out msg), msg);
            Assert.Null(ws.GetClienteNif("234567890", out msg));
            // A second removal of the same NIF fails because the client is already gone.
            Assert.False(ws.RemoveCliente("234567890", out msg));
        }

        [Fact]
        public void ClienteSIGE_GravadoELidoPorNif()
        {
            var ws = new ClientesBase(Acesso(NifSIGE));
            var c = Cliente("245678901", "Rui Sá");
            // Here the caller supplies the code, and it is read back unchanged while the external
            // id is filled in.
            c.CodEntidade = "C77";
            Assert.NotNull(ws.GuardarCliente(c, out string msg));

            var lido = ws.GetClienteNif("245678901", out msg);
            Assert.Equal("C77", lido.CodEntidade);
            Assert.False(string.IsNullOrEmpty(lido.IDclienteExterno));
        }

        [Fact]
        public void ProdutosEFamilias_GravadosELidos()
        {
            var fam = new FamiliasBase(Acesso());
            fam.SaveFamilias(new Familias { Familia = "PROP", Descricao = "Propinas" }, out string msg);
            fam.SaveSubFamilias(new SubFamilias { Familia = "PROP", SubFamilia = "MENS", Descricao = "Mensalidades" }, out msg);
            Assert.Contains(fam.GetFamilias(out msg), f => f.Familia == "PROP" && f.Descricao == "Propinas");
            Assert.Contains(fam.GetSubFamilias(out msg), s => s.Familia == "PROP" && s.SubFamilia == "MENS");
            // SIGE has no IRS sector to file the family under: not saved, and the message says so
            new FamiliasBase(Acesso(NifSIGE)).SaveFamilias(new Familias { Familia = "PROP", Descricao = "Propinas" }, out msg);
            Assert.NotEqual("", msg);

            var prod = new ProdutosBase(Acesso());
            // The reference contains '/' and '+', so reading it back with GetProduto checks that
            // it reaches the server intact.
            var r = prod.GuardarProduto(new Artigos { Referencia = "PR/01+", Descricao = "Mensalidade", Preco = 120, Familia = "PROP" });
            Assert.True(r.Success, r.Message);
            Assert.Equal(120, prod.GetProduto("PR/01+", out msg).Preco);
            Assert.Contains(prod.GetProdutos(out msg), a => a.Referencia == "PR/01+");
        }

        [Fact]
        public void Series_TiposDoc_ModosPagamento_Bancos_CAE()
        {
            var docs = new DocumentosBaseV2(Acesso());
            var serie = new SeriesDocs("FA", "Fatura", "Fatura", "A", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), "Série A", "", "");
            Assert.NotNull(docs.GravaSerieDocumentoVenda(out string msg, serie));
            Assert.Contains(docs.GetSeriesTipoDOC(out msg), s => s.TipoDoc == "FA" && s.Serie == "A");

            // The payment mode is saved through V3 and read through V2, both backed by the same
            // server store.
            Assert.True(new DocumentosBaseV3(Acesso()).GravaModoPagamento(new ModosPagamento("NU", "Numerário", "")).Success);
            Assert.Contains(docs.GetModosPagamento(ref msg), m => m.CodMov == "NU");

            Assert.Equal("Fatura", Assert.Single(docs.GetNaturezaDocs(out msg)).Descricao);
            Assert.Equal("Banco Um", Assert.Single(docs.GetContasBancarias(ref msg)).Descr);
            Assert.Equal(new List<string> { "85201" }, docs.GetCAE(out msg));
        }

        [Fact]
        public void Mapas_DocumentosEmitidosEmPdf()
        {
            var doc = new Documento { TipoDocumento = "FA", Serie = "A", DataDoc = new DateTime(2024, 3, 1), Cliente = Cliente("256789012", "Eva Cruz") };
            doc.LinhasDoc.Add(new LinhasDocumento("PR1", "Mensalidade de março", 100, 0, 0, 1, true, 100));
            var criado = new DocumentosBaseV2(Acesso()).CriaDocumento(doc, "", "admin");
            Assert.True(criado.Success, criado.Message);

            var mapas = new MapasBase(Acesso());
            byte[] pdf = mapas.ImprimirDocumentosEmitidos(2024, "256789012", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), false, false);
            // Latin1 maps every byte to one character, so the PDF bytes can be searched as text.
            // The description check relies on that text appearing uncompressed in the file.
            string texto = Encoding.Latin1.GetString(pdf);
            Assert.StartsWith("%PDF", texto);
            Assert.Contains(criado.Dados.DescricaoDoc, texto);
            // The company name comes from the "empresa" reference seeded in the fixture.
            Assert.Equal("Escola do Monte", mapas.GetNomeEmpresaFaturacao());
        }
    }
}
