// Stand-in for the InovarMais.Core library (not served): the members src calls, over SQLite (see SqliteStandIn.cs):
// SQL (connection strings by BdItem, queries and statements with SqlParameter values), BdItem, the versioned history
// registry the migrations record to, and the extensions on string, IEnumerable<string>, DataRow and DataTable.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using Stubs.Data;

namespace InovarMais.Core.Shared
{
    /// <summary>The databases of the suite.</summary>
    public enum BdItem
    {
        AlunosApp,
        Central,
        DbAplicacao,
        GESTAO,
        Monitor,
        PHC
    }
}

namespace InovarMais.Core
{
    public static class SQL
    {
        public static readonly SqlParameter[] EmptyParam = new SqlParameter[0];

        public static void SetConnectionString(BdItem bd, string connectionString)
        {
            ConnectionStrings.Set(bd.ToString(), connectionString);
        }

        public static string GetConnectionString(BdItem bd)
        {
            return ConnectionStrings.Get(bd.ToString());
        }

        public static SqlParameter Parameter<T>(string name, T value)
        {
            return new SqlParameter(name, (object)value ?? DBNull.Value);
        }

        public static DataTable Q(BdItem bd, string sql, params SqlParameter[] parameters)
        {
            return Q(GetConnectionString(bd), sql, parameters);
        }

        public static DataTable Q(string connectionString, string sql, params SqlParameter[] parameters)
        {
            using (var cnn = TSqlConnection.OpenNew(connectionString))
                return cnn.Query(sql, parameters);
        }

        public static int X(string connectionString, string sql, params SqlParameter[] parameters)
        {
            using (var cnn = TSqlConnection.OpenNew(connectionString))
                return cnn.Execute(sql, parameters);
        }

        public static int X(string connectionString, string sql, SqlParameter parameter, params SqlParameter[] parameters)
        {
            return X(connectionString, sql, new[] { parameter }.Concat(parameters).ToArray());
        }
    }

    /// <summary>
    /// The versions applied to a named system, kept in the table VersionedHistory of the database that
    /// SQL.SetConnectionString set last for BD_SIGF_PROD (the one the API is built with).
    /// </summary>
    public class VersionedHistoryRegistry
    {
        public class History
        {
            public int Version { get; set; }
            public string Description { get; set; }
            public string CreatedBy { get; set; }
            public DateTime CreatedOn { get; set; }
        }

        const string CreateTable = "CREATE TABLE IF NOT EXISTS VersionedHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, " +
            "Name TEXT NOT NULL, Version INTEGER NOT NULL, Description TEXT, CreatedBy TEXT, CreatedOn TEXT)";

        readonly string name;

        public VersionedHistoryRegistry(string name)
        {
            this.name = name;
        }

        public History GetLastVersion()
        {
            using (var cnn = Open())
            {
                var table = cnn.Query("SELECT Version, Description, CreatedBy, CreatedOn FROM VersionedHistory WHERE Name = @name " +
                    "ORDER BY Version DESC LIMIT 1", new[] { SQL.Parameter("name", name) });
                if (table.Rows.Count == 0) return null;
                var row = table.Rows[0];
                return new History
                {
                    Version = row.Try("Version", 0),
                    Description = row.Try("Description", ""),
                    CreatedBy = row.Try("CreatedBy", ""),
                    CreatedOn = row.Try("CreatedOn", DateTime.MinValue)
                };
            }
        }

        public void CreateVersion(string description, int version, string createdBy)
        {
            using (var cnn = Open())
                cnn.Execute("INSERT INTO VersionedHistory (Name, Version, Description, CreatedBy, CreatedOn) " +
                    "VALUES (@name, @version, @description, @createdBy, @createdOn)",
                    new[] { SQL.Parameter("name", name), SQL.Parameter("version", version), SQL.Parameter("description", description),
                        SQL.Parameter("createdBy", createdBy), SQL.Parameter("createdOn", DateTime.Now) });
        }

        static TSqlConnection Open()
        {
            var cnn = TSqlConnection.OpenNew(ConnectionStrings.Get("BD_SIGF_PROD"));
            cnn.Execute(CreateTable, null);
            return cnn;
        }
    }

    public static class StringExtensions
    {
        /// <summary>Doubles the single quotes, as inside an SQL string literal.</summary>
        public static string EscapeToSql(this string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>An SQL IN list of the values as string literals: ('a','b'); (NULL) when there are none.</summary>
        public static string BuildIn(this IEnumerable<string> values)
        {
            var list = values.Select(v => "'" + v.EscapeToSql() + "'").ToList();
            return list.Count == 0 ? "(NULL)" : "(" + string.Join(",", list) + ")";
        }
    }
}

namespace InovarMais.Core.Extensions.Data
{
    public static class DataRows
    {
        /// <summary>The column's value converted to T; the default when the column is missing, null or not convertible.</summary>
        public static T Try<T>(this DataRow row, string column, T defaultValue)
        {
            if (row == null || !row.Table.Columns.Contains(column)) return defaultValue;
            try
            {
                var value = row[column];
                return value is DBNull ? defaultValue : (T)Values.FromDb(value, typeof(T));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>The column's value as text, "" when missing or null.</summary>
        public static string Try(this DataRow row, string column)
        {
            return row.Try(column, "");
        }
    }

    public static class DataTables
    {
        /// <summary>The column's values converted to T, one per row.</summary>
        public static List<T> ColumnAsList<T>(this DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r.Try(column, default(T))).ToList();
        }

        /// <summary>The distinct whole-number values of the column.</summary>
        public static IEnumerable<int> Distinct(this DataTable table, string column)
        {
            return table.ColumnAsList<int>(column).Distinct();
        }
    }
}
