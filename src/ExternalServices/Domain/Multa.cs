/*
 * Plain data with no logic or defaults: an Id, day bounds DiaDe and DiaAte, a ByMontante flag,
 * Taxa and Montante.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class Multa
    {
        public int Id { get; set; }
        public int DiaDe { get; set; }
        public int DiaAte { get; set; }
        public bool ByMontante { get; set; }
        public decimal Taxa { get; set; }
        public decimal Montante { get; set; }
    }
}
