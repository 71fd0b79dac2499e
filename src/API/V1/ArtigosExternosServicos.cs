/*
 * Reads and writes ArtigoExterno records, and each method opens its own session from
 * Faturacao.DAL.DB and disposes it before returning. Save chooses between update and insert by
 * whether the Id already exists. Lookups return the whole list, one record by Id, or an Id-keyed
 * dictionary built from that list. PodeApagar asks PlanosDePagamento whether any payment plan uses
 * the product.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.API.V1
{
    public class ArtigosExternosServicos : API
    {
        /// <summary>
        /// Kept so PodeApagar can build PlanosDePagamento with the same identifier; the session
        /// calls in this class take no connection argument.
        /// </summary>
        private string CnnStr;

        public ArtigosExternosServicos(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }

        /// <summary>
        /// Upsert keyed on A.Id: an existing row is updated, otherwise the object is inserted, and
        /// A.Id is read after the write and returned.
        /// </summary>
        public int Save(ArtigoExterno A)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                if (session.Exists<ArtigoExterno>(A.Id))
                {
                    session.Update<ArtigoExterno>(A);
                }
                else
                {
                    session.Insert<ArtigoExterno>(A);
                }

                return A.Id;
            }
        }

        public List<ArtigoExterno> Get()
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                return session.Query<ArtigoExterno>().ToList().ToList();
            }
        }

        public ArtigoExterno Get(int IdProduto)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                return session.GetById<ArtigoExterno>(IdProduto);
            }
        }

        /// <summary>
        /// Built from Get(), so it loads every record; ToDictionary throws ArgumentException if two
        /// records share an Id.
        /// </summary>
        public Dictionary<int, ArtigoExterno> GetDcArtigos()
        {
            return Get().ToDictionary(key => key.Id, v => v);
        }

        public void Delete(int IdProduto)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                session.DeleteById<ArtigoExterno>(IdProduto);
            }
        }

        public void Delete(ArtigoExterno A)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                session.DeleteById<ArtigoExterno>(A.Id);
            }
        }

        /// <summary>
        /// The record being edited is excluded by Id so it can keep its own reference: with record
        /// 5 holding "X", the call (5, "X") gives false and (6, "X") gives true.
        /// </summary>
        public bool ExisteArtigoReferencia(int IdProduto, string Referencia)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                return session.Query<ArtigoExterno>().Where(x => x.Referencia == Referencia && x.Id != IdProduto).Count() > 0;
            }
            
        }

        /// <summary>
        /// Deletion is allowed only when no payment plan refers to the product.
        /// </summary>
        public bool PodeApagar(int IdProduto)
        {
            var PlanosdePagamento = new PlanosDePagamento(CnnStr);

            return !PlanosdePagamento.ExitePlanosComProduto(IdProduto);
        }

        /// <summary>
        /// Removes every ArtigoExterno row through the session's Clear.
        /// </summary>
        public void ClearTable()
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                session.Clear<ArtigoExterno>();
            }
        }
    }
}
