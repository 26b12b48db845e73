using System;
using System.IO;
using System.Linq;
using Faturacao.DBASE;
using Microsoft.Data.Sqlite;
using Xunit;

// The connection strings and the document store are process-wide, as in the host: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Faturacao.Tests
{
    /// <summary>The host's part for the tests: one SQLite database made from src/DAL/Schema.sql, every connection set.</summary>
    public static class TestHost
    {
        class HostApi : API.API
        {
            public HostApi(string identCnn) : base(identCnn) { }
        }

        static readonly Lazy<string> shared = new Lazy<string>(() =>
        {
            var cnn = NewDatabase();
            foreach (InovarMais.Core.Shared.BdItem bd in Enum.GetValues(typeof(InovarMais.Core.Shared.BdItem)))
                InovarMais.Core.SQL.SetConnectionString(bd, cnn);
            BaseService.CheckConnection(cnn);
            new HostApi(cnn);
            return cnn;
        });

        static readonly Lazy<Stubs.InvoicingServer> invoicing = new Lazy<Stubs.InvoicingServer>(() =>
        {
            var srv = new Stubs.InvoicingServer();
            Properties.Settings.Default["UrlAcessoPrimavera"] = srv.Url;
            Properties.Settings.Default["UrlAcessoSIGE"] = srv.Url;
            return srv;
        });

        /// <summary>The invoicing web services' stand-in, started on first use, the access addresses pointed at it.</summary>
        public static Stubs.InvoicingServer Invoicing => invoicing.Value;

        /// <summary>Access record 1 saved through API.V1.AcessoAoServico, as the host's settings page does: the school's account
        /// (NifEscola/SecretEscola), the stand-in's address, and the document types FA, FR, NC and RE with series "A".</summary>
        public static AcessoServico GravaAcessoFaturacao()
        {
            Invoicing.SetAcesso(NifEscola, SecretEscola);
            Invoicing.SetReference("tiposDocumento", new[] { ("FA", "D"), ("FR", "D"), ("NC", "C"), ("RE", "C") }.Select(t => new { Documento = t.Item1, Natureza = t.Item2 }));
            var ac = new AcessoServico(1, NifEscola, SecretEscola, Invoicing.Url, false, false);
            ac.TipoDocs.Add(new ConfigTipoDoc("FA", "FA", "Fatura", "A", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.Fatura, "D", true));
            ac.TipoDocs.Add(new ConfigTipoDoc("FR", "FR", "Fatura recibo", "A", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.FaturaRecibo, "D", true));
            ac.TipoDocs.Add(new ConfigTipoDoc("NC", "NC", "Nota de crédito", "A", ExternalServices.Domain.ModuloFaturacao.Vendas, ExternalServices.TipoDoc.NotaCredito, "C", true));
            ac.TipoDocs.Add(new ConfigTipoDoc("RE", "RE", "Recibo", "A", ExternalServices.Domain.ModuloFaturacao.ContaCorrente, ExternalServices.TipoDoc.Recibo, "C", true));
            var api = new API.V1.AcessoAoServico(Cnn);
            api.Save(ac);
            return api.Get(1);
        }

        /// <summary>The shared database, set up on first use as the host does.</summary>
        public static string Cnn => shared.Value;

        /// <summary>Sets the shared database up when the test assembly loads, before any test can bind the document store
        /// (DAL.DB) to a connection string not yet set.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void SetUpFirst() => _ = Cnn;

        /// <summary>Builds an API object as the host does (runs the set-up when it is due).</summary>
        public static void ConstructApi(string cnn) => new HostApi(cnn);

        /// <summary>The school's account in the invoicing stand-in (access record 1).</summary>
        public const string NifEscola = "509000001", SecretEscola = "escola-s3gredo";

        /// <summary>Access record 1, saved on first use with the school's account that the invoicing stand-in accepts.</summary>
        public static AcessoServico Acesso1()
        {
            var aas = new API.V1.AcessoAoServico(Cnn);
            if (aas.Get(1) == null)
            {
                Invoicing.SetAcesso(NifEscola, SecretEscola);
                aas.Save(new AcessoServico(0, NifEscola, SecretEscola, Invoicing.Url, false, false));
            }
            return aas.Get(1);
        }

        /// <summary>A new SQLite database made from src/DAL/Schema.sql; returns its connection string.</summary>
        public static string NewDatabase()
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
    }
}
