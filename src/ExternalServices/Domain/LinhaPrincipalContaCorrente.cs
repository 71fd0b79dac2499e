/*
 * Holds credit, debit and balance totals with a client's tax number and name. Saldo is stored as
 * given and is not computed from Credito and Debito; the empty constructor leaves both strings
 * null.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class LinhaPrincipalContaCorrente
    {

        public decimal Credito { get; set; }
        public decimal Debito { get; set; }
        public decimal Saldo { get; set; }
        public string NifCliente { get; set; }
        public string NomeCliente { get; set; }

        public LinhaPrincipalContaCorrente()
        { }

        public LinhaPrincipalContaCorrente(decimal credito, decimal debito, decimal saldo, string nifCliente, string nomeCliente)
        {
            this.Credito = credito;
            this.Debito = debito;
            this.Saldo = saldo;
            this.NifCliente = nifCliente;
            this.NomeCliente = nomeCliente;
        }
    }
}
