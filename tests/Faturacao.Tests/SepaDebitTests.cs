using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V2;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    public class SepaDebitTests
    {
        [Fact]
        public void Credor_GuardadoAtualizadoELido()
        {
            var db = new DadosDoCredor(TestHost.Cnn);
            var c = db.Save(new DadosCredor(0, "Escola", "PT12ZZZ123456", "PT50000201231234567890154", "CGDIPTPL"));
            c.NomeCredor = "Escola B";
            db.Save(c);
            Assert.Equal("Escola B", db.Get(c.Id).NomeCredor);
        }

        [Fact]
        public void Mandatos_AtivarDeixaUmPorNif_EPrimeiraCobrancaPassaARecorrente()
        {
            var db = new MandatosCliente(TestHost.Cnn);
            var velho = db.Save(new Mandatos { NIF = "211111111", NumAutorizacao = "A1", AutorizacaoAtiva = true });
            var novo = db.Save(new Mandatos { NIF = "211111111", NumAutorizacao = "A2" });
            db.SetAtivo(novo.Id);
            Assert.Equal(2, db.GetNIF("211111111").Count);
            Assert.Equal("A2", db.GetNIFAtivo("211111111").NumAutorizacao);
            Assert.DoesNotContain(db.GetAtivos(), x => x.Id == velho.Id);

            db.MudaEstadoTipoCobranca(new List<int> { novo.Id, velho.Id });
            Assert.Equal("RCUR", db.Get(novo.Id).EstadoEnvio);
            Assert.Equal("FRST", db.Get(velho.Id).EstadoEnvio);
            Assert.DoesNotContain(db.GetAtivosPrimeiraCobranca(), x => x.Id == novo.Id);
        }

        [Fact]
        public void FichSEPA_GuardadoGanhaMsgIdComOId()
        {
            var db = new FichSEPA(TestHost.Cnn);
            var f = db.Save(new FicheiroSEPA(0, "x.xml", new DateTime(2024, 3, 5, 14, 7, 9), "/tmp/x.xml"));
            Assert.Equal("20240305140709-" + f.Id, db.Get(f.Id).MsgId);
        }

        [Fact]
        public void CodigosDD_ExplicaCodigosDeRetorno()
        {
            CodigosDD.Iniciar();
            Assert.Equal("Mensagem totalmente rejeitada", CodigosDD.DcRetornoCabecalho["M002"]);
            Assert.True(CodigosDD.DcCodigosReversao.ContainsKey("0000"));
        }
    }
}
