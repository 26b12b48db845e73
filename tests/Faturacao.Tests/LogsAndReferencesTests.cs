/*
 * Checks two services that take no connection: generic logs looked up by their title, and the
 * payment reference kept for a document.
 */
using System;
using System.Linq;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.Logs;
using Xunit;

namespace Faturacao.Tests
{
    public class LogsAndReferencesTests
    {
        public LogsAndReferencesTests()
        {
            // Reads TestHost.Cnn only for the getter's effect; the value is dropped, and neither
            // service is given a connection.
            _ = TestHost.Cnn;
        }

        [Fact]
        public void LogsService_GenericLogIsFoundByItsTitleOnly()
        {
            // A fresh GUID makes the title unique, so the first lookup cannot find a log left from
            // an earlier run.
            var key = "Chave_" + Guid.NewGuid().ToString("N");
            var logs = new LogsService();
            Assert.Null(logs.GetLogGenerico(key));

            logs.GravaLogGeneralizado("7", "Menu", key, "Atualizacao feita", "ana");

            var log = logs.GetLogGenerico(key);
            Assert.Equal(("Generalizado", "7", "Menu"), (log.ClassName, log.IDUtilizador, log.FromMenu));
            Assert.Contains("Atualizacao feita", log.DataMember);
            // Lookup is by the exact title: a key with an extra x finds nothing.
            Assert.Null(logs.GetLogGenerico(key + "x"));
        }

        [Fact]
        public void ReferenciasDocService_DocumentKeepsItsFirstReference()
        {
            var idDoc = Guid.NewGuid().ToString();
            var srv = new ReferenciasDocService();
            srv.Save(new ReferenciaGeradaDocFat { IDDoc = idDoc, ReferenciaGerada = "123 456 789", Data = DateTime.Today }, "ana");
            // A second save for the same IDDoc is expected not to replace the first reference.
            srv.Save(new ReferenciaGeradaDocFat { IDDoc = idDoc, ReferenciaGerada = "999 999 999", Data = DateTime.Today }, "ana");

            Assert.Equal("123 456 789", srv.DaReferenciaMBDoDocumento(idDoc));
            // The reference stored as 123 456 789 is found when asked for as 123456789 in the
            // current year, and it maps back to idDoc.
            Assert.Equal(idDoc, srv.GetDocumntosDasReferencias(new[] { "123456789" }.ToList(), DateTime.Today.Year)["123456789"]);
        }
    }
}
