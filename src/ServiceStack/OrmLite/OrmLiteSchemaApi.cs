/*
 * Extension methods that read a table's column names through SQL Server's sp_columns procedure and
 * add a model's column only when it is missing. Each check runs a new query.
 */
using System.Collections.Generic;
using System.Data;

namespace ServiceStack.OrmLite {

    public static class OrmLiteSchemaApi {
        public static List<string> GetColumnNames(this IDbConnection db, string tableName)
        {
            var cols = new List<string>();

            using (var cmd = db.CreateCommand())
            {
                // The table name is passed as a parameter, and sp_columns returns one row per
                // column with its name in COLUMN_NAME.
                cmd.CommandText = "exec sp_columns @table_name = @tableName";
                var param = cmd.CreateParameter();
                param.ParameterName = "@tableName";
                param.Value = tableName;
                cmd.Parameters.Add(param);
                IDataReader dataReader = cmd.ExecuteReader();

                while (dataReader.Read())
                {
                    int ordCol = dataReader.GetOrdinal("COLUMN_NAME");
                    cols.Add(dataReader.GetString(ordCol));
                }
                dataReader.Close();
            }
            return cols;
        }

        public static bool TableHasColumn(this IDbConnection db, string tableName, string columnName)
        {
            // List.Contains compares with ordinal, case-sensitive equality, so "Nome" does not
            // match a column returned as "nome".
            return db.GetColumnNames(tableName).Contains(columnName);
        }

        public static void AddColumnIfNotExists<T>(this IDbConnection db, FieldDefinition fd)
        {
            // The check uses the table named by the model's ModelName, and AddColumn runs only
            // when the column is absent.
            var model = ModelDefinition<T>.Definition;

            if (db.TableHasColumn(model.ModelName, fd.FieldName))
                return;

            db.AddColumn(typeof(T), fd);
        }

        public static bool ColumnExists<T>(this IDbConnection db, string fd){
            var model = ModelDefinition<T>.Definition;
            return db.TableHasColumn(model.ModelName, fd);
        }

    }

}
