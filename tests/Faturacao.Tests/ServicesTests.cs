using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Faturacao.API.V1;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>FaturacaoService's printing, statistics, fines, payment notes, VAT and the host-table look-ups, as the host calls them.</summary>
    public class ServicesTests
    {
        /// <summary>
        /// A new test-class instance is made for each test, so every test saves access record 1
        /// again, with the FA, FR, NC and RE types in series "A".
        /// </summary>
        readonly AcessoServico ac = TestHost.GravaAcessoFaturacao();

        /// <summary>
        /// Creates a one-line document of the given type and value for a NIF, with both its date
        /// and due date set to data, as user "ana". It fails the test with the service's message if
        /// creation fails, and returns the created document so its IDdoc and DescricaoDoc can be
        /// used.
        /// </summary>
        Documento Emite(string nif, double valor, DateTime data, string tipo = "FA", string refProduto = "P1")
        {
            var doc = new Documento { TipoDocumento = tipo, Serie = "A", DataDoc = data, DataVencimento = data, Cliente = new DadosCliente { Nif = nif, NIFFaturacao = nif, Nome = "Cliente " + nif } };
            doc.LinhasDoc.Add(new LinhasDocumento(refProduto, "Propina", valor, 0, 0, 1, true, valor));
            var r = new WsFaturacaoDocumentosV2(ac).CriaDocumento(doc, TestHost.Cnn, "ana");
            Assert.True(r.Success, r.Message);
            return r.Dados;
        }

        /// <summary>
        /// Latin-1 maps every byte to one character, so any PDF decodes without loss and assertions
        /// can search its raw bytes.
        /// </summary>
        static string Texto(byte[] pdf) => Encoding.Latin1.GetString(pdf);

        /// <summary>
        /// Import mode is enough to read the page count without changing the PDF.
        /// </summary>
        static int Paginas(byte[] pdf) => PdfSharp.Pdf.IO.PdfReader.Open(new System.IO.MemoryStream(pdf), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount;

        [Fact]
        public void ImprimirDocumentos_DevolveOPdfDoServico_RecibosPeloCaminhoDosRecibos()
        {
            var fa = Emite("211000010", 80, DateTime.Today);
            var rec = new WsFaturacaoDocumentosV2(ac).CriaRecibo(new List<Documento> { fa }, "NU", "R", "RE", out string msg, "", DateTime.Today, "ana", "", "");
            Assert.NotNull(rec);

            var srv = new FaturacaoService();
            // Sale documents and receipts are printed through the same call, told apart by the
            // type passed: "FA" or "RE".
            Assert.Contains(fa.DescricaoDoc, Texto(srv.ImprimirDocumentos(TestHost.Cnn, fa.IDdoc, "FA", false, true, "")));
            Assert.Contains(rec.DescricaoDoc, Texto(srv.ImprimirDocumentos(TestHost.Cnn, rec.IDdoc, "RE", false, true, "")));

            var ws = new WsFaturacaoDocumentosV2(ac);
            // Two one-page invoices are merged into one two-page PDF.
            Assert.Equal(2, Paginas(ws.ImprimirListaDocumentosVenda(new List<Documento> { fa, Emite("211000010", 20, DateTime.Today) }, 1, false, true, "", TestHost.Cnn, 0)));
            var desconhecido = new Documento { IDdoc = "nao-existe", TipoDocumento = "FA" };
            // Unlike receipts, a sale document that can't be printed makes the whole list print
            // throw.
            Assert.Throws<Exception>(() => ws.ImprimirListaDocumentosVenda(new List<Documento> { fa, desconhecido }, 1, false, true, "", TestHost.Cnn, 0));
            // a receipt the service can't print is left out of the merged PDF
            var recibos = new[] { rec.IDdoc, "nao-existe" }.Select(id => new ExternalServices.Domain.Recibos { Id = id, TipoDoc = "RE", NifEntidade = "211000010" }).ToList();
            // Only the real receipt's page remains.
            Assert.Equal(1, Paginas(ws.ImprimirListaDocumentosRecibo(recibos, 1, false, true)));
        }

        [Fact]
        public void GetDadosParaEstatisticas_PorArtigoEDocumento_CreditoComSinalTrocado_SemAnulados()
        {
            var dia = new DateTime(2019, 3, 4);
            Emite("212000010", 100, dia, refProduto: "A212");
            // Within one day: a 100 invoice, a 30 credit note and a 500 invoice that is then
            // cancelled.
            Emite("212000010", 30, dia, "NC");
            var anulado = Emite("212000010", 500, dia);
            Assert.True(new WsFaturacaoDocumentosV2(ac).AnulaDoc(anulado.IDdoc, out string msg), msg);

            var srv = new FaturacaoService();
            var linhas = srv.GetDadosParaEstatisticas(dia, dia, EstatisticaVendas.Mapa.TipoMapa.ArtigoDocumento, false, new List<string> { "FA", "NC" });
            // One row per document type, month 3. The credit note counts as -30, and the cancelled
            // 500 is absent.
            Assert.Equal(new[] { ("FA", 3, 100.0), ("NC", 3, -30.0) }, linhas.Select(x => (x.TipoDoc, x.Mes, x.TotalLinha)).OrderBy(x => x.TipoDoc));
            // An empty list of document types gives null, not an empty list.
            Assert.Null(srv.GetDadosParaEstatisticas(dia, dia, EstatisticaVendas.Mapa.TipoMapa.ArtigoDocumento, false, new List<string>()));

            new ExternalServices.WebServiceFaturacao.Familias.FamiliasBase(ac).SaveFamilias(new Familias { Familia = "F212", Descricao = "Refeições" }, out msg);
            new ExternalServices.WebServiceFaturacao.Produtos.ProdutosBase(ac).GuardarProduto(new Artigos { Referencia = "R212", Descricao = "Almoço", Familia = "F212" });
            Emite("212000010", 4, dia, refProduto: "R212");
            var porFamilia = srv.GetDadosParaEstatisticas(dia, dia, EstatisticaVendas.Mapa.TipoMapa.FamiliaArtigo, false, new List<string> { "FA" });
            // The first invoice's product A212 was never saved, so it has no family and falls
            // under "" with 100. The 4 invoice falls under its product's family.
            Assert.Equal(new[] { ("", 100.0), ("Refeições", 4.0) }, porFamilia.Select(x => (x.Familia, x.TotalLinha)).OrderBy(x => x.Familia));
        }

        [Fact]
        public void IvaService_TaxasDistintasEmPercentagem_MotivosSoDasIsencoes()
        {
            TestHost.Invoicing.SetReference("iva", new[]
            {
                new CodigosIVA { CodIva = "23", Taxa = 0.23, TipoTaxa = "NOR", Descricao = "Normal" },
                new CodigosIVA { CodIva = "23B", Taxa = 0.23, TipoTaxa = "NOR", Descricao = "Normal B" },
                new CodigosIVA { CodIva = "M07", Taxa = 0, TipoTaxa = "ISE", Descricao = "Isento", CodigoMotivoIsencao = "M07", MotivoIsencao = "Artigo 9.º" },
                new CodigosIVA { CodIva = "ISX", Taxa = 0, TipoTaxa = "ISE", Descricao = "Sem motivo" }
            });
            var iva = new IvaService();
            var taxas = iva.GetDTTaxasIva(TestHost.Cnn).Rows.Cast<System.Data.DataRow>().Select(r => (int)r["ID"]);
            // Rates come back once each, as whole percents: 0.23 becomes 23, and both zero rates
            // give a single 0.
            Assert.Equal(new[] { 23, 0 }, taxas);
            var motivos = iva.GetDTMotivosIsencaoIva(iva.GetListaTaxaIva(TestHost.Cnn)).Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Descricao"]);
            // A leading empty row, then "code » reason" only for the exemption that has a reason;
            // codes without a reason are left out.
            Assert.Equal(new[] { "", "M07 » Artigo 9.º" }, motivos);
        }

        /// <summary>
        /// Deletes every saved fine tier, then saves only those given, so each test sees exactly
        /// its own tiers; no arguments leaves none.
        /// </summary>
        static MultasServices MultasSo(params Multa[] multas)
        {
            var srv = new MultasServices(TestHost.Cnn);
            srv.GetMultas().ForEach(srv.DeleteMulta);
            foreach (var m in multas) srv.SaveMulta(m);
            return srv;
        }

        [Fact]
        public void Multas_ConfiguracaoGravadaLidaEApagada()
        {
            var srv = MultasSo();
            // With no tiers saved, there is no fine configuration.
            Assert.False(srv.ExisteConfig());
            var m = srv.SaveMulta(new Multa { DiaDe = 1, DiaAte = 30, Taxa = 10 });
            Assert.True(srv.ExisteConfig());
            Assert.Equal(10, srv.GetMulta(m.Id).Taxa);
            srv.DeleteMulta(m);
            // After deletion, GetMulta returns an empty Multa with Id 0 rather than null.
            Assert.Equal(0, srv.GetMulta(m.Id).Id);
        }

        [Fact]
        public void Multas_PendentesVencidosPorEscalao_SemNotasDeCreditoNemArtigosDesconhecidos_MultasEmitidas()
        {
            new ArtigosServicos(TestHost.Cnn).Save(new Artigos { Referencia = "PROP-MULTA", Descricao = "Propina" });
            // Tiers: days 1–30 charge 10% of the value, and from day 31 a fixed 25.
            MultasSo(new Multa { DiaDe = 1, DiaAte = 30, Taxa = 10 }, new Multa { DiaDe = 31, ByMontante = true, Montante = 25 });
            var hoje = DateTime.Today;
            var recente = Emite("213000010", 200, hoje.AddDays(-10), refProduto: "PROP-MULTA");
            var antigo = Emite("213000010", 100, hoje.AddDays(-60), refProduto: "PROP-MULTA");
            Emite("213000010", 50, hoje.AddDays(-10), "NC", "PROP-MULTA");
            // Neither the credit note nor the invoice for the unsaved product OUTRO should get a
            // fine.
            Emite("213000010", 70, hoje.AddDays(-10), refProduto: "OUTRO");

            var srv = new DocumentosPendentesParaMultaService(TestHost.Cnn, hoje.Year);
            // The filter keeps only this test's NIF, since the shared database also holds other
            // tests' documents.
            var docs = srv.GetDocumentosPendentesComMulta(hoje.AddDays(-90), hoje).FindAll(x => x.Nif == "213000010");
            // The invoice 10 days old falls in tier 1: 200 × 10% = 20. The one 60 days old falls
            // in tier 2: a fixed 25.
            Assert.Equal(new[] { (recente.IDdoc, 20.0), (antigo.IDdoc, 25.0) }, docs.Select(x => (x.IdDoc, x.ValorMulta)).OrderBy(x => x.ValorMulta));

            var res = srv.CriarMultas("A", docs, "ana", "FA");
            Assert.All(res, r => Assert.True(r.Sucesso, r.Mensagem));
            // Each fine created is dated today, whatever the date of the document it fines.
            Assert.All(res, r => Assert.Equal(hoje, new WsFaturacaoDocumentosV2(ac).GetDadosDocumento(r.TipoDoc, r.Serie, r.Numero, out _).DataDoc));
            var multas = new DBASE.Services.Documentos.DocumentosVendaService().GetDocumentosMulta();
            // The fines table links each fine created, in order, back to the document it was
            // charged on.
            Assert.Equal(docs.Select(d => d.IdDoc), res.Select(r => multas.Single(m => m.IDdocMultaGerada == r.IdDoc).IDdocOrigMulta));
            // fines are known by the fines table or, for the others, by a line of the fines product
            var multaAvulsa = Emite("213000010", 5, hoje, refProduto: FaturacaoService.CODPRODUTO_MULTAS);
            var ids = new List<string> { res[0].IdDoc, res[1].IdDoc, multaAvulsa.IDdoc, recente.IDdoc };
            // The two fines created and the invoice for the fines product are found; the ordinary
            // invoice is not.
            Assert.Equal(ids.Take(3).ToHashSet(), new FaturacaoService().GetIdsDocumentosMultas(ac, ids));

            MultasSo();
            // With no tiers saved, CriarMultas returns a single failed result and creates nothing.
            Assert.Equal("Falta configurar as multas", Assert.Single(srv.CriarMultas("A", docs, "ana", "FA")).Mensagem);
        }

        [Fact]
        public void NotasPagamento_FaturaComNotaDeCreditoDaAgenda_ValorDaNotaOuDaReferencia()
        {
            var fa = Emite("214000010", 120, new DateTime(2024, 9, 2));
            var nc = Emite("214000010", 45, new DateTime(2024, 9, 20), "NC");
            var outra = Emite("214000010", 60, new DateTime(2024, 9, 2));
            string token = "";
            var hist = new WsFaturacaoDocumentosV2(ac).GetDocumentosHistorico(ref token, new DadosFiltro(new List<string> { fa.IDdoc, nc.IDdoc, outra.IDdoc }));
            var srv = new FaturacaoService();
            // All three history entries go into student 93001's 2024 agenda; only fa gets true as
            // the last argument.
            foreach (var h in hist) srv.GravaDocumentoVendaNaAgenda(h, 0, ac, TestHost.Cnn, "ana", 93001, "2024", "T1", h.Iddoc == fa.IDdoc);
            // Agenda lines for fa and outra both name the credit note.
            var linhas = new[] { fa, outra }.Select(d => new DBASE.Models.Agenda.LinhaAgenda { Descricao = "Propina", IDdoc = d.IDdoc, NC = true, IdDocNC = nc.IDdoc, LinhaGuid = "", DescricaoDocumento = d.DescricaoDoc }).ToList();
            new DBASE.Services.Agendas.AgendaService().SaveAgenda(new DBASE.Models.Agenda.Agenda(0, 2024, 93001, "214000010"), linhas, "ana");

            var notas = new NotasPagamentoService();
            var nota = notas.GetDocumento(fa.IDdoc);
            // Fa's note takes the credit note's value and date: 45 on 20 September, not the
            // invoice's 120.
            Assert.Equal((45m, new DateTime(2024, 9, 20)), (nota.ValorPagar, nota.DataNota));
            // The note lists the invoice first, then the credit note.
            Assert.Equal(new[] { fa.IDdoc, nc.IDdoc }, nota.Documentos.Select(d => d.IdDoc));
            // Outra, recorded with the flag false, gets no note.
            Assert.Null(notas.GetDocumento(outra.IDdoc));

            new DBASE.ReferenciasDocService().Save(new DBASE.Models.ReferenciaGeradaDocFat { IDDoc = fa.IDdoc, ReferenciaGerada = "214000999", ValorTotalReferenciaGerada = 75m }, "ana");
            nota = notas.GetDocumento(fa.IDdoc);
            // Once a reference has been generated for fa, its value and code replace those taken
            // from the credit note.
            Assert.Equal((75m, "214000999"), (nota.ValorPagar, nota.Referencia));
        }

        [Fact]
        public void NumeroProcessoAluno_PeloAlunoOuPeloNifDoDocumentoOuDoRecibo()
        {
            // Student 95001 with process number 4711 and the NIF used by this test's documents.
            InovarMais.Core.SQL.X(TestHost.Cnn, "INSERT INTO I_IdentAluno (PK_IdentAluno, NOME, NumeroProcesso, NFiscal) VALUES (95001, 'Rita', 4711, @nif)", InovarMais.Core.SQL.Parameter("nif", "215000010"));
            var fa = Emite("215000010", 30, DateTime.Today);
            var rec = new WsFaturacaoDocumentosV2(ac).CriaRecibo(new List<Documento> { fa }, "NU", "R", "RE", out string msg, "", DateTime.Today, "ana", "", "");
            string token = "";
            var srv = new FaturacaoService();
            srv.GravaDocumentoVendaNaAgenda(new WsFaturacaoDocumentosV2(ac).GetDocumentosHistorico(ref token, new DadosFiltro(new List<string> { fa.IDdoc }))[0], 0, ac, TestHost.Cnn, "ana", 95001, "2024", "T1", false);

            Assert.Equal("4711", srv.GetNumeroProcessoAluno(95001));
            Assert.Equal(Tuple.Create("4711", "215000010"), srv.GetNumeroProcessoNifAluno(TestHost.Cnn, 95001));
            // Student 95002 was never inserted, so there is no pair.
            Assert.Null(srv.GetNumeroProcessoNifAluno(TestHost.Cnn, 95002));
            Assert.Equal("4711", srv.GetNumeroProcessoAlunoVendas(fa.IDdoc, ""));
            // The process number is found from a sale document, from a receipt, and from a
            // current-account document, each through the NIF it carries.
            Assert.Equal("4711", srv.GetNumeroProcessoAlunoRecibos(rec.IDdoc, ""));
            new DBASE.Services.Documentos.DocumentosPendentesCCService().SaveDocumento(new DBASE.Models.Documentos.DocumentoPendenteCC { ExternalIDdoc = "cc-215", NIFEntidade = "215000010" }, "ana");
            Assert.Equal("4711", srv.GetNumeroProcessoAlunoDocsCC("cc-215", ""));
            Assert.Equal("", srv.GetNumeroProcessoAlunoVendas("", "0"));
            // An empty id, or an id with no stored document, gives "" rather than null.
            Assert.Equal("", srv.GetNumeroProcessoAlunoDocsCC("nao-existe", ""));
        }

        [Fact]
        public void RegistaMensagemNotificacao_GravaAMensagemComADataDoServidor()
        {
            new FaturacaoService().RegistaMensagemNotificacao("enc.216@escola.pt", "Fatura", "Tem uma fatura", "ana");
            var r = InovarMais.Core.SQL.Q(TestHost.Cnn, "SELECT Remetente, Assunto, Mensagem, CreatedBy, DataEnvio FROM D_Mensagens WHERE Destinatario = @d", InovarMais.Core.SQL.Parameter("d", "enc.216@escola.pt")).Rows[0];
            // The sender is fixed by the service, and the creating user is the one passed in.
            Assert.Equal(("Programa InovarAlunos", "Fatura", "Tem uma fatura", "ana"), ((string)r[0], (string)r[1], (string)r[2], (string)r[3]));
            // Only the day is compared, since the stored time comes from the server clock.
            Assert.Equal(DateTime.Today, Convert.ToDateTime(r[4]).Date);
        }

        [Fact]
        public void Observacoes_AcrescentadasSemRepetir_SoAsNaoVaziasContam()
        {
            var srv = new DocumentosObservacoesService(TestHost.Cnn);
            srv.AtualizaObservacoes("obs-217-a", "Pago em mão");
            // Saving the same text again adds nothing.
            srv.AtualizaObservacoes("obs-217-a", "Pago em mão");
            srv.AtualizaObservacoes("obs-217-a", "Recibo enviado");
            srv.SaveObservacao(new DocumentoObservacoes { IdDoc = "obs-217-b", Observacao = "" });

            // A different text is appended on a new line.
            Assert.Equal("Pago em mão" + Environment.NewLine + "Recibo enviado", srv.GetObservacoes("obs-217-a").Observacao);
            var ids = new APIDocumentoObservacoes(TestHost.Cnn).GetIdsDocComObservacoes();
            Assert.Contains("obs-217-a", ids);
            // A record whose observation is empty does not count as having observations.
            Assert.DoesNotContain("obs-217-b", ids);
        }

        [Fact]
        public void ConfiguracoesGerais_UltimaGravadaLida_ModosPagamentoPelaOrdemConfigurada()
        {
            var srv = new ConfiguracoesGeraisService(TestHost.Cnn);
            // XX is not among the payment modes offered, and CH is not in the configured order.
            srv.SaveConfiguracoesGerais(new ConfiguracoesGerais { ModoPagPorDefeito = "NU", OrdModoPag = new List<string> { "TB", "XX", "NU" } });
            var conf = srv.GetConfiguracoesGerais();
            Assert.Equal("NU", conf.ModoPagPorDefeito);

            var modos = new[] { "NU", "CH", "TB" }.Select(c => new ModosPagamento(c, c, "")).ToList();
            // Configured codes come first in their set order (TB then NU), XX is skipped, and CH,
            // which is not configured, comes last.
            Assert.Equal(new[] { "TB", "NU", "CH" }, ConfiguracoesGeraisService.OrdenaModoPagamento(conf.OrdModoPag, modos).Select(m => m.CodMov));
        }

        [Fact]
        public void Logs_AcoesGravadas_UtilizadoresEClassesSemRepetir()
        {
            new FacLogService(TestHost.Cnn).GravaLog(new FacLog { log = "Emitiu FA 218", Data = DateTime.Today, FKUtilizador = 218 });
            // A log saved through FacLogService can be read back through the V2 API.
            Assert.Contains(new API.V2.APIFacLog(TestHost.Cnn).GetAll(), l => l.log == "Emitiu FA 218" && l.FKUtilizador == 218);

            var logs = new DBASE.LogDBService();
            logs.Save(new DBASE.Models.LogFat { ClassName = "Agenda218", IDUtilizador = "u218", Data = DateTime.Today }, "ana");
            logs.Save(new DBASE.Models.LogFat { ClassName = "Agenda218", IDUtilizador = "u218", Data = DateTime.Today }, "ana");
            Assert.Single(logs.Users(), u => u == "u218");
            // The same user and class saved twice are each listed once.
            Assert.Single(logs.Logs(), c => c == "Agenda218");
        }
    }
}
