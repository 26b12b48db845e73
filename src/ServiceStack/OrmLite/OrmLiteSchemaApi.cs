/*
 * Adds schema helpers for IDbConnection on top of the SQL Server procedure sp_columns.
 * GetColumnNames lists a table's column names and TableHasColumn searches that list. The generic
 * methods take the table name from the OrmLite model definition of T, and AddColumnIfNotExists
 * only alters the table when the lookup misses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack.DataAnnotations;

namespace ServiceStack.OrmLite
{
    public static class OrmLiteSchemaApi
    {
        public static List<string> GetColumnNames(this IDbConnection db, string tableName)
        {
            var ret = new List<string>();
            using (var cmd = db.CreateCommand())
            {
                // sp_columns returns one row per column of the named table, and the name is read
                // from COLUMN_NAME.
                cmd.CommandText = "exec sp_columns @table_name";
                var param = cmd.CreateParameter();
                param.ParameterName = "@table_name";
                // A null table name is sent as DBNull.
                param.Value = (object)tableName ?? DBNull.Value;
                cmd.Parameters.Add(param);

                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    ret.Add(reader.GetString(reader.GetOrdinal("COLUMN_NAME")));
                }
                reader.Close();
            }
            return ret;
        }

        public static bool TableHasColumn(this IDbConnection db, string tableName, string columnName)
        {
            var columns = db.GetColumnNames(tableName);
            // Contains compares exactly, so Nome and nome count as different columns.
            return columns.Contains(columnName);
        }

        public static void AddColumnIfNotExists<T>(this IDbConnection db, FieldDefinition fd) {
            var modelDef = ModelDefinition<T>.Definition;
            var tableName = modelDef.ModelName;
            // Takes two round trips: one lists the columns, and a second adds the column only if
            // its name was not found.
            if (db.TableHasColumn(tableName, fd.FieldName)) return;
            db.AddColumn(typeof(T), fd);
        }

        /// <summary>
        /// Runs the same lookup as AddColumnIfNotExists but takes the column name as a plain string
        /// and changes nothing.
        /// </summary>
        public static bool ColumnExists<T>(this IDbConnection db, string fd)
        {
            var modelDef = ModelDefinition<T>.Definition;
            var tableName = modelDef.ModelName;
            return db.TableHasColumn(tableName, fd);
        }

    }
}
