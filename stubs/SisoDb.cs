// Stand-in for SisoDb (not served): a small document store over the SQLite connection of SqliteStandIn.cs. Each
// stored type T has a table TStructure (Id, Json), made on first use, whose ids are assigned on insert and written
// back into the object's Id; and, as SisoDb keeps, a string index TStrings (StructureId, MemberPath, Value) of the
// text members, which the given SQL reads. Queries load the type's documents and filter them in memory.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SisoDb.Dac;
using Stubs.Data;

namespace SisoDb.Dac
{
    public interface IAdoDriver
    {
        int CommandTimeout { get; set; }
    }
}

namespace SisoDb
{
    public interface ISisoConnectionInfo
    {
        string ConnectionString { get; }
    }

    public interface ISisoDatabase
    {
        IDbMaintenance Maintenance { get; }
        void InitializeExisting();
        ISession BeginSession();
    }

    public interface IDbMaintenance
    {
        /// <summary>Deletes every stored document.</summary>
        void Reset();
        /// <summary>Rebuilds the string index of T from its stored documents.</summary>
        void RegenerateQueryIndexesFor<T>() where T : class;
    }

    public interface ISession : IDisposable
    {
        ISisoDatabase Db { get; }
        IQueryable<T> Query<T>() where T : class;
        T GetById<T>(object id) where T : class;
        bool Exists<T>(object id) where T : class;
        bool Any<T>() where T : class;
        ISession Insert<T>(T item) where T : class;
        ISession Update<T>(T item) where T : class;
        ISession DeleteById<T>(object id) where T : class;
        ISession Clear<T>() where T : class;
    }

    class SqliteSisoDatabase : ISisoDatabase, IDbMaintenance
    {
        readonly string connectionString;
        readonly IAdoDriver driver;
        readonly HashSet<Type> created = new HashSet<Type>();

        public SqliteSisoDatabase(string connectionString, IAdoDriver driver)
        {
            this.connectionString = connectionString;
            this.driver = driver;
        }

        public IDbMaintenance Maintenance => this;

        public void InitializeExisting()
        {
            using (Open()) { }
        }

        public ISession BeginSession() => new SqliteSession(this);

        public void Reset()
        {
            using (var cnn = Open())
            {
                foreach (DataRow row in cnn.Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE '%Structure'", null).Rows)
                {
                    var name = ((string)row[0]).Substring(0, ((string)row[0]).Length - "Structure".Length);
                    cnn.Execute("DELETE FROM \"" + name + "Structure\"", null);
                    cnn.Execute("DELETE FROM \"" + name + "Strings\"", null);
                    cnn.Execute("DELETE FROM sqlite_sequence WHERE name = @name", new[] { new SqlParameter("name", name + "Structure") });
                }
            }
        }

        public void RegenerateQueryIndexesFor<T>() where T : class
        {
            using (var cnn = Open<T>())
            {
                cnn.Execute("DELETE FROM \"" + typeof(T).Name + "Strings\"", null);
                foreach (DataRow row in cnn.Query("SELECT Id, Json FROM \"" + typeof(T).Name + "Structure\"", null).Rows)
                    WriteIndex(cnn, typeof(T), Convert.ToInt64(row[0]), (string)row[1]);
            }
        }

        internal TSqlConnection Open()
        {
            var cnn = TSqlConnection.OpenNew(connectionString);
            cnn.CommandTimeoutSeconds = driver.CommandTimeout;
            return cnn;
        }

        /// <summary>A connection on which the tables of T exist.</summary>
        internal TSqlConnection Open<T>()
        {
            var cnn = Open();
            lock (created)
            {
                if (created.Add(typeof(T)))
                {
                    cnn.Execute("CREATE TABLE IF NOT EXISTS \"" + typeof(T).Name + "Structure\" (Id INTEGER PRIMARY KEY AUTOINCREMENT, Json TEXT NOT NULL)", null);
                    cnn.Execute("CREATE TABLE IF NOT EXISTS \"" + typeof(T).Name + "Strings\" (StructureId INTEGER, MemberPath TEXT, Value TEXT)", null);
                }
            }
            return cnn;
        }

        /// <summary>One index row per text value of the document, by its member path (list positions left out).</summary>
        internal static void WriteIndex(TSqlConnection cnn, Type type, long id, string json)
        {
            cnn.Execute("DELETE FROM \"" + type.Name + "Strings\" WHERE StructureId = @id", new[] { new SqlParameter("id", id) });
            foreach (var value in JToken.Parse(json).SelectTokens("..*").OfType<JValue>().Where(v => v.Type == JTokenType.String))
            {
                var path = string.Join(".", value.Ancestors().OfType<JProperty>().Reverse().Select(p => p.Name));
                cnn.Execute("INSERT INTO \"" + type.Name + "Strings\" (StructureId, MemberPath, Value) VALUES (@id, @path, @value)",
                    new[] { new SqlParameter("id", id), new SqlParameter("path", path), new SqlParameter("value", (string)value) });
            }
        }
    }

    class SqliteSession : ISession
    {
        readonly SqliteSisoDatabase db;

