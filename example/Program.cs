using System;
using Faturacao;
using Faturacao.API.V2;

namespace Exemplo
{
    /// <summary>
    /// The back office's part: given the school's SQLite database, it saves the creditor data and a
    /// debtor's SEPA mandate, activates the mandate and prints what it reads back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("uso: Example <ficheiro.db>");
                return 2;
            }
            string cnn = "Data Source=" + args[0];

            var credores = new DadosDoCredor(cnn);
            var credor = credores.Save(new DadosCredor(0, "Escola Básica do Exemplo", "PT12ZZZ123456", "PT50000201231234567890154", "CGDIPTPL"));

            var mandatos = new MandatosCliente(cnn);
            var mandato = mandatos.Save(new Mandatos(0, "PT50003506514782365478963", "CGDIPTPL", DateTime.Today, 101, 7, false, "Propinas", "245879641", "Rita Marques", "RCUR"));
            mandatos.SetAtivo(mandato.Id);

            var c = credores.Get(credor.Id);
            Console.WriteLine("Credor {0}: {1}, {2}, {3}", c.Id, c.NomeCredor, c.NumSEPA, c.IBAN);
            var m = mandatos.GetNIFAtivo("245879641");
            Console.WriteLine("Mandato {0} ({1}) de {2}, NIF {3}, IBAN {4}, ativo: {5}, estado: {6}", m.Id, m.GetMandatoStr(), m.NomeCliente, m.NIF, m.IBAN, m.AutorizacaoAtiva, m.EstadoEnvio);
            return 0;
        }
    }
}
