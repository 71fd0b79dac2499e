/*
 * Reads, saves and deletes ConfProdutoCiclo rows through the BaseService helpers, and indexes all
 * rows by the key each one returns from SetKeyCicloTipoRefeicao.
 */
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using InovarMais.Core.Shared;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;

namespace Faturacao.DBASE.Services
{
    public class ConfProdutoCicloService : BaseService
    {
        private static object Semaforo = new object();

        public ConfProdutoCiclo GetId(int Id)
        {
            return Get<ConfProdutoCiclo>(Id);
        }

        public ConfProdutoCiclo SaveConf(ConfProdutoCiclo p, String Utilizador)
        {
            return Save(p, Utilizador);
        }

        public List<ConfProdutoCiclo> GetAll()
        {
            return Get<ConfProdutoCiclo>();
        }

        public Dictionary<string, ConfProdutoCiclo> GetDcIdNivelTipoRefeicaoProduto()
        {
            // Rows that share a key overwrite one another, so the last row returned by the select
            // wins; an empty table yields an empty dictionary.
            Dictionary<String, ConfProdutoCiclo> dict = new Dictionary<String, ConfProdutoCiclo>();
            foreach (ConfProdutoCiclo Cpc in GetAll())
            {
                dict[Cpc.SetKeyCicloTipoRefeicao()] = Cpc;
            }

            return dict;
        }

        /// <summary>
        /// Unlike the inherited Delete, this opens its own connection and returns nothing.
        /// </summary>
        public void Remove(int Id)
        {
            using (System.Data.IDbConnection Conn = DBFactory.OpenDbConnection())
            {
                Conn.DeleteById<ConfProdutoCiclo>(Id);
            }
        }
    }
}
