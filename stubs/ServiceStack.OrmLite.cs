// Stand-in for ServiceStack v3 OrmLite (ServiceStack.OrmLite, .OrmLite.SqlServer and the DataAnnotations of
// ServiceStack.Interfaces), which no registry serves. Only the members the project calls, written from its callers:
// POCO <-> table mapping by reflection, run on SQLite through Stubs.SqlServerNoSqlite.
// Table = class [Alias] (else class name), column = property [Alias] (else property name); [PrimaryKey] (else Id/ID),
// [AutoIncrement], [Ignore] and [Default] are honoured, [Schema] is ignored. DateTime is kept as ISO text
// "yyyy-MM-dd HH:mm:ss.fff", bool and enums as INTEGER, decimal as FLOAT (Mono reads REAL as single precision). Every value goes as a parameter.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ServiceStack.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field)]
    public class AliasAttribute : Attribute
    {
        public AliasAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AutoIncrementAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(Type defaultType, string defaultValue)
        {
            DefaultType = defaultType;
            DefaultValue = defaultValue;
        }
        public Type DefaultType { get; set; }
        public string DefaultValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreAttribute : Attribute { }
}

namespace ServiceStack.OrmLite
{
    using ServiceStack.DataAnnotations;

    /// <summary>SQL Server schema of the table; SQLite has none, so it is ignored.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SchemaAttribute : Attribute
    {
        public SchemaAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    /// <summary>Only passed along: every connection is SQLite.</summary>
    public interface IOrmLiteDialectProvider { }

    public static class SqlServerDialect
    {
        private class Dialecto : IOrmLiteDialectProvider { }

        public static IOrmLiteDialectProvider Provider { get; } = new Dialecto();
    }

    public interface IDbConnectionFactory
    {
        IDbConnection OpenDbConnection();
    }

    public class OrmLiteConnectionFactory : IDbConnectionFactory
    {
        /// <summary>
        /// The dialect provider is accepted but never used, so no SQL Server SQL is built; unlike
        /// OrmLite, every connection opens through Stubs.SqlServerNoSqlite.Open with the bare
        /// connection string.
        /// </summary>
        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider dialectProvider)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public IDbConnection OpenDbConnection()
        {
            return Stubs.SqlServerNoSqlite.Open(ConnectionString);
        }
    }

    public static class OrmLiteConnectionFactoryExtensions
    {
        public static IDbConnection Open(this IDbConnectionFactory connectionFactory)
        {
            return connectionFactory.OpenDbConnection();
        }
    }

    /// <summary>One mapped property: FieldName is the column, Name the property.</summary>
    public class FieldDefinition
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public string FieldName { get { return Alias ?? Name; } }
        public Type FieldType { get; set; }
        public PropertyInfo PropertyInfo { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool AutoIncrement { get; set; }
        public bool IsNullable { get; set; }
        public string DefaultValue { get; set; }
    }

    /// <summary>One mapped class: ModelName is the table.</summary>
    public class ModelDefinition
    {
        private static readonly ConcurrentDictionary<Type, ModelDefinition> cache = new ConcurrentDictionary<Type, ModelDefinition>();

        public string ModelName { get; set; }
        public Type ModelType { get; set; }
        public List<FieldDefinition> FieldDefinitions { get; set; }
        public FieldDefinition PrimaryKey { get; set; }

        internal static ModelDefinition Para(Type tipo)
        {
            return cache.GetOrAdd(tipo, Constroi);
        }

        private static ModelDefinition Constroi(Type tipo)
        {
            var alias = tipo.GetCustomAttribute<AliasAttribute>();
            var def = new ModelDefinition { ModelName = alias != null ? alias.Name : tipo.Name, ModelType = tipo, FieldDefinitions = new List<FieldDefinition>() };
            foreach (var p in tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0 || p.IsDefined(typeof(IgnoreAttribute), true))
                    continue;
                var pAlias = p.GetCustomAttribute<AliasAttribute>();
                var pDefault = p.GetCustomAttribute<DefaultAttribute>();
                def.FieldDefinitions.Add(new FieldDefinition
                {
                    Name = p.Name,
                    Alias = pAlias != null ? pAlias.Name : null,
                    FieldType = p.PropertyType,
                    PropertyInfo = p,
                    IsPrimaryKey = p.IsDefined(typeof(PrimaryKeyAttribute), true),
                    AutoIncrement = p.IsDefined(typeof(AutoIncrementAttribute), true),
                    IsNullable = !p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null,
                    DefaultValue = pDefault != null ? pDefault.DefaultValue : null,
                });
            }
            // Without [PrimaryKey], the key here is a property named exactly Id or ID, and
            // otherwise the model has no key, so Chave throws; OrmLite instead falls back to the
            // first property as the key.
            def.PrimaryKey = def.FieldDefinitions.FirstOrDefault(f => f.IsPrimaryKey)
                ?? def.FieldDefinitions.FirstOrDefault(f => f.Name == "Id" || f.Name == "ID");
            if (def.PrimaryKey != null)
                def.PrimaryKey.IsPrimaryKey = true;
            return def;
        }

