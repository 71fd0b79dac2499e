/*
 * Manages Artigos rows through short-lived database sessions: insert or update, lookups by id or
 * reference, dictionary views, filtering of voided ids and deletion. Deletion guards rely on
 * PlanosDePagamento, built from the stored connection identifier, to refuse removing articles used
 * in payment plans. ClearTable applies that guard to each article, while ClearAll empties the
 * table without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DAL;
using Faturacao.Services;

namespace Faturacao.API.V1
{
    public class ArtigosServicos : API
    {
        /// <summary>
        /// Passed on to PlanosDePagamento when checking whether an article may be deleted.
        /// </summary>
        private string CnnStr;
        public ArtigosServicos(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }

        public int Save(Artigos A)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                if (session.Exists<Artigos>(A.Id))
                {
                    session.Update(A);
                }
                else
                {
                    session.Insert(A);
                }
                return A.Id;
            }
        }

        public List<Artigos> Get(bool ApenasAtivos)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                // All rows are loaded first, and the voided filter and the ordering by Descricao
                // then run in memory.
                if (ApenasAtivos)
                    return session.Query<Artigos>()
                        .ToList().ToList().FindAll(x => (!x.Anulado)).OrderBy(x => x.Descricao).ToList();
                else return session.Query<Artigos>()
                    .ToList().OrderBy(x => x.Descricao).ToList();
            }
        }

        public Artigos Get(int IdProduto)
        {
            using(var session = Faturacao.DAL.DB.GetSession())
            {
                return session.GetById<Artigos>(IdProduto);
            }
        }

        public Artigos Get(string referencia) {

            using (var session = Faturacao.DAL.DB.GetSession())
            {
                return session.Query<Artigos>()
                    .Where(x => x.Referencia == referencia)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// ToDictionary throws if two articles share an Id, and the GetDcArtigosReferencia variant
        /// likewise throws on a repeated or null Referencia.
        /// </summary>
        public Dictionary<int, Artigos> GetDcArtigos(bool ApenasAtivos)
        {
            return Get(ApenasAtivos).ToDictionary(key => key.Id, v => v);
        }

        public Dictionary<string, Artigos> GetDcArtigosReferencia(bool ApenasAtivos) {
            return Get(ApenasAtivos).ToDictionary(key => key.Referencia, v => v);
        }

        /// <summary>
        /// The ids of the list whose item is voided.
        /// </summary>
        public List<int> GetLstIdsProdutosAnuladosDaLista(List<int> lstIdProds)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                // Only ids from the input that exist and are voided come back, e.g. input [1,2,3]
                // with 2 voided yields [2], and unknown ids or an empty input give an empty list.
                return session.Query<Artigos>()
                    .Where(x => x.Anulado && lstIdProds.Contains(x.Id))
                    .ToList().Select(x => x.Id).ToList();
            }
        }

        public void Delete(int IdProduto)
        {
            using(var session = Faturacao.DAL.DB.GetSession())
            {
                session.DeleteById<Artigos>(IdProduto);
            }
        }

        /// <summary>
        /// Only A.Id is used, and the other fields of the object are ignored.
        /// </summary>
        public void Delete(Artigos A)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                session.DeleteById<Artigos>(A.Id);
            }
        }

        public bool ExisteArtigoReferencia(int IdProduto, string Referencia) {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                // The article's own Id is excluded so an article being edited does not clash with
                // itself: id 5 with reference R returns true only if some other row also has R.
                return session.Query<Artigos>()
                    .Where(x => x.Referencia == Referencia && x.Id != IdProduto).Count() > 0;
            }
        }

        /// <summary>
        /// Verificar de ha alguma planos com o artigo em questão e se tiver
        /// não pode apagar o artigo
        /// </summary>
        /// <param name="IdProduto"></param>
        /// <returns></returns>
        public bool PodeApagar(int IdProduto)
        {

            // A new PlanosDePagamento is created on every call, so ClearTable builds one per
            // article.
            PlanosDePagamento PlanosDePagamento = new PlanosDePagamento(CnnStr);
            //Se encontrar alguma coisa originia um false pois já existem 
            if (PlanosDePagamento.ExitePlanosComProduto(IdProduto))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Apaga todos os artigos que não estejam associados a planos de pagamento.
        /// </summary>
        public void ClearTable()
        {
            // Voided articles are included, and this list is read in its own session, which closes
            // before the delete session opens.
            List<Artigos> Lart = Get(false);
            using (var session =  Faturacao.DAL.DB.GetSession()) {
                foreach (Artigos n in Lart)
                {
                    if (PodeApagar(n.Id))
                    {
                        session.DeleteById<Artigos>(n.Id);
                    }
                }
            }
        }

        public void ClearAll() { 
            using(var session = Faturacao.DAL.DB.GetSession()) {
                session.Clear<Artigos>();
            }
        }
    }
}
