/*
 * Holds the mail server settings (SMTP, Porta, Login, PassWord, SSL); the parameterless
 * constructor leaves every value at its default.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class DadosEmailAlunos
    {

        public string SMTP { get; set; }
        public string PassWord { get; set; }
        public int Porta { get; set; }
        public string Login { get; set; }
        public bool SSL { get; set; }

        public DadosEmailAlunos()
        {

        }
    }
}
