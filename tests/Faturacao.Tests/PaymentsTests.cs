/*
 * Tests payment references and MB WAY requests against a GatewaysServer. The Gateways fixture
 * writes the server's URLs into Properties.Settings and registers the invoicing access for Nif;
 * xUnit creates that fixture once for the class and disposes it, stopping the server, after the
 * last test. Each reference test picks the active gateway through Ativa, issues an invoice with
 * NovoDocumento, changes payment state on the server and checks what the reference service reads
 * back: payments ready for a receipt, cancellations and refused configurations. Server state such
 * as Referencias is shared across the class, so counts are compared before and after rather than
 * from zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Faturacao.API.V1;
using Faturacao.DBASE;
using Faturacao.DBASE.Services.Multibanco;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.Multibanco;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Services;
using Stubs.Gateways;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Payments: Multibanco references (IFThenPay, Eupago, IZIpay, Mozambique) and MB WAY, against the gateways' stand-in.</summary>
    public class PaymentsTests : IClassFixture<PaymentsTests.Gateways>
    {
        /// <summary>
        /// Nif and Secret must match what the fixture registers through SetAcesso; Acesso builds
        /// each test's access from the same two values.
        /// </summary>
        const string Nif = "509999991", Secret = "pagar";

        public class Gateways : IDisposable
        {
            public readonly GatewaysServer Srv = new GatewaysServer();

            public Gateways()
            {
                // Settings are changed before any service is created, so every gateway service
                // built by the tests reads the server's URLs.
                Properties.Settings.Default["IFThenPayPagamentosUrl"] = Srv.UrlIfthenpayPagamentos;
                Properties.Settings.Default["MBWayBaseUrl"] = Srv.UrlMBWay;
                Properties.Settings.Default["EupagoBaseUrl"] = Srv.UrlEupago;
                Properties.Settings.Default["IZIpayBaseUrl"] = Srv.UrlIZIpay;
                TestHost.Invoicing.SetAcesso(Nif, Secret);
            }

            public void Dispose() => Srv.Dispose();
        }

        readonly GatewaysServer srv;
        readonly string cnn = TestHost.Cnn;

        public PaymentsTests(Gateways g) => srv = g.Srv;

        /// <summary>
        /// Returns a fresh access object on each call, with FA in the sales module and RE in the
        /// current-account module, both in series A; the MB WAY test saves one with its own key.
        /// </summary>
        static AcessoServico Acesso()
        {
            var ac = new AcessoServico(1, Nif, Secret, TestHost.Invoicing.Url, false, false);
            ac.TipoDocs.Add(new ConfigTipoDoc("FA", "FA", "Fatura", "A", ModuloFaturacao.Vendas, TipoDoc.Fatura, "D", true));
            ac.TipoDocs.Add(new ConfigTipoDoc("RE", "RE", "Recibo", "A", ModuloFaturacao.ContaCorrente, TipoDoc.Recibo, "C", true));
            return ac;
        }

        /// <summary>
        /// Issues a one-line FA for a fixed customer with valor as price and total, and returns the
        /// issued document, whose IDdoc and Numero the tests use.
        /// </summary>
        static Documento NovoDocumento(AcessoServico ac, double valor)
        {
            var doc = new Documento { TipoDocumento = "FA", Serie = "A", DataDoc = DateTime.Today, Cliente = new DadosCliente { Nif = "267890123", NIFFaturacao = "267890123", Nome = "Rui Paz" } };
            doc.LinhasDoc.Add(new LinhasDocumento("PR1", "Mensalidade", valor, 0, 0, 1, true, valor));
            var r = new DocumentosBaseV2(ac).CriaDocumento(doc, TestHost.Cnn, "ana");
            Assert.True(r.Success, r.Message);
            return r.Dados;
        }

        /// <summary>Makes the service of this configuration the active one, as the host's settings page does (null: none).</summary>
        static IReferenciasMultibanco Ativa(object conf)
        {
            var svc = new ConfigMultibancoService();
            foreach (var c in svc.GetConfiguracoes())
            {
                // Only the configuration whose Classname equals conf's type name is marked active
                // and gets conf serialized into it; all others are saved inactive. With null none
                // stays active, and the incomplete-configuration test expects GetService to return
                // null then.
                c.Ativo = c.Classname == conf?.GetType().Name;
                if (c.Ativo) c.SerializeModel(conf);
                svc.SaveConfiguracao(c, "ana");
            }
            return svc.GetService();
        }

        [Fact]
        public void Ifthenpay_DocumentoGanhaReferencia_PagamentoLidoViraRecibo()
        {
            Ativa(new IFTHENPAYConfigNew { Entidade = "11604", Subentidade = "999", APIKey = "chave" });
            var ac = Acesso();
            var doc = NovoDocumento(ac, 25.5);

            // No reference is requested explicitly: issuing the document already left one for it,
            // read here by document id.
            var refDoc = new ReferenciasDocService().DaInfoReferenciaMBDoDocumento(doc.IDdoc);
            // The reference is Subentidade 999 followed by six digits in groups of three, for
            // entity 11604, the document's 25.5 and Servico 1.
            Assert.Matches(@"^999 \d{3} \d{3}$", refDoc.ReferenciaGerada);
            Assert.Equal(("11604", 25.5m, 1), (refDoc.Entidade, refDoc.ValorTotalReferenciaGerada.Value, refDoc.Servico.Value));

            var svc = new ConfigMultibancoService().GetService();
            // Nothing is payable before the server marks the reference paid. After that exactly
            // one payment is offered for a receipt, for this document and reference with mode MB.
            Assert.Empty(svc.GetListaPagamentosParaRecibo(DateTime.Today, DateTime.Today, ac));
            srv.MarcaPagoIfthenpay("11604", refDoc.ReferenciaGerada, 25.5m, DateTime.Now);
            var pago = Assert.Single(svc.GetListaPagamentosParaRecibo(DateTime.Today, DateTime.Today, ac));
            Assert.Equal((doc.IDdoc, refDoc.ReferenciaGerada, "MB"), (pago.IDDocumento, pago.Referencia, pago.DocumentoPrimavera.ModoPag));

            var recibo = new WsFaturacaoDocumentosV2(ac).CriaRecibo(new List<Documento> { pago.DocumentoPrimavera }, "MB", "A", "RE", out string msg, "", DateTime.Today, "ana", "", "");
            Assert.NotNull(recibo);
            // Once the receipt exists, the payment is no longer offered.
            Assert.Empty(svc.GetListaPagamentosParaRecibo(DateTime.Today, DateTime.Today, ac));
        }

        [Fact]
        public void IZIpay_ReferenciaDoGatewayGuardada_PagaLida_CanceladaSoSePorPagar()
        {
            var svc = Ativa(new IZIpayConfig { ClientId = "escola", ClientSecret = "s", Entidade = "21800", SubEntidade = "12" });
            Assert.IsType<IZIPayAPIService>(svc);
            var ac = Acesso();
            var doc = NovoDocumento(ac, 40);

            // IZIpay references are created explicitly; the stored record keeps the server's
            // reference id as IdIZIPay and Servico 3.
            var r = svc.CriarReferencia(DateTime.Today, doc.IDdoc, "A", 40, doc.Numero, "FA", "ana", null, "");
            Assert.True(r.Success, r.Message);
            var refDoc = new ReferenciasDocService().DaInfoReferenciaMBDoDocumento(doc.IDdoc);
            Assert.Equal((r.Dados, srv.Referencias.Single(x => x.IdExterno == doc.IDdoc).Id, 3), (refDoc.ReferenciaGerada, refDoc.IdIZIPay, refDoc.Servico.Value));

            Assert.Empty(svc.GetListaPagamentosParaRecibo(DateTime.Today, DateTime.Today, ac));
            srv.MarcaPago(r.Dados);
            Assert.Equal(doc.IDdoc, Assert.Single(svc.GetListaPagamentosParaRecibo(DateTime.Today, DateTime.Today, ac)).IDDocumento);
            // A paid reference cannot be cancelled. An unpaid one for IZI-2 is cancelled and
            // flagged Cancelada on the server, and a document with no reference gets its own
            // message.
            Assert.False(svc.CancelaReferenciaIdDoc(doc.IDdoc).Success);

            Assert.True(svc.CriarReferencia(DateTime.Today, "IZI-2", "A", 10, 2, "FA", "ana", null, "").Success);
            Assert.True(svc.CancelaReferenciaIdDoc("IZI-2").Success);
            Assert.True(srv.Referencias.Single(x => x.IdExterno == "IZI-2").Cancelada);
            Assert.Equal("O documento não tem referência IZIpay", svc.CancelaReferenciaIdDoc("SEM-REF").Message);
        }

        [Fact]
        public void ConfiguracaoIncompleta_Recusada_SemServicoAtivoNenhum()
        {
            // Without ClientSecret the IZIpay configuration is invalid and creation is refused
            // before any call, so the server's reference count is unchanged.
            var izi = Ativa(new IZIpayConfig { ClientId = "escola", Entidade = "21800", SubEntidade = "12" });
            int n = srv.Referencias.Count;
            Assert.False(izi.ConfiguracaoValida());
            Assert.Equal("Configuração do IZIpay inválida", izi.CriarReferencia(DateTime.Today, "IZI-3", "A", 10, 3, "FA", "ana", null, "").Message);
            Assert.Equal(n, srv.Referencias.Count);

            // The Eupago configuration is invalid too, but the request still reaches the gateway.
            var eupago = Ativa(new EupagoConfig { ClientId = "escola", ClientSecret = "s", Entidade = "11249" });
            Assert.IsType<EupagoService>(eupago);
            Assert.False(eupago.ConfiguracaoValida());
            // the gateway refuses the missing key with its success flag false: no reference is kept
            var recusada = eupago.CriarReferencia(DateTime.Today, "EUP-1", "A", 10, 1, "FA", "ana", null, "");
            Assert.Equal((false, "Chave inválida"), (recusada.Success, recusada.Message));
            Assert.Null(new ReferenciasDocService().DaInfoReferenciaMBDoDocumento("EUP-1"));
            var docs = new List<DocumentosHistorico> { new DocumentosHistorico { Iddoc = "EUP-2", Serie = "A", ValorTotal = 10, NumDoc = 2, TipoDoc = "FA", DataDoc = DateTime.Today } };
            // Batch creation collects the refusal message of each document in Dados.
            Assert.Equal(new[] { "Chave inválida" }, eupago.CriaReferencias(docs, "ana", new ProgressReporter()).Dados);
            Assert.Empty(eupago.GetListaPagamentosParaRecibo(DateTime.Today, DateTime.Today, Acesso()));
            // An IFTHENPAYConfigNew without APIKey is invalid as well.
            Assert.False(Ativa(new IFTHENPAYConfigNew { Entidade = "11604", Subentidade = "999" }).ConfiguracaoValida());

            Assert.Null(Ativa(null));
        }

        [Fact]
        public void ReferenciaMZ_GuardadaComMulta_DigitosDeControloDaEntidade()
        {
            var multas = new MultasServices(cnn);
            // A fine for days 11 to 9999 with rate 10 exists only while the reference is generated
            // and is deleted right after.
            var multa = multas.SaveMulta(new Multa { DiaDe = 11, DiaAte = 9999, Taxa = 10 });
            IFTHENHELPER.GeraReferenciaMZ(cnn, "MZ-1", "7", 1250.50m, new DateTime(2024, 3, 5), "A", 0, "ana", null, "7");
            multas.DeleteMulta(multa);

            var r = new ReferenciasDocService().DaInfoReferenciaMBDoDocumento("MZ-1");
            // The fine raises the amount by 10%, so 1250.50 × 1.1 = 1375.55 is kept in
            // ValorTotalReferenciaGeradaAuxUm next to the base 1250.50, for entity 19001.
            Assert.Equal(("19001", 1250.50m, 1375.55m), (r.Entidade, r.ValorTotalReferenciaGerada.Value, r.ValorTotalReferenciaGeradaAuxUm.Value));
            Assert.Equal("202200071", r.ReferenciaGerada.Substring(0, 9));
            Assert.Equal(11, r.ReferenciaGerada.Length);
            // The 11-digit reference starts with a fixed 9-digit prefix, and the entity followed
            // by the reference taken mod 97 gives 1, the ISO 7064 check also used by IBAN.
            Assert.Equal(1, (int)(BigInteger.Parse("19001" + r.ReferenciaGerada) % 97));
        }

        [Fact]
        public void MBWay_PedidoEnviado_EstadoLido_ReciboSoQuandoPago()
        {
            var fs = new FaturacaoService();
            var api = new AcessoAoServico(cnn);
            var ac = Acesso();
            ac.MBwayKey = "MBW-1";
            api.Save(ac);
            // Requests are refused with this message until the access is saved with MBWayAtivo
            // set.
            Assert.Equal("O serviço de MB Way não está ativo", fs.MBwaySetPedido(cnn, "912345678", "x", "FA", "A", 1, 10, "ana").Message);
            ac.MBWayAtivo = true;
            api.Save(ac);
            var doc = NovoDocumento(ac, 30);

            var ped = fs.MBwaySetPedido(cnn, "912345678", doc.IDdoc, "FA", "A", doc.Numero, 30, "ana");
            Assert.True(ped.Success, ped.Message);
            var noGateway = srv.PedidosMBWay.Single(x => x.IdPedido == ped.Dados.IdPedido);
            // The server receives the reference built from the document, the amount with two
            // decimals and the access's MBwayKey; a 5-digit phone number is refused.
            Assert.Equal(("2FAAN" + doc.Numero, "30.00", "MBW-1"), (noGateway.Referencia, noGateway.Valor, noGateway.MbWayKey));
            Assert.False(fs.MBwaySetPedido(cnn, "91234", doc.IDdoc, "FA", "A", doc.Numero, 30, "ana").Success);

            var ids = new List<string> { ped.Dados.IdPedido };
            // Before payment the receipt call returns one entry with no Doc. After MarcaPago the
            // state reads PAGO, a receipt is made and the invoice has nothing pending.
            Assert.Null(Assert.Single(fs.CriaRecibosPedidoMBway(cnn, ids, "ana").Dados).Doc);
            srv.MarcaPago(ped.Dados.IdPedido);
            Assert.Equal("PAGO", Assert.Single(fs.GetEstadosPedidoMBway(cnn, ids).Dados).Estado);
            var rec = Assert.Single(fs.CriaRecibosPedidoMBway(cnn, ids, "ana").Dados);
            Assert.NotNull(rec.Doc);
            Assert.Equal(0, new WsFaturacaoDocumentosV2(ac).ValorPendente(new List<string> { doc.IDdoc }, true, out string msg).Single().Pendente);
        }
    }
}
