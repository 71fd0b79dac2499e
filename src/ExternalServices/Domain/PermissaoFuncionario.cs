/*
 * Records whether one staff member, identified by FK_Func, is allowed one functionality.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class PermissaoFuncionario
    {
        public int Id { get; set; }
        public int FK_Func { get; set; }
        public TipoFuncionalidade Funcionalidade { get; set; }
        public bool Permite { get; set; }

        /// <summary>
        /// By default Permite is false, Funcionalidade is AnularFA and both ids are zero, so an
        /// unset permission does not allow anything.
        /// </summary>
        public PermissaoFuncionario()
        {
            Id = 0;
            FK_Func = 0;
            Permite = false;
            Funcionalidade = TipoFuncionalidade.AnularFA;
        }

        public PermissaoFuncionario(int id, int fkFunc, TipoFuncionalidade tipo, bool permite)
        {
            Id = id;
            FK_Func = fkFunc;
            Permite = permite;
            Funcionalidade = tipo;
        }
    }
}
