/*
 * Saves and lists FacLog records through DB.GetSession, opening a new session for each call and
 * disposing it at the end. Save works as an upsert: it checks for an existing record with the same
 * Id and updates it, otherwise inserts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.DAL;
using Faturacao.Helpers;
using Faturacao.API.V1;
using SisoDb;

namespace Faturacao.API.V2
{
    public class APIFacLog: API
    {
        private String CnnStr = "";
        public APIFacLog(String identCnn): base(identCnn)
        {
            this.CnnStr = identCnn;
        }

        public void Save(FacLog Dados)
        {
            using (var db = DB.GetSession())
            {                
                if (db.Exists<FacLog>(Dados.Id))
                {
                    db.Update<FacLog>(Dados);
                }
                else
                {
                    db.Insert<FacLog>(Dados);
                }
            }
        }

        public List<FacLog> GetAll()
        {
            using (var db = DB.GetSession())
            {
                // The query is materialised before the session is disposed.
                return db.Query<FacLog>().ToList();
            }
        }
        
    }
}
