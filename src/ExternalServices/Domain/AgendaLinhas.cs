/*
 * Groups an agenda with its lines, a process number and a student name, all set by the constructor
 * and still changeable through public setters.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class AgendaLinhas
    {
        public Faturacao.DBASE.Models.Agenda.Agenda Ag { get; set; }
        public List<Faturacao.DBASE.Models.Agenda.LinhaAgenda> Linhas { get; set; }
        public long Processo { get; set; }
        public string NomeAluno { get; set; }

        public AgendaLinhas(long Processo, string NomeAluno, Faturacao.DBASE.Models.Agenda.Agenda Ag, List<Faturacao.DBASE.Models.Agenda.LinhaAgenda> Linhas)
        {
            this.NomeAluno = NomeAluno;
            this.Processo = Processo;
            this.Ag = Ag;
            this.Linhas = Linhas;
        }
    }
}
