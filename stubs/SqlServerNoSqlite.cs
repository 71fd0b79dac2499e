// Stand-in: the SQL Server connection that InovarMais.Core, SisoDb and ServiceStack.OrmLite opened.
// Every connection that the stand-ins hand out is a SQLite connection (Mono.Data.Sqlite) that also
// answers the T-SQL the project sends: an ISNULL(a, b) function and "exec sp_columns @table_name = @x".
using System;
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Stubs
{
    public static class SqlServerNoSqlite
    {
        /// <summary>Opens the SQLite database named by the connection string.</summary>
        public static IDbConnection Open(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                throw new InvalidOperationException("Não há cadeia de ligação definida.");
            var cnn = new Ligacao(new SqliteConnection(connectionString));
            cnn.Open();
            return cnn;
        }

        // ISNULL is a keyword of SQLite, so the T-SQL function is sent as its SQLite twin IFNULL.
        private static readonly Regex IsNull = new Regex(@"\bISNULL\s*\(", RegexOptions.IgnoreCase);

        private static readonly Regex SpColumns = new Regex(@"^\s*exec\s+sp_columns\s+@table_name\s*=\s*(@\w+)\s*;?\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Only a whole statement that calls sp_columns with one parameter is rewritten, and its
        /// result has just COLUMN_NAME, read from SQLite's table info. SQL Server's sp_columns
        /// returns many more columns per row.
        /// </summary>
        internal static string Traduz(string sql)
        {
            var m = SpColumns.Match(sql ?? "");
            if (m.Success)
                return "SELECT name AS COLUMN_NAME FROM pragma_table_info(" + m.Groups[1].Value + ")";
            return sql == null ? null : IsNull.Replace(sql, "IFNULL(");
        }

        private class Ligacao : IDbConnection
        {
            private readonly SqliteConnection inner;
            public Ligacao(SqliteConnection inner) { this.inner = inner; }
            public string ConnectionString { get { return inner.ConnectionString; } set { inner.ConnectionString = value; } }
            public int ConnectionTimeout { get { return inner.ConnectionTimeout; } }
            public string Database { get { return inner.Database; } }
            public ConnectionState State { get { return inner.State; } }
            public IDbTransaction BeginTransaction() { return inner.BeginTransaction(); }
            public IDbTransaction BeginTransaction(IsolationLevel il) { return inner.BeginTransaction(il); }
            public void ChangeDatabase(string databaseName) { inner.ChangeDatabase(databaseName); }
            public void Close() { inner.Close(); }
            public IDbCommand CreateCommand() { return new Comando(inner.CreateCommand()); }
            public void Open() { inner.Open(); }
            public void Dispose() { inner.Dispose(); }
        }

        private class Comando : IDbCommand
        {
            private readonly SqliteCommand inner;
            public Comando(SqliteCommand inner) { this.inner = inner; }
            public string CommandText { get; set; }
            public int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
            public CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
            public IDbConnection Connection { get { return inner.Connection; } set { inner.Connection = (SqliteConnection)value; } }
            public IDataParameterCollection Parameters { get { return inner.Parameters; } }
            public IDbTransaction Transaction { get { return inner.Transaction; } set { inner.Transaction = (SqliteTransaction)value; } }
            public UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
            public void Cancel() { inner.Cancel(); }
            public IDbDataParameter CreateParameter() { return inner.CreateParameter(); }
            public void Prepare() { Prepara(); inner.Prepare(); }
            private SqliteCommand Prepara() { inner.CommandText = Traduz(CommandText); return inner; }
            public int ExecuteNonQuery() { return Prepara().ExecuteNonQuery(); }
            public IDataReader ExecuteReader() { return Prepara().ExecuteReader(); }
            public IDataReader ExecuteReader(CommandBehavior behavior) { return Prepara().ExecuteReader(behavior); }
            public object ExecuteScalar() { return Prepara().ExecuteScalar(); }
            public void Dispose() { inner.Dispose(); }
        }
    }
}
