/*
 * Holds one receipt line: an amount and the generated document it refers to.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class LinhaRecibo
    {
        public double Valor { get; set; }
        public Faturacao.InfoDocGerado DocOriginal { get; set; }
    }
}
