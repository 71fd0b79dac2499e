/*
 * Reads financial responsible records through a DB session: the records of a list of students, or
 * the records of a list of ids keyed by their Id.
 */
using System.Collections.Generic;
using System.Linq;
using Faturacao.DAL;

namespace Faturacao.API.V1 {
    public partial class ResponsaveisFinanceiros {

        public List<Responsavel> GetResponsaveisAlunos(List<int> lstIdsAlunos) {
            // ToList runs the query inside the using block, before the session is disposed.
            using (var session = DB.GetSession()) {
                return session.Query<Responsavel>()
                    .Where(x => lstIdsAlunos.Contains(x.IdAluno))
                    .ToList().ToList();
            }
        }

        /// <summary>
        /// ToDictionary throws if two rows share an Id.
        /// </summary>
        public Dictionary<int, Responsavel> GetDc(List<int> lstIdsResponsaveis) {
            using (var session = DB.GetSession()) {
                return session.Query<Responsavel>()
                    .Where(x => lstIdsResponsaveis.Contains(x.Id))
                    .ToList().ToDictionary(x => x.Id);
            }
        }
    }
}
