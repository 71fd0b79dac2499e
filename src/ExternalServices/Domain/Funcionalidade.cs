/*
 * Pairs a numeric Id with a TipoFuncionalidade value, with no logic.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class Funcionalidade
    {
        public int Id { get; set; }
        public TipoFuncionalidade TipoFuncionalidade { get; set; }
    }
}
