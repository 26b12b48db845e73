// Stand-in for ServiceStack.OrmLite (not served): a small object mapper over the SQLite connection of
// SqliteStandIn.cs. Table = the class's [Alias] (else its name; [Schema] dropped), columns = public properties with a
// setter, less [Ignore], named by their [Alias]; the key is the [PrimaryKey] ([AutoIncrement], "Id") property, and an
// [AutoIncrement] key is left to the database on insert.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using ServiceStack.DataAnnotations;
using Stubs.Data;

namespace ServiceStack.OrmLite
{
    public interface IOrmLiteDialectProvider { }

    public static class SqlServerDialect
    {
        class SqliteDialect : IOrmLiteDialectProvider { }

        public static readonly IOrmLiteDialectProvider Provider = new SqliteDialect();
    }

    public class OrmLiteConnectionFactory
    {
        public string ConnectionString { get; }
        public IOrmLiteDialectProvider DialectProvider { get; }

        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider dialectProvider)
        {
            ConnectionString = connectionString;
            DialectProvider = dialectProvider;
        }

        public IDbConnection Open()
        {
            return TSqlConnection.OpenNew(ConnectionString);
        }
    }

    public class FieldDefinition
    {
        public string Name { get; set; }
        public string FieldName { get; set; }
        public Type FieldType { get; set; }
        public PropertyInfo PropertyInfo { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool AutoIncrement { get; set; }

        public object GetValue(object obj) => PropertyInfo.GetValue(obj);
        public void SetValue(object obj, object dbValue) => PropertyInfo.SetValue(obj, Values.FromDb(dbValue, FieldType));
    }

    public class ModelDefinition
    {
        public string Name { get; set; }
        /// <summary>The table name.</summary>
        public string ModelName { get; set; }
        public List<FieldDefinition> FieldDefinitions { get; set; }
        public FieldDefinition PrimaryKey { get; set; }

        static readonly Dictionary<Type, ModelDefinition> cache = new Dictionary<Type, ModelDefinition>();

        public static ModelDefinition For(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var def)) return def;
                var fields = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreAttribute>() == null)
                    .Select(p => new FieldDefinition
                    {
                        Name = p.Name,
                        FieldName = p.GetCustomAttribute<AliasAttribute>()?.Name ?? p.Name,
                        FieldType = p.PropertyType,
                        PropertyInfo = p,
                        AutoIncrement = p.GetCustomAttribute<AutoIncrementAttribute>() != null
                    }).ToList();
                var key = fields.FirstOrDefault(f => f.PropertyInfo.GetCustomAttribute<PrimaryKeyAttribute>() != null)
                    ?? fields.FirstOrDefault(f => f.AutoIncrement)
                    ?? fields.FirstOrDefault(f => f.Name.Equals("Id", StringComparison.OrdinalIgnoreCase));
                if (key != null) key.IsPrimaryKey = true;
                def = new ModelDefinition
                {
                    Name = type.Name,
                    ModelName = type.GetCustomAttribute<AliasAttribute>()?.Name ?? type.Name,
                    FieldDefinitions = fields,
                    PrimaryKey = key
                };
                cache[type] = def;
                return def;
            }
        }
    }

    public static class ModelDefinition<T>
    {
        public static ModelDefinition Definition => ModelDefinition.For(typeof(T));
    }

    public static class OrmLiteReadWriteApi
    {
        public static List<T> Select<T>(this IDbConnection db)
        {
            return Read<T>(db, "", null);
        }

        public static T GetById<T>(this IDbConnection db, object id)
        {
            var def = ModelDefinition<T>.Definition;
            return Read<T>(db, " WHERE \"" + def.PrimaryKey.FieldName + "\" = @id", new[] { new SqlParameter("id", id) }).FirstOrDefault();
        }

        public static long Count<T>(this IDbConnection db)
        {
            var def = ModelDefinition<T>.Definition;
            return Convert.ToInt64(Cnn(db).Query("SELECT COUNT(*) FROM \"" + def.ModelName + "\"", null).Rows[0][0]);
        }

        public static void Insert<T>(this IDbConnection db, T obj)
        {
            var def = ModelDefinition.For(obj.GetType());
            var fields = def.FieldDefinitions.Where(f => !f.AutoIncrement).ToList();
            var sql = "INSERT INTO \"" + def.ModelName + "\" (" + string.Join(", ", fields.Select(f => "\"" + f.FieldName + "\"")) +
                ") VALUES (" + string.Join(", ", fields.Select((f, i) => "@p" + i)) + ")";
            Cnn(db).Execute(sql, fields.Select((f, i) => new SqlParameter("p" + i, f.GetValue(obj) ?? DBNull.Value)));
        }

        public static long GetLastInsertId(this IDbConnection db)
        {
            return Convert.ToInt64(Cnn(db).Query("SELECT last_insert_rowid()", null).Rows[0][0]);
        }

        public static void Update<T>(this IDbConnection db, T obj)
        {
            var def = ModelDefinition.For(obj.GetType());
            var fields = def.FieldDefinitions.Where(f => !f.IsPrimaryKey).ToList();
            var sql = "UPDATE \"" + def.ModelName + "\" SET " + string.Join(", ", fields.Select((f, i) => "\"" + f.FieldName + "\" = @p" + i)) +
                " WHERE \"" + def.PrimaryKey.FieldName + "\" = @id";
            var parameters = fields.Select((f, i) => new SqlParameter("p" + i, f.GetValue(obj) ?? DBNull.Value)).ToList();
            parameters.Add(new SqlParameter("id", def.PrimaryKey.GetValue(obj)));
            Cnn(db).Execute(sql, parameters);
        }

        public static void DeleteById<T>(this IDbConnection db, object id)
        {
            var def = ModelDefinition<T>.Definition;
            Cnn(db).Execute("DELETE FROM \"" + def.ModelName + "\" WHERE \"" + def.PrimaryKey.FieldName + "\" = @id", new[] { new SqlParameter("id", id) });
        }

        public static void DeleteAll<T>(this IDbConnection db)
        {
            Cnn(db).Execute("DELETE FROM \"" + ModelDefinition<T>.Definition.ModelName + "\"", null);
        }

        public static void AddColumn(this IDbConnection db, Type modelType, FieldDefinition fieldDef)
        {
            var def = ModelDefinition.For(modelType);
            Cnn(db).Execute("ALTER TABLE \"" + def.ModelName + "\" ADD COLUMN \"" + fieldDef.FieldName + "\"", null);
        }

        static List<T> Read<T>(IDbConnection db, string where, IEnumerable<SqlParameter> parameters)
        {
            var def = ModelDefinition<T>.Definition;
            var table = Cnn(db).Query("SELECT " + string.Join(", ", def.FieldDefinitions.Select(f => "\"" + f.FieldName + "\"")) +
                " FROM \"" + def.ModelName + "\"" + where, parameters);
            var list = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var obj = (T)Activator.CreateInstance(typeof(T), true);
                for (int i = 0; i < def.FieldDefinitions.Count; i++)
                    def.FieldDefinitions[i].SetValue(obj, row[i]);
                list.Add(obj);
            }
            return list;
        }

        static TSqlConnection Cnn(IDbConnection db) => (TSqlConnection)db;
    }
}