        public SqliteSession(SqliteSisoDatabase db)
        {
            this.db = db;
        }

        public ISisoDatabase Db => db;

        public IQueryable<T> Query<T>() where T : class
        {
            using (var cnn = db.Open<T>())
                return cnn.Query("SELECT Json FROM \"" + typeof(T).Name + "Structure\" ORDER BY Id", null).Rows.Cast<DataRow>()
                    .Select(r => JsonConvert.DeserializeObject<T>((string)r[0])).ToList().AsQueryable();
        }

        public T GetById<T>(object id) where T : class
        {
            using (var cnn = db.Open<T>())
            {
                var rows = cnn.Query("SELECT Json FROM \"" + typeof(T).Name + "Structure\" WHERE Id = @id", new[] { new SqlParameter("id", id) }).Rows;
                return rows.Count == 0 ? null : JsonConvert.DeserializeObject<T>((string)rows[0][0]);
            }
        }

        public bool Exists<T>(object id) where T : class
        {
            using (var cnn = db.Open<T>())
                return cnn.Query("SELECT 1 FROM \"" + typeof(T).Name + "Structure\" WHERE Id = @id", new[] { new SqlParameter("id", id) }).Rows.Count > 0;
        }

        public bool Any<T>() where T : class
        {
            using (var cnn = db.Open<T>())
                return cnn.Query("SELECT 1 FROM \"" + typeof(T).Name + "Structure\" LIMIT 1", null).Rows.Count > 0;
        }

        public ISession Insert<T>(T item) where T : class
        {
            using (var cnn = db.Open<T>())
            {
                cnn.Execute("INSERT INTO \"" + typeof(T).Name + "Structure\" (Json) VALUES ('')", null);
                var id = Convert.ToInt64(cnn.Query("SELECT last_insert_rowid()", null).Rows[0][0]);
                var idProperty = IdProperty(typeof(T));
                // The database row id is a long, and Convert.ChangeType turns it into the Id
                // member's type, so only numeric Id members work here; SisoDb itself also gives
                // Guid ids.
                idProperty.SetValue(item, Convert.ChangeType(id, idProperty.PropertyType));
                Write(cnn, item, id);
            }
            return this;
        }

        public ISession Update<T>(T item) where T : class
        {
            using (var cnn = db.Open<T>())
                Write(cnn, item, Convert.ToInt64(IdProperty(typeof(T)).GetValue(item)));
            return this;
        }

        public ISession DeleteById<T>(object id) where T : class
        {
            using (var cnn = db.Open<T>())
            {
                cnn.Execute("DELETE FROM \"" + typeof(T).Name + "Structure\" WHERE Id = @id", new[] { new SqlParameter("id", id) });
                cnn.Execute("DELETE FROM \"" + typeof(T).Name + "Strings\" WHERE StructureId = @id", new[] { new SqlParameter("id", id) });
            }
            return this;
        }

        public ISession Clear<T>() where T : class
        {
            using (var cnn = db.Open<T>())
            {
                cnn.Execute("DELETE FROM \"" + typeof(T).Name + "Structure\"", null);
                cnn.Execute("DELETE FROM \"" + typeof(T).Name + "Strings\"", null);
            }
            return this;
        }

        /// <summary>
        /// In SisoDb a session is a unit of work whose changes commit together when it is disposed;
        /// in this stub each call writes at once on its own connection and Dispose does nothing, so
        /// earlier writes stay after a later failure.
        /// </summary>
        public void Dispose() { }

        static void Write<T>(TSqlConnection cnn, T item, long id)
        {
            var json = JsonConvert.SerializeObject(item);
            cnn.Execute("UPDATE \"" + typeof(T).Name + "Structure\" SET Json = @json WHERE Id = @id",
                new[] { new SqlParameter("json", json), new SqlParameter("id", id) });
            SqliteSisoDatabase.WriteIndex(cnn, typeof(T), id, json);
        }

        static PropertyInfo IdProperty(Type type)
        {
            return type.GetProperty("Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? throw new InvalidOperationException(type.Name + " has no Id member.");
        }
    }
}

namespace SisoDb.Sql2005
{
    public class Sql2005ConnectionInfo : ISisoConnectionInfo
    {
        public string ConnectionString { get; }

        public Sql2005ConnectionInfo(string connectionString)
        {
            ConnectionString = connectionString;
        }
    }

    public class Sql2005ProviderFactory
    {
        class AdoDriver : IAdoDriver
        {
            public int CommandTimeout { get; set; } = 15;
        }

        /// <summary>The driver whose command timeout the database's commands take.</summary>
        public virtual IAdoDriver GetAdoDriver() => new AdoDriver();
    }

    public class Sql2005DbFactory
    {
        public ISisoDatabase CreateDatabase(ISisoConnectionInfo connectionInfo, Sql2005ProviderFactory providerFactory)
        {
            return new SqliteSisoDatabase(connectionInfo.ConnectionString, providerFactory.GetAdoDriver());
        }
    }
}

namespace SisoDb.Querying
{
    public static class QueryExtensions
    {
        /// <summary>True when the value is one of the values.</summary>
        public static bool QxIn<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }
    }
}
