/*
 * Reads, lists, saves and deletes Multa records. Each method opens its own session from
 * DB.GetSession() and disposes it before returning.
 */
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.DAL;

namespace Faturacao.API.V2
{
    public class APIMultas : API
    {
        private string CnnStr;

        public APIMultas(string identCnn) : base(identCnn) {
            CnnStr = identCnn;
        }


        public Multa Get(int id)
        {
            using (var db = DB.GetSession())
            {
                // FirstOrDefault runs the query while the session is still open, and it returns
                // null when no Multa has this id.
                return db.Query<Multa>().Where(x => x.Id == id).FirstOrDefault();
            }
        }

        public List<Multa> GetAll()
        {
            using (var db = DB.GetSession())
            {
                // ToList loads the rows before the using block disposes the session.
                return db.Query<Multa>().ToList();
            }
        }

        public Multa Save(Multa multa)
        {
            using (var db = DB.GetSession())
            {
                // Save uses the Id to pick the branch: an Id that already exists updates that row,
                // and any other Id is inserted.
                if (db.Exists<Multa>(multa.Id))
                {
                    db.Update<Multa>(multa);
                }
                else
                {
                    db.Insert<Multa>(multa);
                }

                return multa;
            }
        }

        public void Delete(int id)
        {
            using (var db = DB.GetSession())
            {
                db.DeleteById<Multa>(id);
            }
        }

    }
}
