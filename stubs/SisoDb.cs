// Stand-in for SisoDb (document store on SQL Server, not served by any registry) with its Sql2005
// provider: one SQLite table per structure type, each document kept as JSON beside its int Id.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;

namespace SisoDb
{
    public interface IDbProviderFactory { }

    public interface ISisoConnectionInfo
    {
        string ConnectionString { get; }
    }

    public interface ISisoDatabaseMaintenance
    {
        void Reset();
        void RegenerateQueryIndexesFor<T>() where T : class;
    }

    public interface ISisoDatabase
    {
        ISisoDatabaseMaintenance Maintenance { get; }
        ISisoDatabase InitializeExisting();
        ISession BeginSession();
    }

    public interface ISisoQueryable<T> where T : class
    {
        ISisoQueryable<T> Where(params Expression<Func<T, bool>>[] expression);
        List<T> ToList();
        T FirstOrDefault();
        int Count();
    }

    public interface ISession : IDisposable
    {
        ISisoDatabase Db { get; }
        ISisoQueryable<T> Query<T>() where T : class;
        bool Any<T>() where T : class;
        bool Exists<T>(object id) where T : class;
        T GetById<T>(object id) where T : class;
        ISession Insert<T>(T item) where T : class;
        ISession Update<T>(T item) where T : class;
        ISession DeleteById<T>(object id) where T : class;
        ISession Clear<T>() where T : class;
    }

    public static class SingleValueTypeQueryExtensions
    {
        /// <summary>True when the value is one of the given ones.</summary>
        public static bool QxIn(this string m, params string[] s)
        {
            return s.Contains(m);
        }
    }

    internal class SisoDatabase : ISisoDatabase, ISisoDatabaseMaintenance
    {
        internal readonly string ConnectionString;
        internal readonly Dac.IAdoDriver Driver;

        internal SisoDatabase(string connectionString, Dac.IAdoDriver driver)
        {
            ConnectionString = connectionString;
            Driver = driver;
        }

        public ISisoDatabaseMaintenance Maintenance { get { return this; } }

        /// <summary>Checks that the database can be opened; the structures are created as they are first used.</summary>
        public ISisoDatabase InitializeExisting()
        {
            using (var cnn = Stubs.SqlServerNoSqlite.Open(ConnectionString))
                Sessao.Executa(cnn, Driver, "CREATE TABLE IF NOT EXISTS SisoDbStructures (Name TEXT PRIMARY KEY)");
            return this;
        }

        public ISession BeginSession()
        {
            return new Sessao(this);
        }

        /// <summary>The documents are read whole from their JSON, so there is no query index to rebuild.</summary>
        public void RegenerateQueryIndexesFor<T>() where T : class
        {
        }

