/*
 * Covers direct-debit collection: the creditor record, client mandates, building a bank collection
 * batch from documents, writing and validating the SEPA XML file, the date checks on a new batch
 * and the return-code tables. Most tests work on the shared TestHost.Cnn. The helpers Credor and
 * Linha build fixed records, and Valida turns the validator's event into a returned message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Faturacao.API.V2;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    public class SepaDebitTests
    {
        const string IBAN = "PT50000201231234567890154", BIC = "CGDIPTPL";

        static DadosCredor Credor() => new DadosCredor(0, "Escola", "PT12ZZZ123456", IBAN, BIC);

        /// <summary>
        /// Linha puts the mandate into three fields (as given, with D in front, and with 2 in
        /// front) and the state into two. The value with 2 in front is what ValidaDataCobranca
        /// later collects.
        /// </summary>
        static LinhasRemessasBanc Linha(string Mandato, string Estado) =>
            new LinhasRemessasBanc(0, "D" + Mandato, "FT", "A", 1, "2" + Mandato, Mandato, "Ana", IBAN, BIC, 10, Estado, new DateTime(2023, 9, 1), Estado);

        /// <summary>
        /// The validator reports through its MostraResultados event and passes the text as the
        /// sender. Valida keeps the last text and returns null if the event never fires.
        /// </summary>
        static string Valida(Action<SEPAValidator> valida)
        {
            string msg = null;
            var v = new SEPAValidator();
            v.MostraResultados += (s, e) => msg = (string)s;
            valida(v);
            return msg;
        }

        [Fact]
        public void Credor_GuardadoELido_IdentificadorInvalidoRecusado()
        {
            var db = new DadosDoCredor(TestHost.Cnn);
            db.Save(Credor());
            var c = db.Get(1);
            var fs = new FaturacaoService();
            Assert.Empty(fs.ValidaContasBancarias(new List<string> { "-" }, TestHost.Cnn));
            // A blank identifier is saved and checked, then the valid one is saved back before the
            // assertion. The shared record therefore stays valid even when the assertion fails.
            c.NumSEPA = " ";
            db.Save(c);
            var erros = fs.ValidaContasBancarias(new List<string> { "-" }, TestHost.Cnn);
            c.NumSEPA = "PT12ZZZ123456";
            db.Save(c);
            Assert.Equal(new[] { "O Nº de identificação de credor CEPA é inválido." }, erros);
        }

        [Fact]
        public void Mandatos_AtivarDeixaUmPorNif_EPrimeiraCobrancaPassaARecorrente()
        {
            var db = new MandatosCliente(TestHost.Cnn);
            var velho = db.Save(new Mandatos { NIF = "211111111", NumAutorizacao = "A1", AutorizacaoAtiva = true });
            var novo = db.Save(new Mandatos { NIF = "211111111", NumAutorizacao = "A2" });
            // Activating the new mandate deactivates the old one for the same NIF, while both stay
            // listed under that NIF.
            db.SetAtivo(novo.Id);
            Assert.Equal(2, db.GetNIF("211111111").Count);
            Assert.Equal("A2", db.GetNIFAtivo("211111111").NumAutorizacao);
            Assert.DoesNotContain(db.GetAtivos(), x => x.Id == velho.Id);

            // Of the two ids, only the active new mandate moves from FRST to RCUR and drops out of
            // the first-collection list. The old mandate, no longer active, keeps FRST.
            db.MudaEstadoTipoCobranca(new List<int> { novo.Id, velho.Id });
            Assert.Equal("RCUR", db.Get(novo.Id).EstadoEnvio);
            Assert.Equal("FRST", db.Get(velho.Id).EstadoEnvio);
            Assert.DoesNotContain(db.GetAtivosPrimeiraCobranca(), x => x.Id == novo.Id);
        }

        [Fact]
        public void Remessa_DeDocumentos_GeraFicheiroSEPAValido_RegistadoEPresoARemessa()
        {
            var cnn = TestHost.Cnn;
            new DadosDoCredor(cnn).Save(Credor());
            new MandatosCliente(cnn).Save(new Mandatos { NIF = "222222222", NumAutorizacao = "M-REM", IBAN = IBAN, BIC = BIC, AutorizacaoAtiva = true, DataAssinatura = new DateTime(2023, 9, 1) });
            // These access settings exist only in memory and tell the batch builder that document
            // code FT is an invoice.
            var acesso = new AcessoServico { TipoDocs = new List<ConfigTipoDoc> { new ConfigTipoDoc { CodTipoDoc = "FT", TipoIdent = TipoDoc.Fatura } } };
            // Both documents are due on 11 Mar 2024 and total 10.005; only the client NIF differs.
            Documento Doc(string id, string nif) => new Documento { IDdoc = id, TipoDocumento = "FT", Serie = "A", Numero = 12, TotalDocumento = 10.005, DataVencimento = new DateTime(2024, 3, 11), NifResponsavel = "", Cliente = new DadosCliente { Nif = nif, Nome = "Ana" } };

            var fs = new FaturacaoService();
            // Only 222222222 has an active mandate, so a single line is expected. Its reference
            // holds the document's type FT, series A and number 12.
            var rem = fs.CriaRemessaComBaseDocumentos(new List<Documento> { Doc("DOC-1", "222222222"), Doc("DOC-2", "299999999") }, 2023, cnn, acesso);
            var db = new RemessasBanco(cnn);
            rem = db.Save(rem);
            Assert.Equal("TFTSAN12", Assert.Single(rem.LinhasRem).Referencia);
            Assert.Contains(db.GetPagasAno(2023), x => x.Id == rem.Id);
            Assert.Contains(db.GetEntreDatasRemessa(DateTime.Today, DateTime.Today), x => x.Id == rem.Id);

            var dir = Directory.CreateTempSubdirectory().FullName;
            // Generating the file links it to the batch through IdFicheiro, records its MsgId and
            // writes it under dir/FICHEIROS_SEPA. After that, the batch can no longer be deleted.
            var fich = fs.GerarSepaCobranca(ref rem, dir, cnn, "500000000");
            Assert.Equal(fich.Id, db.Get(rem.Id).IdFicheiro);
            Assert.Equal(fich.MsgId, new FichSEPA(cnn).Get(fich.Id).MsgId);
            Assert.StartsWith(Path.Combine(dir, "FICHEIROS_SEPA"), fich.PathFile);
            // The total of 10.005 is expected to appear as 10.01 in the XML amount.
            Assert.Contains("<InstdAmt Ccy=\"EUR\">10.01</InstdAmt>", File.ReadAllText(fich.PathFile));
            Assert.Equal("", Valida(v => v.ValidarSEPA(fich.PathFile)));
            Assert.False(db.PodeApagar(rem.Id));

            // The preview XML carries the due date 2024-03-11 as the requested collection date.
            // With that element cut out, the validator's message names ReqdColltnDt.
            var semData = fs.GerarSepaXMLCobrancaPrevisao(ref rem, cnn, "500000000").Replace("<ReqdColltnDt>2024-03-11</ReqdColltnDt>", "");
            Assert.Contains("ReqdColltnDt", Valida(v => v.ValidarSEPA_XML(semData)));

            // along the host's path: invoices billed from an agenda, offered for collection with their due date
            var ac = TestHost.GravaAcessoFaturacao();
            // An agenda with id 8601 is billed, and each responsible party gets an active mandate,
            // so both resulting documents are offered for collection.
            var ag = BillingTests.AgendaComResponsaveis(8601, out var produtos, out var resps);
            BillingTests.Fatura(ag, ac, produtos, resps);
            foreach (var r in resps.Values)
                new MandatosCliente(cnn).Save(new Mandatos { NIF = r.Nif, NumAutorizacao = "M" + r.Nif, IBAN = IBAN, BIC = BIC, AutorizacaoAtiva = true, DataAssinatura = new DateTime(2023, 9, 1) });
            var docs = db.GetDocumentosParaCobrancas(ac).FindAll(d => d.RefIdAgenda == ag.ID);
            Assert.Equal(2, docs.Count);
            // For these documents, the 2024 batch is expected to take 1 Oct 2024 as its collection
            // date.
            Assert.Equal(new DateTime(2024, 10, 1), fs.CriaRemessaComBaseDocumentos(docs, 2024, cnn, ac).DataCobranca);
        }

        [Fact]
        public void ValidaDataCobranca_RecusaSegundaInicialEDataAntesDoPrazo()
        {
            var cnn = TestHost.Cnn;
            // A saved batch dated 1 Mar 2024 already holds a first (FRST) collection for M-DATA.
            var feita = new RemessaBancaria(2024, DateTime.Today, 10, new DateTime(2024, 3, 1));
            feita.LinhasRem.Add(Linha("M-DATA", "FRST"));
            new RemessasBanco(cnn).Save(feita);

            var nova = new RemessaBancaria(2024, DateTime.Today, 30, new DateTime(2024, 3, 3));
            // The new batch is dated 3 Mar 2024 and holds a recurring line for M-DATA and two
            // first lines for M-NOVO.
            nova.LinhasRem.AddRange(new[] { Linha("M-DATA", "RCUR"), Linha("M-NOVO", "FRST"), Linha("M-NOVO", "FRST") });
            var nifs = new List<string>();
            var erros = new FaturacaoService().ValidaDataCobranca(nova, cnn, ref nifs);
            // Two errors are expected: more than one first collection, and a date no earlier than
            // 05-03-2024. The list receives the values with 2 in front, for M-NOVO and then
            // M-DATA.
            Assert.Equal(2, erros.Count);
            Assert.Contains("mais que uma cobrança INICIAL", erros[0]);
            Assert.EndsWith("a partir de 05-03-2024", erros[1]);
            Assert.Equal(new List<string> { "2M-NOVO", "2M-DATA" }, nifs);
        }

        [Fact]
        public void CodigosDD_ExplicaCodigosDeRetorno()
        {
            // Iniciar is called before the two tables are read.
            CodigosDD.Iniciar();
            Assert.Equal("Mensagem totalmente rejeitada", CodigosDD.DcRetornoCabecalho["M002"]);
            Assert.True(CodigosDD.DcCodigosReversao.ContainsKey("0000"));
        }
    }
}
