using Faturacao.DBASE.Models;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Faturacao.DBASE
{
    public class LogDBService : BaseService
    {
        /// <summary>
        /// Loads every log row into memory. Its only modifier is the default private access.
        /// </summary>
        IEnumerable<LogFat> ReadAll()
        {
            using (IDbConnection Db = DBFactory.Open())
            {
                var list = Db.Select<LogFat>();
                return list;
            }
        }
        /// <summary>
        /// Returns each distinct user id that appears in the log. ToArray loads all rows before the
        /// connection is disposed, and Distinct runs over that array afterwards.
        /// </summary>
        public IEnumerable<string> Users()
        {
            using (IDbConnection Db = DBFactory.Open())
            {
                var list = Db.Select<LogFat>();
                return list.ToArray().Select(x => x.IDUtilizador).Distinct();
            }
        }
        /// <summary>
        /// Returns the distinct ClassName values found in the log, loading all rows the same way as
        /// Users.
        /// </summary>
        public IEnumerable<string> Logs()
        {
            using (IDbConnection Db = DBFactory.Open())
            {
                var list = Db.Select<LogFat>();
                return list.ToArray().Select(x => x.ClassName).Distinct();
            }
        }
        /// <summary>
        /// Saves the log row through the Save overload that takes the user name, opening and
        /// closing its own connection.
        /// </summary>
        public LogFat Save(LogFat log, string Utilizador)
        {
            using (IDbConnection Db = DBFactory.Open())
            {
                return Db.Save(log, Utilizador);
            }
        }
    }
}
