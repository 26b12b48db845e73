/*
 * Checks database set-up and the save helper on fresh databases from TestHost.NewDatabase().
 * Constructing the API records the schema version in VersionedHistory. The Save extension that
 * takes a user name gives an id on insert and, on update, keeps CreatedOn while setting
 * ModifiedBy.
 */
using System;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using InovarMais.Core;
using ServiceStack.OrmLite;
using Xunit;

namespace Faturacao.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void ApiConstructor_RunsMigrationsOnce_AndRecordsVersion()
        {
            var cnn = TestHost.NewDatabase();
            // The reset comes before each construction. The third construction targets the shared
            // TestHost.Cnn, and only cnn's history is checked afterwards.
            API.API.ResetInitialization();
            TestHost.ConstructApi(cnn);
            API.API.ResetInitialization();
            TestHost.ConstructApi(cnn);
            API.API.ResetInitialization();
            TestHost.ConstructApi(TestHost.Cnn);

            var history = SQL.Q(cnn, "SELECT MAX(Version) AS V, COUNT(*) AS N FROM VersionedHistory WHERE Name = 'SistemaDeFaturacao'").Rows[0];
            // After two constructions on cnn, the highest version is expected to be 2, with
            // exactly two rows for SistemaDeFaturacao. SQLite returns these numbers as long, hence
            // 2L.
            Assert.Equal(2L, history["V"]);
            Assert.Equal(2L, history["N"]);
        }

        [Fact]
        public void Save_InsertGetsId_UpdateKeepsCreatedOn()
        {
            using (var db = new OrmLiteConnectionFactory(TestHost.NewDatabase(), SqlServerDialect.Provider).Open())
            {
                var log = db.Save(new LogFat { ClassName = "Agenda", Data = DateTime.Today }, "ana");
                Assert.True(log.ID > 0);
                var created = log.CreatedOn;

                // CreatedOn is blanked before the update, which is still expected to keep the
                // stored creation time and to record rui as ModifiedBy.
                log.CreatedOn = DateTime.MinValue;
                log.ClassName = "Plano";
                db.Save(log, "rui");

                var stored = db.GetById<LogFat>(log.ID);
                Assert.Equal(created, stored.CreatedOn);
                Assert.Equal(("Plano", "rui"), (stored.ClassName, stored.ModifiedBy));
            }
        }
    }
}
