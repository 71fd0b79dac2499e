/*
 * Reads, saves and deletes Responsavel records linked to students, and each method that uses DB
 * opens and disposes its own session. Save chooses insert or update by whether the Id exists and
 * stamps the audit fields, and SaveAll, CriarResponsaveisAluno and GravaEmailResponsaveis all
 * write through it. The contribution checks sum ContribuicaoPerc per student, and the dictionary
 * builders group or key records in memory after loading them. GravaEmailResponsaveis also runs raw
 * SQL on CnnStr to collect NIF-to-email pairs, then copies those emails onto guardians with
 * matching NIFs and logs each change.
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
using System.Data;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;

namespace Faturacao.API.V1 {
    public partial class ResponsaveisFinanceiros : API {

        /// <summary>
        /// Connection string used only by the raw SQL queries in GravaEmailResponsaveis.
        /// </summary>
        string CnnStr;
        public ResponsaveisFinanceiros(string identCnn)
            : base(identCnn) {
            CnnStr = identCnn;
        }

        /// <summary>
        /// Insere ou actualiza responsavel consoante necessidade
        /// </summary>
        /// <returns>Id resposavel</returns>
        public Int32 Save(Responsavel Resp, string UtilizadorLog) {
            using (var session = DB.GetSession()) {

                // The existence check on Id picks the branch. The Id returned afterwards is read
                // from Resp after Insert or Update, so for a new record it is whatever the insert
                // left on the object.
                if (session.Exists<Responsavel>(Resp.Id)) {
                    // An update stamps only the Modified fields, and the Created fields are
                    // written with whatever values Resp already carries.
                    Resp.ModifiedOn = DateTime.Now;
                    Resp.ModifiedBy = UtilizadorLog;
                    session.Update(Resp);                    
                }
                else {
                    Resp.CreatedOn = DateTime.Now;
                    Resp.CreatetBy = UtilizadorLog;
                    // A new record reuses CreatedOn instead of calling DateTime.Now again, so both
                    // timestamps are identical.
                    Resp.ModifiedOn = Resp.CreatedOn;
                    Resp.ModifiedBy = UtilizadorLog;
                    session.Insert(Resp);
                }
                return Resp.Id;
            }            
        }

        public List<Responsavel> Get() {
            using (var session = DB.GetSession()) {
                // The query is materialized inside the using block because the session is disposed
                // when the method returns.
                return session.Query<Responsavel>().ToList().ToList();
            }
        }

        public Dictionary<Int32, Responsavel> GetDc() {
            using (var session = DB.GetSession()) {
                // ToDictionary throws if two loaded records share an Id.
                return session.Query<Responsavel>().ToList().ToDictionary(x => x.Id);
            }
        }

        /// <summary>
        /// Keyed by NIF. When several guardians share a NIF, only the first one returned is kept;
        /// guardians with no NIF are left out.
        /// </summary>
        public Dictionary<string, Responsavel> GetDcNifResp() {
            Dictionary<string, Responsavel> dcNifResponsaveis = new Dictionary<string, Responsavel>();

            // Loads guardians of every student, so the NIF keys are not scoped to any one student.
            List<Responsavel> lstResps = Get();
            foreach (Responsavel respTemp in lstResps) {
                if (respTemp.Nif != null && !dcNifResponsaveis.ContainsKey(respTemp.Nif)) {
                    dcNifResponsaveis.Add(respTemp.Nif, respTemp);
                }
            }

            return dcNifResponsaveis;
        }

        /// <summary>
        /// Percentagem contribuição dos responsaveis ligados a um aluno
        /// </summary>
        /// <returns>Percentagem</returns>
        public double GetTotalContribuicaoResponsaveis(int IdAluno) {
            List<Responsavel> lstResps = GetResponsaveisAluno(IdAluno);
            // Sum over an empty list is 0, so a student with no guardians gives 0.
            return lstResps.Sum(x => x.ContribuicaoPerc);
        }

        /// <summary>
        /// Verifica se os responsaveis de um dado aluno têm o valor certo nas percentagens da contribuição
        /// </summary>
        public bool TotalContribuicaoResponsaveisValido(int IdAluno, ref double Diferenca) {
            double TotalPerc;
            TotalPerc = GetTotalContribuicaoResponsaveis(IdAluno);

            // Diferenca is set before the check, so the caller gets it even when the result is
            // true. For example, a total of 60 gives Diferenca 40 and false, and a total of 0
            // gives Diferenca 100 but true.
            Diferenca = Math.Abs(100 - TotalPerc);
            // A total of 0 counts as valid, so a student whose guardians have no contribution set
            // passes. Any other total must equal exactly 100.
            if (TotalPerc != 100 && TotalPerc != 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each Save uses its own session, so if one item throws, the items before it stay saved.
        /// </summary>
        public void SaveAll(List<Responsavel> LstResp, string UtilizadorLog) {
            foreach (Responsavel resp in LstResp) {
                Save(resp, UtilizadorLog);
            }
        }

        public Responsavel Get(Int32 IdResponsavel) {
            using (var session = DB.GetSession()) {
                return session.GetById<Responsavel>(IdResponsavel);
            }
        }

        public List<Responsavel> GetResponsaveisAluno(int IdAluno) {
            using (var session = DB.GetSession()) {
                  return session.Query<Responsavel>()
                      .Where(x => x.IdAluno == IdAluno)
                      .ToList().ToList();
            }
        }

        public void Delete(Int32 IdResponsavel) {
            using (var session = DB.GetSession()) {
                session.DeleteById<Responsavel>(IdResponsavel);
            }
        }

        /// <summary>
        /// Only Resp.Id is used, so the rest of the object plays no part in the delete.
        /// </summary>
        public void Delete(Responsavel Resp) {
            using (var session = DB.GetSession()) {
                session.DeleteById<Responsavel>(Resp.Id);
            }
        }

        /// <summary>
        /// True when another record for the same student has this NIF. IdResp excludes the record
        /// being edited, so a guardian never conflicts with itself.
        /// </summary>
        public bool ExisteResponsavelAluno(Int32 IdResp, string Nif, int IdAluno) {
            using (var session = DB.GetSession()) {
                return session.Query<Responsavel>()
                    .Where(x => x.Nif == Nif && x.IdAluno == IdAluno && x.Id != IdResp).Count() > 0;
            }
        }

        public Responsavel GetResponsavelAluno(string Nif, int IdAluno) {
            using (var session = DB.GetSession()) {
                // Returns null when nothing matches. When several match, the one returned depends
                // on the query's order.
                return session.Query<Responsavel>()
                    .Where(x => x.Nif == Nif && x.IdAluno == IdAluno).FirstOrDefault();
            }
        }

        public void CriarResponsaveisAluno(List<Responsavel> LstResp, int IdAluno, string UtilizadorLog)
        {
            Responsavel respAux;
            foreach (Responsavel resp in LstResp) {
                // The lookup uses the IdAluno parameter, but a new guardian is saved as given, so
                // its own IdAluno must already be set.
                respAux = GetResponsavelAluno(resp.Nif, IdAluno);
                if (respAux != null) {
                    // On a match, only these five contact fields are copied, and the stored Email,
                    // Nif, ContribuicaoPerc and other fields keep their values.
                    respAux.Localidade = resp.Localidade;
                    respAux.Morada = resp.Morada;
                    respAux.NomeResponsavel = resp.NomeResponsavel;
                    respAux.Parentesco = resp.Parentesco;
                    respAux.Telefone = resp.Telefone;
                    Save(respAux, UtilizadorLog);
                }
                else {
                    Save(resp, UtilizadorLog);
                }
            }
        }

        /// <summary>
        /// Deletion is allowed only when AgendaService reports no schedules for the guardian.
        /// Delete itself does not make this check.
        /// </summary>
        public bool PodeApagar(Int32 IdResponsavel) {
            Faturacao.DBASE.Services.Agendas.AgendaService ServAgendas = new DBASE.Services.Agendas.AgendaService();
            return !ServAgendas.ExisteResponsavelAgendas(IdResponsavel);
        }

        public void ClearAll() {
            using (var session = DB.GetSession()) {
                // Removes the Responsavel records of every student, not just one.
                session.Clear<Responsavel>();
            }
        }

        #region select into optimization

        /// <summary>
        /// Groups the guardians of the listed students by IdAluno and skips records with IdAluno 0.
        /// Students without guardians get no key rather than an empty list. For example, A(IdAluno
        /// 5), B(5) and C(0) give {5: [A, B]}.
        /// </summary>
        public Dictionary<int, List<Responsavel>> GetDcIdAlunoResponsaveis(List<int> lstIdsAlunos) {
            List<Responsavel> lstResponsaveis = GetResponsaveisAlunos(lstIdsAlunos);
            Dictionary<int, List<Responsavel>> dcAlunosResponsaveis= new Dictionary<int,List<Responsavel>>();

            foreach (Responsavel itemTemp in lstResponsaveis) {
                if (itemTemp.IdAluno == 0) {
                    continue;
                }

                if (!dcAlunosResponsaveis.ContainsKey(itemTemp.IdAluno)) {
                    dcAlunosResponsaveis.Add(itemTemp.IdAluno, new List<Responsavel>());
                }

                dcAlunosResponsaveis[itemTemp.IdAluno].Add(itemTemp);
            }

            return dcAlunosResponsaveis;
        }

        /// <summary>
        /// Same grouping as the overload above, but over every stored guardian.
        /// </summary>
        public Dictionary<int, List<Responsavel>> GetDcIdAlunoResponsaveis() {
            List<Responsavel> lstResponsaveis = Get();
            Dictionary<int, List<Responsavel>> dcAlunosResponsaveis = new Dictionary<int, List<Responsavel>>();

            foreach (Responsavel itemTemp in lstResponsaveis) {
                if (itemTemp.IdAluno == 0) {
                    continue;
                }

                if (!dcAlunosResponsaveis.ContainsKey(itemTemp.IdAluno)) {
                    dcAlunosResponsaveis.Add(itemTemp.IdAluno, new List<Responsavel>());
                }

                dcAlunosResponsaveis[itemTemp.IdAluno].Add(itemTemp);
            }

            return dcAlunosResponsaveis;
        }

        #endregion
        
        /// <summary>
        /// Sempre que tivermos que inserir resp financeiros nos alunos
        /// devemos actualizar automaticamente o mail do resp financeiro
        /// deste aluno sempre que aja match do NIF
        /// esta função vai buscar o mail de resp financeiro à info do aluno
        /// verifica se o resp financeiro este corresponde a um dos possíveis do aluno
        /// caso seja, e se o mail for diferente, actualiza (variado que o mail dos resp financeiros esta dispera)
        /// </summary>
        public void GravaEmailResponsaveis(int idAluno, string utilizadorLOG, int userID) {
            // Id 0 stops here before any query runs.
            if (idAluno == 0) {
                return;
            }
            
            // idAluno is an int, so the concatenation can only add a number to the query text.
            string sql = "SELECT Email_Pai, NFiscalPAI, Email_Mae,NFiscalMAE FROM i_identAluno WHERE pk_identAluno=" + idAluno;
            System.Data.DataTable dtTemp = InovarMais.Core.SQL.Q(CnnStr, sql);

            // An unknown student leaves every guardian unchanged.
            if (dtTemp.Rows.Count == 0) {
                return;
            }

            Dictionary<string, string> dcNIFEmailResponsaveisAluno = new Dictionary<string, string>();
            
            DataRow emailsAlunoRow = dtTemp.Rows[0];
            string NIFPai = emailsAlunoRow.Try<string>("NFiscalPAI", "");
            string NIFMae = emailsAlunoRow.Try<string>("NFiscalMAE", "");            
            string emailPai = emailsAlunoRow.Try<string>("Email_Pai", "");
            string emailMae = emailsAlunoRow.Try<string>("Email_Mae", "");

            // A NIF of "0" or empty is treated as absent. If father and mother share a NIF, the
            // mother's email wins because the indexer overwrites the entry.
            if ((NIFPai != "0") && (!String.IsNullOrEmpty(NIFPai) )) {
                dcNIFEmailResponsaveisAluno[NIFPai] = emailPai;
            }
            
            if ((NIFMae != "0") && (!String.IsNullOrEmpty(NIFMae))) {
                dcNIFEmailResponsaveisAluno[NIFMae] = emailMae;
            }

            List<Responsavel> lstResponsaveisAluno = GetResponsaveisAluno(idAluno);

            // Only guardians with Parentesco "EE" and a real NIF trigger the extra lookup in
            // d_EncarregadoEducacao.
            List<Responsavel> lstRespEE = lstResponsaveisAluno.FindAll(x => (x.Parentesco == "EE") && (x.Nif != "0") && (!String.IsNullOrEmpty(x.Nif)));
            if (lstRespEE.Count > 0) {
                IEnumerable<string> lstNIFS = lstRespEE.Select(x => x.Nif).Distinct();
                sql = "SELECT DISTINCT nif, email FROM d_EncarregadoEducacao WHERE ISNULL(nif,0)<>0 AND nif IN " + Faturacao.Helpers.Utils.BuildIn(lstNIFS);
                dtTemp = SQL.Q(CnnStr, sql);

                foreach (DataRow rowTemp in dtTemp.Rows) {
                    string NIFTemp = rowTemp.Try<string>("nif", "");
                    string emailTemp = rowTemp.Try<string>("email", "");

                    // Emails from the student row take precedence. If the table returns several
                    // emails for one NIF, only the first row read is kept.
                    if (!dcNIFEmailResponsaveisAluno.ContainsKey(NIFTemp)) {
                        dcNIFEmailResponsaveisAluno.Add(NIFTemp, emailTemp);
                    }
                }
            }

            if (dcNIFEmailResponsaveisAluno.Count == 0) {
                return;
            }

            List<Responsavel> lstResponsaveisFin = new List<Responsavel>();
            using (var session = DB.GetSession()) {
                var arrNIFs = dcNIFEmailResponsaveisAluno.Keys.ToArray();
                // Matches by NIF alone, so guardians with these NIFs who are linked to other
                // students are updated too.
                lstResponsaveisFin = session.Query<Responsavel>()
                            .Where(x => x.Nif.QxIn(arrNIFs))
                            .ToList().ToList();
            }

            if (lstResponsaveisFin.Count == 0) {
                return;
            }

            Faturacao.Logs.LogsService logs = new Faturacao.Logs.LogsService();

            foreach (Responsavel respFinTemp in lstResponsaveisFin) {
                if (dcNIFEmailResponsaveisAluno.ContainsKey(respFinTemp.Nif)) {
                    string emailAluno = dcNIFEmailResponsaveisAluno[respFinTemp.Nif];
                    // Any difference triggers an update, so an empty email from the student row
                    // still replaces a stored one.
                    if (respFinTemp.Email != emailAluno) {
                        // The log text is built before the assignment so that it captures the old
                        // email.
                        string logText = "Resp. financeiro " + respFinTemp.NomeResponsavel + ", ID: " + respFinTemp.Id
                                         + ", entidade: " + respFinTemp.Nif + ", alterou email de " + respFinTemp.Email
                                         + " para " + emailAluno;
                        respFinTemp.Email = emailAluno;
                        // Saved through Save, which stamps ModifiedBy with utilizadorLOG, and
                        // logged under userID, once for each changed guardian.
                        Save(respFinTemp, utilizadorLOG);
                        logs.GravaLogGeneralizado(userID.ToString(), "ResponsaveisFinanceiros ()=> GravaEmailResponsaveis",
                                                 "Alterou email resp. financeiro", logText, utilizadorLOG);
                    }
                }
            }

        }
        
    }
}
