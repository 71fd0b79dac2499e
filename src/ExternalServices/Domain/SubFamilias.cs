/*
 * Subfamily row tied to its family by the Familia code; the constructor starts Id at 0 and each
 * string empty.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class SubFamilias
    {
        public int Id { get; set; }
        public string Familia { get; set; }
        public string SubFamilia { get; set; }
        public string Descricao { get; set; }

        public SubFamilias()
        {
            Id = 0;
            Familia = "";
            SubFamilia = "";
            Descricao = "";
        }
    }
}