        internal FieldDefinition Chave()
        {
            if (PrimaryKey == null)
                throw new InvalidOperationException("O modelo " + ModelType.Name + " não tem chave primária.");
            return PrimaryKey;
        }
    }

    public static class ModelDefinition<T>
    {
        public static ModelDefinition Definition { get { return ModelDefinition.Para(typeof(T)); } }
    }

    /// <summary>SQL text, parameters and value conversions shared by the extensions.</summary>
    internal static class Sql
    {
        internal const string FormatoData = "yyyy-MM-dd HH:mm:ss.fff";

        internal static string Q(string nome)
        {
            return "\"" + nome.Replace("\"", "\"\"") + "\"";
        }

        internal static IDbCommand Comando(IDbConnection db, string sql, params object[] valores)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < valores.Length; i++)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = ParaBd(valores[i]);
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        internal static int Executa(IDbConnection db, string sql, params object[] valores)
        {
            using (var cmd = Comando(db, sql, valores))
                return cmd.ExecuteNonQuery();
        }

        internal static List<T> Le<T>(IDbConnection db, string sql, params object[] valores)
        {
            var def = ModelDefinition.Para(typeof(T));
            var lista = new List<T>();
            using (var cmd = Comando(db, sql, valores))
            using (var leitor = cmd.ExecuteReader())
            {
                var campos = new FieldDefinition[leitor.FieldCount];
                for (int i = 0; i < campos.Length; i++)
                {
                    var nome = leitor.GetName(i);
                    campos[i] = def.FieldDefinitions.FirstOrDefault(f => string.Equals(f.FieldName, nome, StringComparison.OrdinalIgnoreCase));
                }
                while (leitor.Read())
                {
                    var obj = (T)Activator.CreateInstance(typeof(T));
                    for (int i = 0; i < campos.Length; i++)
                    {
                        if (campos[i] != null)
                            campos[i].PropertyInfo.SetValue(obj, DeBd(leitor.GetValue(i), campos[i].FieldType));
                    }
                    lista.Add(obj);
                }
            }
            return lista;
        }

        internal static object ParaBd(object v)
        {
            if (v == null)
                return DBNull.Value;
            if (v is DateTime)
                return ((DateTime)v).ToString(FormatoData, CultureInfo.InvariantCulture);
            if (v is bool)
                return (bool)v ? 1L : 0L;
            if (v is Enum)
                return Convert.ToInt64(v, CultureInfo.InvariantCulture);
            if (v is decimal || v is float)
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            if (v is Guid)
                return v.ToString();
            return v;
        }

        internal static object DeBd(object v, Type tipo)
        {
            var u = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (v == null || v is DBNull)
                return tipo.IsValueType && u == tipo ? Activator.CreateInstance(tipo) : null;
            if (u.IsInstanceOfType(v))
                return v;
            var inv = CultureInfo.InvariantCulture;
            if (u.IsEnum)
                return v is string ? Enum.Parse(u, (string)v, true) : Enum.ToObject(u, Convert.ToInt64(v, inv));
            if (u == typeof(bool))
                return v is string ? ((string)v == "1" || string.Equals((string)v, "true", StringComparison.OrdinalIgnoreCase)) : Convert.ToInt64(v, inv) != 0;
            if (u == typeof(DateTime))
                return DateTime.Parse(Convert.ToString(v, inv), inv, DateTimeStyles.AllowWhiteSpaces);
            if (u == typeof(Guid))
                return Guid.Parse(Convert.ToString(v, inv));
            if (u == typeof(string))
                return Convert.ToString(v, inv);
            return Convert.ChangeType(v, u, inv);
        }

        internal static string TipoColuna(Type tipo)
        {
            var u = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (u.IsEnum || u == typeof(bool) || u == typeof(int) || u == typeof(long) || u == typeof(short) || u == typeof(byte)
                || u == typeof(sbyte) || u == typeof(uint) || u == typeof(ushort) || u == typeof(ulong))
                return "INTEGER";
            if (u == typeof(double) || u == typeof(float) || u == typeof(decimal))
                return "FLOAT";
            if (u == typeof(byte[]))
                return "BLOB";
            return "TEXT";
        }

        /// <summary>Column definition; forAdd drops NOT NULL when there is no DEFAULT, as ALTER TABLE requires.</summary>
        internal static string Coluna(FieldDefinition f, bool forAdd)
        {
            if (f.IsPrimaryKey && f.AutoIncrement)
                return Q(f.FieldName) + " INTEGER PRIMARY KEY AUTOINCREMENT";
            var s = Q(f.FieldName) + " " + TipoColuna(f.FieldType);
            if (f.IsPrimaryKey)
                return s + " PRIMARY KEY";
            if (!f.IsNullable && (f.DefaultValue != null || !forAdd))
                s += " NOT NULL";
            if (f.DefaultValue != null)
                s += " DEFAULT " + Literal(f);
            return s;
        }

        private static string Literal(FieldDefinition f)
        {
            double n;
            var tipo = TipoColuna(f.FieldType);
            bool b;
            if (tipo == "INTEGER" && bool.TryParse(f.DefaultValue, out b))
                return b ? "1" : "0";
            if (tipo != "TEXT" && double.TryParse(f.DefaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                return n.ToString("R", CultureInfo.InvariantCulture);
            return "'" + f.DefaultValue.Replace("'", "''") + "'";
        }
    }

    public static class OrmLiteReadConnectionExtensions
    {
        public static List<T> Select<T>(this IDbConnection dbConn)
        {
            return Sql.Le<T>(dbConn, "SELECT * FROM " + Sql.Q(ModelDefinition<T>.Definition.ModelName));
        }

        /// <summary>The row with that key, or default(T) when there is none.</summary>
        public static T GetById<T>(this IDbConnection dbConn, object idValue)
        {
            var def = ModelDefinition<T>.Definition;
            return Sql.Le<T>(dbConn, "SELECT * FROM " + Sql.Q(def.ModelName) + " WHERE " + Sql.Q(def.Chave().FieldName) + " = @p0", idValue).FirstOrDefault();
        }

        /// <summary>Row id of the last INSERT on this same connection.</summary>
        public static long GetLastInsertId(this IDbConnection dbConn)
        {
            // This asks SQLite's last_insert_rowid() rather than SCOPE_IDENTITY(), which OrmLite's
            // SQL Server dialect uses, so it gives the last insert on the connection, whatever its
            // scope.
            using (var cmd = Sql.Comando(dbConn, "SELECT last_insert_rowid()"))
                return Convert.ToInt64(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
        }
    }

    public static class ReadConnectionExtensions
    {
        public static long Count<T>(this IDbConnection dbConn)
        {
            using (var cmd = Sql.Comando(dbConn, "SELECT COUNT(*) FROM " + Sql.Q(ModelDefinition<T>.Definition.ModelName)))
                return Convert.ToInt64(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
        }
    }

    public static class OrmLiteWriteConnectionExtensions
    {
        /// <summary>Inserts each object; an [AutoIncrement] key is left to the database.</summary>
        public static void Insert<T>(this IDbConnection dbConn, params T[] objs)
        {
            foreach (var obj in objs)
            {
                var def = ModelDefinition.Para(obj.GetType());
                var campos = def.FieldDefinitions.Where(f => !(f.IsPrimaryKey && f.AutoIncrement)).ToList();
                var sql = "INSERT INTO " + Sql.Q(def.ModelName) + " (" + string.Join(", ", campos.Select(f => Sql.Q(f.FieldName)))
                    + ") VALUES (" + string.Join(", ", campos.Select((f, i) => "@p" + i)) + ")";
                Sql.Executa(dbConn, sql, campos.Select(f => f.PropertyInfo.GetValue(obj)).ToArray());
            }
        }

        /// <summary>Writes every column of each object to the row with its key.</summary>
        public static void Update<T>(this IDbConnection dbConn, params T[] objs)
        {
            foreach (var obj in objs)
            {
                var def = ModelDefinition.Para(obj.GetType());
                var chave = def.Chave();
                var campos = def.FieldDefinitions.Where(f => f != chave).ToList();
                var sql = "UPDATE " + Sql.Q(def.ModelName) + " SET " + string.Join(", ", campos.Select((f, i) => Sql.Q(f.FieldName) + " = @p" + i))
                    + " WHERE " + Sql.Q(chave.FieldName) + " = @p" + campos.Count;
                var valores = campos.Select(f => f.PropertyInfo.GetValue(obj)).ToList();
                valores.Add(chave.PropertyInfo.GetValue(obj));
                Sql.Executa(dbConn, sql, valores.ToArray());
            }
        }

        public static void DeleteById<T>(this IDbConnection dbConn, object id)
        {
            var def = ModelDefinition<T>.Definition;
            Sql.Executa(dbConn, "DELETE FROM " + Sql.Q(def.ModelName) + " WHERE " + Sql.Q(def.Chave().FieldName) + " = @p0", id);
        }

        public static void DeleteAll<T>(this IDbConnection dbConn)
        {
            Sql.Executa(dbConn, "DELETE FROM " + Sql.Q(ModelDefinition<T>.Definition.ModelName));
        }
    }

    public static class OrmLiteDDLExtensions
    {
        public static void CreateTableIfNotExists<T>(this IDbConnection dbConn)
        {
            var def = ModelDefinition<T>.Definition;
            Sql.Executa(dbConn, "CREATE TABLE IF NOT EXISTS " + Sql.Q(def.ModelName) + " ("
                + string.Join(", ", def.FieldDefinitions.Select(f => Sql.Coluna(f, false))) + ")");
        }

        /// <summary>ALTER TABLE ... ADD COLUMN for one field of the model (a NOT NULL field needs its [Default]).</summary>
        public static void AddColumn(this IDbConnection dbConn, Type modelType, FieldDefinition fieldDef)
        {
            var def = ModelDefinition.Para(modelType);
            Sql.Executa(dbConn, "ALTER TABLE " + Sql.Q(def.ModelName) + " ADD COLUMN " + Sql.Coluna(fieldDef, true));
        }
    }
}
