/*
 * Holds a PK_Funcionario key and a Nome, which the empty constructor leaves at defaults.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class Funcionario
    {
        public int PK_Funcionario { get; set; }
        public string Nome { get; set; }

        public Funcionario()
        {

        }
    }
}
