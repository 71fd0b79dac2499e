/*
 * Fetches DadosCredor records by id and saves them, inserting when the Id is not found and
 * updating otherwise, each call in its own disposed session.
 */
using Faturacao.DAL;
using Faturacao.Services;

namespace Faturacao.API.V2
{
    public class DadosDoCredor:API
    {
        private string CnnStr;
        public DadosDoCredor(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }

        public DadosCredor Get(int id)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                return session.GetById<DadosCredor>(id);
            }
        }

        public DadosCredor Save(DadosCredor Dados)
        {
            using (var session = Faturacao.DAL.DB.GetSession())
            {
                if (session.Exists<DadosCredor>(Dados.Id))
                {
                    session.Update(Dados);
                }
                else
                {
                    session.Insert(Dados);
                }
                // The passed instance itself is returned, not a copy read back from the database.
                return Dados;
            }

        }
    }
}
