using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Cliente;

namespace Faturacao.DBASE.Services.Cliente
{
    public partial class ClienteService
    {
        /// <summary>
        /// The client link of the student, or null.
        /// </summary>
        public AlunoCliente GetClienteIdAluno(int idAluno)
        {
            return this.Get<AlunoCliente>(x => x.IdAluno == idAluno).FirstOrDefault();
        }

        public List<AlunoCliente> GetClientesLstIdsAlunos(List<int> idsAlunos)
        {
            return this.Get<AlunoCliente>(x => idsAlunos.Contains(x.IdAluno));
        }

        /// <summary>
        /// Sets the client code of the student's link, creating the link when there is none;
        /// origem is recorded as the user of the change.
        /// </summary>
        public void AtualizaCodigoClienteAluno(int idAluno, string codEntidade, string origem)
        {
            var liga = GetClienteIdAluno(idAluno) ?? new AlunoCliente(0, idAluno, codEntidade);
            liga.Codigo = codEntidade;
            SaveClienteAluno(liga, origem);
        }

        /// <summary>
        /// The stored record of the student, or null.
        /// </summary>
        public AlunoEmailInstitucional GetAlunoEmailInstitucionalIdAluno(int idAluno)
        {
            return this.Get<AlunoEmailInstitucional>(x => x.IdAluno == idAluno).FirstOrDefault();
        }

        /// <summary>
        /// The records of these students, completed from I_IdentAluno as GetAlunosEmailInstitucional() does.
        /// </summary>
        public List<AlunoEmailInstitucional> GetAlunosEmailInstitucional(List<int> idsAlunos)
        {
            return GetAlunosEmailInstitucional().FindAll(x => idsAlunos.Contains(x.IdAluno));
        }
    }
}
