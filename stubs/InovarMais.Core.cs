// Stand-in for InovarMais.Core, the back office's own core library (not served by any registry):
// the connection strings per database (SQL), the database enum (Shared.BdItem) and the migration
// history (VersionedHistoryRegistry), all over SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using InovarMais.Core.Shared;

namespace InovarMais.Core.Shared
{
    public enum BdItem
    {
        BDMais = 0,
        Faturacao = 1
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
    }

    /// <summary>Versions applied per system, kept in the table VersionedHistory of the BDMais database.</summary>
    public class VersionedHistoryRegistry
    {
        public class History
        {
            public string Sistema { get; set; }
            public int Version { get; set; }
            public string Description { get; set; }
            public string Author { get; set; }
            public DateTime Data { get; set; }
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
                cmd.CommandText = "SELECT Version, Description, Author, Data FROM VersionedHistory WHERE Sistema = @sistema ORDER BY Version DESC LIMIT 1";
                Parametro(cmd, "@sistema", sistema);
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                        return null;
                    return new History
                    {
                        Sistema = sistema,
                        Version = Convert.ToInt32(r.GetValue(0)),
                        Description = r.IsDBNull(1) ? null : r.GetString(1),
                        Author = r.IsDBNull(2) ? null : r.GetString(2),
                        Data = DateTime.Parse(r.GetString(3), System.Globalization.CultureInfo.InvariantCulture)
                    };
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
