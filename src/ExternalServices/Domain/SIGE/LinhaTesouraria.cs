/*
 * One treasury line: references to payment mode, plan and bank, a decimal amount and an optional
 * cheque number.
 */
namespace Faturacao.ExternalServices.Domain.SIGE
{
    public class LinhaTesouraria
    {
        public long refModoPagamento { get; set; }
        public long refPlano { get; set; }
        public long refBanco { get; set; }

        public decimal Valor { get; set; }

        public string NumeroCheque { get; set; }

        public LinhaTesouraria(long refModoPagamento, long refPlano, long refBanco, decimal valor, string numeroCheque)
        {
            this.refModoPagamento = refModoPagamento;
            this.refPlano = refPlano;
            this.refBanco = refBanco;
            this.Valor = valor;
            this.NumeroCheque = numeroCheque;
        }

        /// <summary>
        /// Leaves every reference and Valor at zero and NumeroCheque null, for filling through an
        /// object initializer.
        /// </summary>
        public LinhaTesouraria()
        {
        }
    }
}
