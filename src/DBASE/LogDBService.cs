using Faturacao.DBASE.Models;
using InovarMais.Core;
using InovarMais.Core.Shared;
using ServiceStack.OrmLite;
using System;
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
                return Db.Select<LogFat>();
            }
        }
        /// <summary>
        /// The rows of the given classes.
        /// </summary>
        public IEnumerable<LogFat> ReadAll(string[] classNames)
        {
            return ReadAll().Where(x => classNames.Contains(x.ClassName)).ToList();
        }

        public IEnumerable<LogFat> ReadAll(string[] classNames, string idUtilizador)
        {
            return ReadAll(classNames).Where(x => x.IDUtilizador == idUtilizador).ToList();
        }

        /// <summary>
        /// The rows of the given classes created after desde.
        /// </summary>
        public IEnumerable<LogFat> ReadAll(string[] classNames, DateTime desde)
        {
            return ReadAll(classNames).Where(x => x.CreatedOn > desde).ToList();
        }

        /// <summary>
        /// The rows of the given classes created from inicio to fim, both included.
        /// </summary>
        public IEnumerable<LogFat> ReadAll(string[] classNames, DateTime inicio, DateTime fim)
        {
            return ReadAll(inicio, fim).Where(x => classNames.Contains(x.ClassName)).ToList();
        }

        public IEnumerable<LogFat> ReadAll(DateTime inicio, DateTime fim)
        {
            return ReadAll().Where(x => x.CreatedOn >= inicio && x.CreatedOn <= fim).ToList();
        }

        /// <summary>
        /// The distinct user ids of the rows of the given classes created from inicio to fim.
        /// </summary>
        public IEnumerable<string> Users(string[] classNames, DateTime inicio, DateTime fim)
        {
            return ReadAll(classNames, inicio, fim).Select(x => x.IDUtilizador).Distinct().ToList();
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
