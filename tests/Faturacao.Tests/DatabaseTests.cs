using System;
using System.IO;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using InovarMais.Core;
using ServiceStack.OrmLite;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Faturacao.Tests
{
    public class DatabaseTests
    {
        class HostApi : API.API
        {
            public HostApi(string identCnn) : base(identCnn) { }
        }

        /// <summary>A new SQLite database made from src/DAL/Schema.sql; returns its connection string.</summary>
        static string NewDatabase()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "src", "DAL", "Schema.sql"))) dir = Path.GetDirectoryName(dir);
            var cnn = "Data Source=" + Path.Combine(Path.GetTempPath(), "fat-" + Guid.NewGuid().ToString("N") + ".db");
            using (var db = new SqliteConnection(cnn))
            {
                db.Open();
                var cmd = db.CreateCommand();
                cmd.CommandText = File.ReadAllText(Path.Combine(dir, "src", "DAL", "Schema.sql"));
                cmd.ExecuteNonQuery();
            }
            return cnn;
        }

        [Fact]
        public void ApiConstructor_RunsMigrationsOnce_AndRecordsVersion()
        {
            var cnn = NewDatabase();
            API.API.ResetInitialization();
            new HostApi(cnn);
            API.API.ResetInitialization();
            new HostApi(cnn);

            var history = SQL.Q(cnn, "SELECT MAX(Version) AS V, COUNT(*) AS N FROM VersionedHistory WHERE Name = 'SistemaDeFaturacao'").Rows[0];
            Assert.Equal(2L, history["V"]);
            Assert.Equal(2L, history["N"]);
        }

        [Fact]
        public void Save_InsertGetsId_UpdateKeepsCreatedOn()
        {
            using (var db = new OrmLiteConnectionFactory(NewDatabase(), SqlServerDialect.Provider).Open())
            {
                var log = db.Save(new LogFat { ClassName = "Agenda", Data = DateTime.Today }, "ana");
                Assert.True(log.ID > 0);
                var created = log.CreatedOn;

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
