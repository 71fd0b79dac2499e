/*
 * Holds a creditor's name, SEPA number, IBAN and BIC with an integer Id. The parameterless
 * constructor starts every string at empty rather than null, while the full constructor stores the
 * given values as passed.
 */
namespace Faturacao
{
    public class DadosCredor
    {
        public int Id { get; set; }
        public string NomeCredor { get; set; }
        public string NumSEPA { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }

        public DadosCredor()
        {
            NomeCredor = "";
            NumSEPA = "";
            IBAN = "";
            BIC = "";
        }

        public DadosCredor(int Id, string NomeCredor, string NumSEPA, string IBAN, string BIC)
        {
            this.Id = Id;
            this.NomeCredor = NomeCredor;
            this.NumSEPA = NumSEPA;
            this.IBAN = IBAN;
            this.BIC = BIC;
        }
    }
}
