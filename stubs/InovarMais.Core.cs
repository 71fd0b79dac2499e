// Stand-in for InovarMais.Core, the back office's own core library (not served by any registry;
// MilaLia.Core is its older name): the connection strings per database and raw queries (SQL), the
// database enum (Shared.BdItem), the migration history (VersionedHistoryRegistry), the DataRow and
// DataTable helpers (Extensions.Data) and EscapeToSql (Extensions), all over SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using InovarMais.Core.Shared;

namespace InovarMais.Core.Shared
{
    public enum BdItem
    {
        BDMais = 0,
        Faturacao = 1,
        EscolaFull = 2
    }
}

namespace InovarMais.Core
{
    public static class SQL
    {
        private static readonly Dictionary<BdItem, string> ligacoes = new Dictionary<BdItem, string>();

        public static void SetConnectionString(BdItem item, string connectionIdentifier)
        {
            lock (ligacoes)
                ligacoes[item] = connectionIdentifier;
        }

        /// <summary>An item never set resolves to the connection of BDMais.</summary>
        public static string GetConnectionString(BdItem item)
        {
            lock (ligacoes)
            {
                string cnn;
                if (ligacoes.TryGetValue(item, out cnn) || ligacoes.TryGetValue(BdItem.BDMais, out cnn))
                    return cnn;
                return null;
            }
        }

        /// <summary>Runs the query on the database of the item and returns its rows.</summary>
        public static DataTable Q(BdItem item, string sql)
        {
            return Q(GetConnectionString(item), sql);
        }

        /// <summary>Runs the query on the database of the connection string and returns its rows.</summary>
        public static DataTable Q(string connectionString, string sql)
        {
            using (var cnn = Stubs.SqlServerNoSqlite.Open(connectionString))
            using (var cmd = cnn.CreateCommand())
            {
                cmd.CommandText = sql;
                var tabela = new DataTable();
                using (var r = cmd.ExecuteReader())
                {
                    for (int i = 0; i < r.FieldCount; i++)
                        tabela.Columns.Add(r.GetName(i), typeof(object));
                    while (r.Read())
                    {
                        var valores = new object[r.FieldCount];
                        r.GetValues(valores);
                        tabela.Rows.Add(valores);
                    }
                }
                return tabela;
            }
        }
    }

    /// <summary>Versions applied per system, kept in the table VersionedHistory of the BDMais database.</summary>
    public class VersionedHistoryRegistry
    {
        public class History
        {
            public int Version { get; set; }
        }

        private readonly string sistema;

        public VersionedHistoryRegistry(string sistema)
        {
            this.sistema = sistema;
        }

        private static IDbConnection Abre()
        {
            var cnn = Stubs.SqlServerNoSqlite.Open(SQL.GetConnectionString(BdItem.BDMais));
            using (var cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS VersionedHistory (Sistema TEXT NOT NULL, Version INTEGER NOT NULL, Description TEXT, Author TEXT, Data TEXT NOT NULL)";
                cmd.ExecuteNonQuery();
            }
            return cnn;
        }

        private static void Parametro(IDbCommand cmd, string nome, object valor)
        {
            var p = cmd.CreateParameter();
            p.ParameterName = nome;
            p.Value = valor ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        /// <summary>The history row with the highest version of this system, or null when it has none.</summary>
        public History GetLastVersion()
        {
            using (var cnn = Abre())
            using (var cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "SELECT Version FROM VersionedHistory WHERE Sistema = @sistema ORDER BY Version DESC LIMIT 1";
                Parametro(cmd, "@sistema", sistema);
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                        return null;
                    return new History { Version = Convert.ToInt32(r.GetValue(0)) };
                }
            }
        }

        public void CreateVersion(string description, int version, string author)
        {
            using (var cnn = Abre())
            using (var cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO VersionedHistory (Sistema, Version, Description, Author, Data) VALUES (@sistema, @version, @description, @author, @data)";
                Parametro(cmd, "@sistema", sistema);
                Parametro(cmd, "@version", version);
                Parametro(cmd, "@description", description);
                Parametro(cmd, "@author", author);
                Parametro(cmd, "@data", DateTime.Now.ToString("o"));
                cmd.ExecuteNonQuery();
            }
        }
    }
}

namespace InovarMais.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>The text as the inside of a SQL string literal: single quotes doubled.</summary>
        public static string EscapeToSql(this string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}

namespace InovarMais.Core.Extensions.Data
{
    public static class DataExtensions
    {
        /// <summary>The column's value converted to T, or defaultValue when the column is missing, null or not convertible.</summary>
        public static T Try<T>(this DataRow row, string column, T defaultValue)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == null || row[column] is DBNull)
                return defaultValue;
            object valor = row[column];
            if (valor is T)
                return (T)valor;
            var tipo = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (tipo.IsEnum)
                    return (T)Enum.ToObject(tipo, Convert.ToInt64(valor, CultureInfo.InvariantCulture));
                return (T)Convert.ChangeType(valor, tipo, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>The column's value as text, or "" when it is missing or null.</summary>
        public static string Try(this DataRow row, string column)
        {
            return Try(row, column, "");
        }

        /// <summary>The values of the column, one per row, converted to T.</summary>
        public static List<T> ColumnAsList<T>(this DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => Try(r, column, default(T))).ToList();
        }

        /// <summary>The distinct whole-number values of the column.</summary>
        public static IEnumerable<int> Distinct(this DataTable table, string column)
        {
            return table.ColumnAsList<int>(column).Distinct();
        }
    }
}
