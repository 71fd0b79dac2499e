/*
 * Saves a BaseModel entity through OrmLite, choosing insert or update by its ID. An ID of zero
 * inserts the row, stamps creation fields and reads back the generated key. Any other ID updates
 * the row, keeping the stored creation date.
 */
using Faturacao.DBASE.Models;
using Faturacao.ExternalServices.Domain;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE
{
    public static class ExtensionMethods
    {
        public static T Save<T>(this System.Data.IDbConnection db, T e,string Utilizador) where T:BaseModel, new()
        {
            if (e.ID == 0)
            {
                e.CreatedOn = System.DateTime.Now;
                e.ModifiedOn = System.DateTime.Now;
                e.CreatedBy = Utilizador;
                db.Insert(e);
                // The generated key is cast to int and written back, so the returned entity
                // carries its new ID.
                e.ID = (int) db.GetLastInsertId();
            }
            else
            {
                var oldData = db.GetById<T>(e.ID);
                e.CreatedOn = oldData.CreatedOn;
                e.ModifiedOn = System.DateTime.Now;
                e.ModifiedBy = Utilizador;
                db.Update(e);
            }

            return e;
        }

    }
}
