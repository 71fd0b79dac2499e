/*
 * Lazily builds one shared SisoDb database handle for the billing connection string and hands out
 * sessions on it. Every public member calls Init first, so callers never see a null Connection.
 * Init uses a double-checked lock so that only the first caller creates and initialises the
 * database, and later calls return at once. Commands get a 60-second timeout through the nested
 * provider factory.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using InovarMais.Core;
using InovarMais.Core.Shared;
using ServiceStack.OrmLite;
using SisoDb;
using SisoDb.Sql2005;
using System.Data.Common;
using System.Data.SqlClient;

namespace Faturacao.DAL
{
    internal static class DB
    {
        private static bool Created = false;
        private static ISisoDatabase Connection;

        internal static ISession GetSession()
        {
            Init();
            return Connection.BeginSession();
        }

        internal static ISisoDatabase GetConnection()
        {
            Init();
            return Connection;
        }

        internal static void ResetData()
        {
            Init();
            Connection.Maintenance.Reset();
        }

        private static object InitLock = new object();

        /// <summary>
        /// Created is set only after InitializeExisting returns, so if creation throws, Created
        /// stays false and the next call tries again.
        /// </summary>
        private static void Init()
        {
            if (Created) return;
            lock (InitLock)
            {
                if (Created)
                    return;
                var providerFactory = new SQL2005ComTimeout();
                // Overrides the constructor default of 15, so commands on this database wait up to
                // 60 seconds.
                providerFactory.TimeOut = 60;
                var connectionInfo = new Sql2005ConnectionInfo(InovarMais.Core.SQL.GetConnectionString(BdItem.Faturacao));
                Connection = new Sql2005DbFactory().CreateDatabase(connectionInfo, providerFactory);
                Connection.InitializeExisting();
                Created = true;
            }
        }

        private class SQL2005ComTimeout : Sql2005ProviderFactory
        {
            public int TimeOut { get; set; }
            public SQL2005ComTimeout()
            {
                TimeOut = 15;
            }

            /// <summary>
            /// SisoDb calls this for an ADO driver; the timeout is set on the driver the base
            /// factory returns.
            /// </summary>
            public override SisoDb.Dac.IAdoDriver GetAdoDriver()
            {
                SisoDb.Dac.IAdoDriver driver = base.GetAdoDriver();
                driver.CommandTimeout = TimeOut;
                return driver;
            }
        }
    }
}
