/*
 * Pairs a bank name with an IBAN; the empty constructor leaves both null.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class InfoIban
    {
        public string Banco { get; set; }

        public string Iban { get; set; }

        public InfoIban(string banco, string iban)
        {
            Banco = banco;
            Iban = iban;
        }

        public InfoIban()
        {
        }
    }
}
