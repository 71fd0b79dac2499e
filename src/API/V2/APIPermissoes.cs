/*
 * Reads, saves and deletes employee permission rows (PermissaoFuncionario) through a session from
 * DB.GetSession(). Each public method opens and disposes its own session, so nothing is shared
 * between calls. DeleteAll and SaveAll build on the single-row methods and run one session per
 * row.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using Faturacao.DAL;
using System.Data;
using Faturacao.ExternalServices.Domain;
using ServiceStack.OrmLite;
using System.Data.Common;

namespace Faturacao.API.V2
{
    public class APIPermissoes : API
    {
        string CnnStr;

        public APIPermissoes(string identCnn) : 
            base(identCnn)
        {
            CnnStr = identCnn;
        }

        /// <summary>
        /// Returns every stored permission row, for all employees.
        /// </summary>
        public List<PermissaoFuncionario> Get()
        {
            using(var db = DB.GetSession())
            {
                return db.Query<PermissaoFuncionario>().ToList().ToList();
            }
        }
        
        /// <summary>
        /// Returns only the rows whose FK_Func matches the given employee key; an unknown key gives
        /// an empty list.
        /// </summary>
        public List<PermissaoFuncionario> Get(int fkFuncionario)
        {
            using (var db = DB.GetSession())
            {
                return db.Query<PermissaoFuncionario>().Where(x=> x.FK_Func == fkFuncionario).ToList().ToList();
            }
        }
        
        public void Delete(int idPermissao)
        {
            using (var db = DB.GetSession())
            {
                db.DeleteById<PermissaoFuncionario>(idPermissao);
            }
        }

        /// <summary>
        /// Loads the full list first, then deletes row by row, each in its own session. If one
        /// deletion throws, the rows deleted before it stay deleted.
        /// </summary>
        public void DeleteAll()
        {
            var Lst = Get();
            foreach(var aux in Lst)
            {
                Delete(aux.Id);
            }
        }

        /// <summary>
        /// Replaces each element of the caller's list with what Save returns and hands back that
        /// same list object, so the argument itself is changed.
        /// </summary>
        public List<PermissaoFuncionario> SaveAll(List<PermissaoFuncionario> Dados)
        {
            for (int i = 0; i < Dados.Count(); i++)
            {
                Dados[i] = Save(Dados[i]);
            }
            return Dados;
        }

        /// <summary>
        /// Chooses between update and insert by checking whether a row with Dados.Id already
        /// exists, then returns the same object it was given.
        /// </summary>
        public PermissaoFuncionario Save(PermissaoFuncionario Dados)
        {
            using (var db = DB.GetSession())
            {
                if (db.Exists<PermissaoFuncionario>(Dados.Id))
                {
                    db.Update<PermissaoFuncionario>(Dados);
                }
                else
                {
                    db.Insert<PermissaoFuncionario>(Dados);
                }
                return Dados;
            }
        }

        /// <summary>
        /// True as soon as at least one permission row exists in the table.
        /// </summary>
        public bool HaConfiguracoesGuardadas()
        {
            using (var db = DB.GetSession())
            {
                return db.Any<PermissaoFuncionario>();
            }
        }
    }
}
