/*
 * Gives services a static OrmLite factory for the billing SQL Server database and generic read,
 * save and delete helpers over BaseModel types. Each helper opens its own connection, makes one
 * OrmLite call and disposes it, so no connection or transaction spans two calls. The helpers read
 * DBFactory at each call, so once CheckConnection replaces the factory, later calls use the new
 * one.
 */
using Faturacao.DBASE.Models;
using InovarMais.Core;
using InovarMais.Core.Shared;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;

namespace Faturacao.DBASE
{
    public class BaseService
    {
        private static bool TabelasVerificadas = false;
        public static OrmLiteConnectionFactory DBFactory = new OrmLiteConnectionFactory(SQL.GetConnectionString(BdItem.Faturacao), SqlServerDialect.Provider);

        protected List<T> Get<T>() where T : BaseModel
        {
            
            using (System.Data.IDbConnection Conn = DBFactory.OpenDbConnection())
            {
                return Conn.Select<T>();
            }
        }

        protected T Get<T>(int id) where T : BaseModel
        {
            using (System.Data.IDbConnection Conn = DBFactory.OpenDbConnection())
            {
                return Conn.GetById<T>(id);
            }
        }

        /// <summary>
        /// Loads every row of the table and filters in memory with the compiled predicate, so the
        /// cost grows with the whole table rather than with the number of matches.
        /// </summary>
        protected List<T> Get<T>(Expression<Func<T, bool>> predicate) where T : BaseModel
        {
            return Get<T>().Where(predicate.Compile()).ToList();
        }

        protected T Save<T>(T e, string Utilizador) where T : BaseModel, new()
        {
            using (System.Data.IDbConnection Conn = DBFactory.OpenDbConnection())
            {


                return Conn.Save(e, Utilizador);
            }
        }

        /// <summary>
        /// Returns true whenever DeleteById completes, whether or not a row with that id existed.
        /// </summary>
        protected bool Delete<T>(int id) where T : BaseModel, new()
        {
            using (System.Data.IDbConnection Conn = DBFactory.OpenDbConnection())
            {
                Conn.DeleteById<T>(id);
                return true;
            }
        }

        protected bool DeleteAll<T>() where T : BaseModel, new()
        {
            using (System.Data.IDbConnection Conn = DBFactory.OpenDbConnection())
            {
                Conn.DeleteAll<T>();
                return true;
            }
        }

        private static object gate = new object();
        private static bool initialized;

        public static void CheckConnection(string identCnn)
        {
            if (initialized)
           {
               return;
           }
           // Only the first call's identCnn takes effect; the second check inside the lock stops a
           // thread that waited on the lock from resetting the factory again.
           lock (gate)
           {
               if (!initialized)
               {
                   SQL.SetConnectionString(BdItem.Faturacao, identCnn);

                   DBFactory = new OrmLiteConnectionFactory(SQL.GetConnectionString(BdItem.Faturacao), SqlServerDialect.Provider);

                   initialized = true;
               }
           }
        }
    }
}
