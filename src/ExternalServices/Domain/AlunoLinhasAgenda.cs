/*
 * Bundles one student's schedule lines with that student's identifiers, year and class, a send-to
 * email and a responsible person's name.
 */
using Faturacao.DBASE.Models.Agenda;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
    public class AlunoLinhasAgenda
    {
        public List<LinhaAgenda> Linhas { get; set; }
        public int Processo { get; set; }
        public string NomeAluno { get; set; }
        public string AnoEscolar { get; set; }
        public string Turma { get; set; }
        public int IdAluno { get; set; }
        public string EmailEnvio { get; set; }
        public string NomeResponsavel { get; set; }

        /// <summary>
        /// Stores the given list itself, not a copy, so later changes to that list show up here.
        /// </summary>
        public AlunoLinhasAgenda(int idAluno, int processo, string nomeAluno, string anoEscolar, string turma, string emailEnvio, string nomeResponsavel, List<LinhaAgenda> linhas)
        {
            this.NomeAluno = nomeAluno;
            this.Processo = processo;
            this.Linhas = linhas;
            this.AnoEscolar = anoEscolar;
            this.Turma = turma;
            this.IdAluno = idAluno;
            this.EmailEnvio = emailEnvio;
            this.NomeResponsavel = nomeResponsavel;
        }

        /// <summary>
        /// Returns each line's ID in list order. Lines with ID 0, such as those from
        /// LinhaAgenda.Clone, add 0, and a null Linhas throws.
        /// </summary>
        public List<int> GetIdsLinhas()
        {
            return this.Linhas.Select(x => x.ID).ToList();
        }
    }
}