        /// <summary>Deletes every document of every structure.</summary>
        public void Reset()
        {
            using (var cnn = Stubs.SqlServerNoSqlite.Open(ConnectionString))
            {
                var nomes = new List<string>();
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "SELECT Name FROM SisoDbStructures";
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                            nomes.Add(r.GetString(0));
                }
                foreach (var nome in nomes)
                    Sessao.Executa(cnn, Driver, "DELETE FROM [" + nome + "]");
            }
        }
    }

    internal class Sessao : ISession
    {
        private readonly SisoDatabase db;
        private readonly IDbConnection cnn;
        private readonly HashSet<string> criadas = new HashSet<string>();

        internal Sessao(SisoDatabase db)
        {
            this.db = db;
            cnn = Stubs.SqlServerNoSqlite.Open(db.ConnectionString);
        }

        internal static int Executa(IDbConnection cnn, Dac.IAdoDriver driver, string sql, params object[] valores)
        {
            using (var cmd = Comando(cnn, driver, sql, valores))
                return cmd.ExecuteNonQuery();
        }

        private static IDbCommand Comando(IDbConnection cnn, Dac.IAdoDriver driver, string sql, object[] valores)
        {
            var cmd = cnn.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = driver.CommandTimeout;
            for (int i = 0; i < valores.Length; i++)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = valores[i] ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        internal static string NomeEstrutura(Type t)
        {
            return t.IsNested ? t.DeclaringType.Name + "_" + t.Name : t.Name;
        }

        private static PropertyInfo PropriedadeId(Type t)
        {
            var p = t.GetProperty("Id");
            if (p == null)
                throw new InvalidOperationException("A estrutura " + t.Name + " não tem Id.");
            return p;
        }

        private string Tabela<T>()
        {
            var nome = NomeEstrutura(typeof(T));
            if (criadas.Add(nome))
            {
                Executa(cnn, db.Driver, "CREATE TABLE IF NOT EXISTS [" + nome + "] (Id INTEGER PRIMARY KEY, Json TEXT NOT NULL)");
                Executa(cnn, db.Driver, "CREATE TABLE IF NOT EXISTS SisoDbStructures (Name TEXT PRIMARY KEY)");
                Executa(cnn, db.Driver, "INSERT OR IGNORE INTO SisoDbStructures (Name) VALUES (@p0)", nome);
            }
            return nome;
        }

        internal List<T> Todos<T>() where T : class
        {
            var lista = new List<T>();
            using (var cmd = Comando(cnn, db.Driver, "SELECT Json FROM [" + Tabela<T>() + "] ORDER BY Id", new object[0]))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                    lista.Add(JsonConvert.DeserializeObject<T>(r.GetString(0)));
            return lista;
        }

        public ISisoDatabase Db { get { return db; } }

        public ISisoQueryable<T> Query<T>() where T : class
        {
            return new Consulta<T>(this);
        }

        public bool Any<T>() where T : class
        {
            using (var cmd = Comando(cnn, db.Driver, "SELECT COUNT(*) FROM [" + Tabela<T>() + "]", new object[0]))
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }

        public bool Exists<T>(object id) where T : class
        {
            using (var cmd = Comando(cnn, db.Driver, "SELECT COUNT(*) FROM [" + Tabela<T>() + "] WHERE Id = @p0", new[] { id }))
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
        }

        public T GetById<T>(object id) where T : class
        {
            using (var cmd = Comando(cnn, db.Driver, "SELECT Json FROM [" + Tabela<T>() + "] WHERE Id = @p0", new[] { id }))
            {
                var json = cmd.ExecuteScalar() as string;
                return json == null ? null : JsonConvert.DeserializeObject<T>(json);
            }
        }

        /// <summary>An item with Id 0 gets the next Id of its structure, set on the object.</summary>
        public ISession Insert<T>(T item) where T : class
        {
            var tabela = Tabela<T>();
            var pId = PropriedadeId(typeof(T));
            int id = Convert.ToInt32(pId.GetValue(item));
            if (id == 0)
            {
                using (var cmd = Comando(cnn, db.Driver, "SELECT IFNULL(MAX(Id), 0) + 1 FROM [" + tabela + "]", new object[0]))
                    id = Convert.ToInt32(cmd.ExecuteScalar());
                pId.SetValue(item, id);
            }
            Executa(cnn, db.Driver, "INSERT INTO [" + tabela + "] (Id, Json) VALUES (@p0, @p1)", id, JsonConvert.SerializeObject(item));
            return this;
        }

        public ISession Update<T>(T item) where T : class
        {
            var id = PropriedadeId(typeof(T)).GetValue(item);
            Executa(cnn, db.Driver, "UPDATE [" + Tabela<T>() + "] SET Json = @p1 WHERE Id = @p0", id, JsonConvert.SerializeObject(item));
            return this;
        }

        public ISession DeleteById<T>(object id) where T : class
        {
            Executa(cnn, db.Driver, "DELETE FROM [" + Tabela<T>() + "] WHERE Id = @p0", id);
            return this;
        }

        public ISession Clear<T>() where T : class
        {
            Executa(cnn, db.Driver, "DELETE FROM [" + Tabela<T>() + "]");
            return this;
        }

        public void Dispose()
        {
            cnn.Dispose();
        }
    }

    /// <summary>Filters the documents of a structure with the compiled predicates.</summary>
    internal class Consulta<T> : ISisoQueryable<T> where T : class
    {
        private readonly Sessao sessao;
        private readonly List<Func<T, bool>> filtros = new List<Func<T, bool>>();

        internal Consulta(Sessao sessao)
        {
            this.sessao = sessao;
        }

        /// <summary>
        /// The predicates are compiled and run in memory over every document of the structure,
        /// which is read whole from its JSON on each ToList, FirstOrDefault or Count. SisoDb itself
        /// turns them into SQL over its index tables.
        /// </summary>
        public ISisoQueryable<T> Where(params Expression<Func<T, bool>>[] expression)
        {
            filtros.AddRange(expression.Select(e => e.Compile()));
            return this;
        }

        private IEnumerable<T> Resultado()
        {
            return sessao.Todos<T>().Where(x => filtros.All(f => f(x)));
        }

        public List<T> ToList()
        {
            return Resultado().ToList();
        }

        public T FirstOrDefault()
        {
            return Resultado().FirstOrDefault();
        }

        public int Count()
        {
            return Resultado().Count();
        }
    }
}

namespace SisoDb.Dac
{
    public interface IAdoDriver
    {
        int CommandTimeout { get; set; }
    }
}

namespace SisoDb.Sql2005
{
    public class Sql2005ConnectionInfo : ISisoConnectionInfo
    {
        public Sql2005ConnectionInfo(string connectionStringOrName)
        {
            // The argument is kept as the connection string itself, unlike SisoDb, which looks up
            // a name given here among the configured connection strings.
            ConnectionString = connectionStringOrName;
        }

        public string ConnectionString { get; private set; }
    }

    public class Sql2005ProviderFactory : IDbProviderFactory
    {
        private class AdoDriver : Dac.IAdoDriver
        {
            public int CommandTimeout { get; set; }
        }

        public virtual Dac.IAdoDriver GetAdoDriver()
        {
            return new AdoDriver { CommandTimeout = 15 };
        }
    }

    public class Sql2005DbFactory
    {
        public virtual ISisoDatabase CreateDatabase(ISisoConnectionInfo connectionInfo, IDbProviderFactory providerFactory = null)
        {
            var fabrica = providerFactory as Sql2005ProviderFactory ?? new Sql2005ProviderFactory();
            return new SisoDatabase(connectionInfo.ConnectionString, fabrica.GetAdoDriver());
        }
    }
}
