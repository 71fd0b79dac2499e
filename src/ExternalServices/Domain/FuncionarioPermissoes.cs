/*
 * Groups an FK_Funcionario key and a Nome with a list of PermissaoFuncionario; the constructor
 * starts these at 0, an empty string and an empty list, so callers can add to Permissoes at once.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class FuncionarioPermissoes
    {
        public int FK_Funcionario { get; set; }
        public string Nome { get; set; }
        public List<PermissaoFuncionario> Permissoes { get; set; }
        public FuncionarioPermissoes()
        {
            this.FK_Funcionario = 0;
            this.Nome = "";
            this.Permissoes = new List<PermissaoFuncionario>();
        }
    }
}
