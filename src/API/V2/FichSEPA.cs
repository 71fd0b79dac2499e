/*
 * Reads, saves and deletes FicheiroSEPA records, and each call opens and disposes its own DB
 * session. For a record whose Id is not found, Save inserts it, then calls SetMsgId and writes it
 * again, so whatever SetMsgId sets is stored by that second write. GetMaxId returns the highest
 * stored Id, or 0 when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SisoDb;
using System.Linq.Expressions;
using System.Transactions;
using Faturacao.DAL;
using System.Web;
using System.Data.SqlClient;
using InovarMais.Core;

namespace Faturacao.API.V2 {
    public class FichSEPA : API  {

        string CnnStr;

        public FichSEPA(string identCnn) : base(identCnn) {
            CnnStr = identCnn;
        }

        public FicheiroSEPA Get(int id) {
            using (var session = DB.GetSession()) {
                return session.GetById<FicheiroSEPA>(id);
            }
        }

        public List<FicheiroSEPA> Get() {
            using (var session = DB.GetSession()) {
                return session.Query<FicheiroSEPA>().ToList().ToList();
            }
        }

        public Int32 GetMaxId() {
            int MaxIdFicheiro = 0;
            using (var session = DB.GetSession()) {
                // Loads every record into memory just to take the maximum Id.
                List<FicheiroSEPA> LstTemp = session.Query<FicheiroSEPA>().ToList().ToList();

                if (LstTemp.Count > 0) {
                    MaxIdFicheiro = LstTemp.Max(x => x.Id);
                }
            }

            return MaxIdFicheiro;
        }

        public void Delete(int IdFicheiro) {
            using (var session = DB.GetSession()) {
                session.DeleteById<FicheiroSEPA>(IdFicheiro);
            }
        }

        public FicheiroSEPA Save(FicheiroSEPA Dados) {

             using (var session = DB.GetSession()) {
                if (session.Exists<FicheiroSEPA>(Dados.Id)) {
                    session.Update(Dados);  
                } else {
                    session.Insert(Dados);                    
                    // This must come after Insert and before the second Update. An existing record
                    // skips it and keeps the values it carries.
                    Dados.SetMsgId();
                    session.Update(Dados);
                }
            }
            
            return Dados;
        }
    }
}
