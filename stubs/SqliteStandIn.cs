// Stand-in for SQL Server under InovarMais.Core, MilaLia.Core, ServiceStack.OrmLite and SisoDb (not served, no
// server here): the one connection-string store the two Core libraries share, an SQLite connection whose commands
// rewrite the T-SQL idioms of the given SQL before SQLite runs them, and the value conversions both ways.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Stubs.Data
{
    /// <summary>Connection strings by database name (the BdItem member name), shared by both Core libraries.</summary>
    internal static class ConnectionStrings
    {
        static readonly Dictionary<string, string> map = new Dictionary<string, string>();

        public static string Get(string name)
        {
            lock (map) return map.TryGetValue(name, out var cnn) ? cnn : null;
        }

        public static void Set(string name, string connectionString)
        {
            lock (map) map[name] = connectionString;
        }
    }

    /// <summary>An SQLite connection whose commands take T-SQL text.</summary>
    internal class TSqlConnection : SqliteConnection
    {
        public int CommandTimeoutSeconds { get; set; } = 30;

        public TSqlConnection(string connectionString) : base(connectionString) { }

        public static TSqlConnection OpenNew(string connectionString)
        {
            var cnn = new TSqlConnection(connectionString);
            cnn.Open();
            return cnn;
        }

        public override SqliteCommand CreateCommand()
        {
            return new TSqlCommand { Connection = this, CommandTimeout = CommandTimeoutSeconds };
        }

        public TSqlCommand Command(string sql, IEnumerable<SqlParameter> parameters)
        {
            var cmd = (TSqlCommand)CreateCommand();
            cmd.CommandText = sql;
            if (parameters != null)
                foreach (var p in parameters)
                    cmd.Parameters.AddWithValue(p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName, Values.ToDb(p.Value));
            return cmd;
        }

        public DataTable Query(string sql, IEnumerable<SqlParameter> parameters)
        {
            using (var cmd = Command(sql, parameters))
            using (var reader = cmd.ExecuteReader())
            {
                var table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var name = reader.GetName(i);
                    while (table.Columns.Contains(name)) name += "1";
                    table.Columns.Add(name, typeof(object));
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
                return table;
            }
        }

        public int Execute(string sql, IEnumerable<SqlParameter> parameters)
        {
            using (var cmd = Command(sql, parameters))
                return cmd.ExecuteNonQuery();
        }
    }

    internal class TSqlCommand : SqliteCommand
    {
        public override string CommandText
        {
            get => base.CommandText;
            set => base.CommandText = TSql.ToSqlite(value);
        }
    }

    /// <summary>The T-SQL idioms that the SQL written in src uses, rewritten for SQLite.</summary>
    internal static class TSql
    {
        const RegexOptions Opts = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        public static string ToSqlite(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;

            // exec sp_columns @table: the table's columns in a COLUMN_NAME column
            var m = Regex.Match(sql, @"^\s*exec\s+sp_columns\s+(@\w+)\s*$", Opts);
            // SQL Server's sp_columns returns one row per column with many fields, such as table
            // name, type and length. This stub gives only COLUMN_NAME, and only when the whole
            // text is that single call.
            if (m.Success)
                return "SELECT name AS COLUMN_NAME FROM pragma_table_info(" + m.Groups[1].Value + ")";

            sql = Regex.Replace(sql, @"\bdbo\.", "", Opts);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Opts);
            sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", Opts);
            sql = Regex.Replace(sql, @"\{\s*fn\s+UCASE\s*\((.*?)\)\s*\}", "UPPER($1)", Opts);

            // SELECT TOP n ... : SELECT ... LIMIT n
            m = Regex.Match(sql, @"^(\s*SELECT\s+)TOP\s+(\d+)\s+(.*?)[\s;]*$", Opts);
            if (m.Success)
                sql = m.Groups[1].Value + m.Groups[3].Value + " LIMIT " + m.Groups[2].Value;

            // DELETE FROM t FROM <joins> WHERE ... : delete the rows of t that the join selects
            m = Regex.Match(sql, @"^\s*DELETE\s+(?:FROM\s+)?(\w+)\s+FROM\s+(.*)$", Opts);
            if (m.Success)
                sql = "DELETE FROM " + m.Groups[1].Value + " WHERE rowid IN (SELECT " + m.Groups[1].Value + ".rowid FROM " + m.Groups[2].Value + ")";

            return sql;
        }
    }

    /// <summary>Values to and from SQLite.</summary>
    internal static class Values
    {
        public static object ToDb(object value)
        {
            if (value == null) return DBNull.Value;
            var type = value.GetType();
            if (type.IsEnum) return Convert.ToInt64(value);
            // A decimal goes to SQLite as a double, so digits beyond double precision are lost. A
            // SQL Server decimal column keeps them exact.
            if (value is decimal d) return (double)d;
            if (value is Guid || value is char || value is TimeSpan) return value.ToString();
            if (value is string || value is DBNull || type.IsPrimitive || value is DateTime || value is DateTimeOffset || value is byte[])
                return value;
            return JsonConvert.SerializeObject(value);
        }

        public static object FromDb(object value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || value is DBNull)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            var t = underlying ?? type;
            if (t.IsInstanceOfType(value)) return value;

            var inv = CultureInfo.InvariantCulture;
            var text = value as string;
            if (t == typeof(string)) return Convert.ToString(value, inv);
            if (t.IsEnum) return text != null && !long.TryParse(text, out _) ? Enum.Parse(t, text, true) : Enum.ToObject(t, Convert.ToInt64(value, inv));
            if (t == typeof(Guid)) return Guid.Parse(Convert.ToString(value, inv));
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(Convert.ToString(value, inv), inv);
            if (t == typeof(DateTime) && text != null) return DateTime.Parse(text, inv);
            if (t == typeof(bool) && text != null) return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsPrimitive || t == typeof(decimal) || t == typeof(DateTime)) return Convert.ChangeType(value, t, inv);
            return JsonConvert.DeserializeObject(Convert.ToString(value, inv), t);
        }
    }
}
