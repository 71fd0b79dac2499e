/*
 * Reads and writes two kinds of per-student records, AlunoCliente links and
 * AlunoEmailInstitucional records. It does this through the base service's Get, Save and DeleteAll
 * helpers and through OrmLite connections opened from DBFactory. Listing email records fills in
 * each student's name, process number and institutional email from I_IdentAluno with raw SQL, one
 * query per sub-list of ids, then sorts the result by name. Saving an email record looks up the
 * student's existing record and reuses its ID under a static lock, so a student already stored is
 * updated rather than added again.
 */
using Faturacao.DBASE.Models.Cliente;
using Faturacao.Helpers;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.DBASE.Services.Cliente
{
    public partial class ClienteService : BaseService
    {
        static object sem = new object();
        /// <summary>
        /// Static, so one lock is shared by every ClienteService instance and thread.
        /// </summary>
        private static object Semaforo = new object();

        #region AlunoCliente

        public List<AlunoCliente> GetAlunosCliente()
        {
            return this.Get<AlunoCliente>();
        }
        public long GetNumeroAlunosCliente()
        {
            using (var db = DBFactory.Open())
            {
                return db.Count<AlunoCliente>();
            }
        }
        public AlunoCliente GetAlunoCliente(int Id)
        {
            return this.Get<AlunoCliente>(Id);
        }
        public Dictionary<int, AlunoCliente> GetDicIdAlunoCliente(List<int> LstIdsAlunos)
        {
            var Dic = new Dictionary<int, AlunoCliente>();
            var Lst = GetClientesLstIdsAlunos(LstIdsAlunos);
            foreach (AlunoCliente p in Lst)
            {
                // The first record per IdAluno is kept; later records for the same student are
                // skipped.
                if (!Dic.ContainsKey(p.IdAluno))
                    Dic.Add(p.IdAluno, p);
            }
            return Dic;
        }
        public AlunoCliente SaveClienteAluno(AlunoCliente p, string Utilizador)
        {
            return this.Save(p, Utilizador);
        }
        public void RemoveClienteAluno(int Id)
        {
            using (var db = DBFactory.Open())
            {
                db.DeleteById<AlunoCliente>(Id);
            }
        }
        public void RemoveAllClienteAluno()
        {
            this.DeleteAll<AlunoCliente>();
        }
        #endregion AlunoCliente

        #region AlunoEmailInstitucional
        public AlunoEmailInstitucional SaveAlunoEmailInstitucional(AlunoEmailInstitucional p, string Utilizador)
        {
            // The lookup and the save run under the same lock; otherwise two concurrent saves for
            // one student could both find no record and both insert one.
            lock (Semaforo)
            {
                var RegAtual = GetAlunoEmailInstitucionalIdAluno(p.IdAluno);
                if (RegAtual != null) 
                    p.ID = RegAtual.ID;
                return this.Save(p, Utilizador);
            }
        }
        public List<AlunoEmailInstitucional> GetAlunosEmailInstitucional()
        {
            List<AlunoEmailInstitucional> Lst = this.Get<AlunoEmailInstitucional>();
            // With no records, no SQL is built or sent.
            if (Lst.Count == 0) return Lst;

            var LstIdsAlunos = Lst.Select(x => x.IdAluno).Distinct().ToList();
            var Dic = new Dictionary<int, AlunoEmailInstitucional>();            
            // GetSplittedList is called with a size of 2000, and each sub-list it returns becomes
            // its own IN query.
            var LstIds = Utils.GetSplittedList(LstIdsAlunos, 2000);
            foreach (List<int> l in LstIds)
            {
                string qry = "SELECT PK_IdentAluno, NumeroProcesso, NOME, EmailInstitucional FROM I_IdentAluno WHERE PK_IdentAluno IN " + Utils.BuildIN(l, "");
                var d = SQL.Q(DBFactory.ConnectionString, qry);
                foreach (System.Data.DataRow r in d.Rows)
                {
                    int IdAluno = r.Try("PK_IdentAluno", 0);
                    int NrProcesso = r.Try("NumeroProcesso", 0);
                    var Nome = r.Try("NOME", "");
                    var EmailInst = r.Try("EmailInstitucional", "");
                    
                    // The temporary object only carries the columns read here; assigning by key
                    // means a repeated id keeps its last row.
                    Dic[IdAluno] = new AlunoEmailInstitucional(0, IdAluno, false, NrProcesso, Nome, EmailInst);
                }
            }
            // A record whose student has no row in I_IdentAluno keeps its stored name, number and
            // email.
            foreach (AlunoEmailInstitucional p in Lst)
            {
                if (Dic.ContainsKey(p.IdAluno))
                {
                    var pAluno = Dic[p.IdAluno];
                    p.NomeAluno = pAluno.NomeAluno;
                    p.NumProcesso = pAluno.NumProcesso;
                    p.EmailInstitucional = pAluno.EmailInstitucional;
                }
            }
            // Returns a new list sorted by student name.
            return Lst.OrderBy(x => x.NomeAluno).ToList();
        }
        public Dictionary<int, AlunoEmailInstitucional> GetDicIdAlunosEmailInstitucional()
        {
            var Dic = new Dictionary<int, AlunoEmailInstitucional>();
            var LstEmails = GetAlunosEmailInstitucional();
            foreach (AlunoEmailInstitucional p in LstEmails)
            {
                // Keyed by IdAluno; a later record for the same student replaces an earlier one.
                Dic[p.IdAluno] = p;
            }
            return Dic;
        }
        public Dictionary<int, AlunoEmailInstitucional> GetDicIdAlunosEmailInstitucional(List<int> LstIdsAluno)
        {
            Dictionary<int, AlunoEmailInstitucional> Dic = new Dictionary<int, AlunoEmailInstitucional>();
            var LstEmails = GetAlunosEmailInstitucional(LstIdsAluno);
            foreach (AlunoEmailInstitucional p in LstEmails)
            {
                Dic[p.IdAluno] = p;
            }
            return Dic;
        }
        public void RemoveAlunoEmailInstitucional(int Id)
        {
            using (var db = DBFactory.Open())
            {
                db.DeleteById<AlunoEmailInstitucional>(Id);
            }
        }
        #endregion AlunoEmailInstitucional
    }
}
