/*
 * Returns fixed entity codes and builds a payment reference from three parts: the given number, a
 * literal "1" and two mod-97 check digits computed over entity plus number plus "1".
 */
namespace Faturacao
{
    public class BRARATIXHelper
    {
        public static string EntidadeDaData1()
        {
            return "19001";
        }

        public static string EntidadeDaData2()
        {
            return "19002";
        }

        public static string EntidadeDaData3()
        {
            return "19003";
        }
        
        public static string ReferenciaMB(string ent, string numerofaturacodigoestudante, string mes, string valor)
        {
            string dados = ent + numerofaturacodigoestudante + "1";
            char[] digitos = dados.ToCharArray();
            int tamanho = digitos.Length;
            int resto = 0;
            int soma = 0;
            // The loop and the step after it yield (dados × 100) mod 97. Example: ent "1" and
            // number "2" give dados "121", remainders 10, 23 and 46, then 72, check 98 - 72 = 26,
            // result "2126". A non-digit character makes int.Parse throw.
            for (int index = 1; index <= tamanho; ++index)
            {
                soma = int.Parse(digitos[index - 1].ToString()) + resto;
                resto = soma * 10 % 97;
            }
            int restoFinal = resto * 10 % 97;
            int controlo = 98 - restoFinal;
            // restoFinal is 0 to 96, so controlo is 2 to 98; the padding turns 2 to 9 into "02" to
            // "09".
            string digitosControlo = controlo.ToString().PadLeft(2, '0');
            return numerofaturacodigoestudante + "1" + digitosControlo;
        }
    }
   
}
