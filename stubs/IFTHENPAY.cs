// Stand-in for the IFTHENPAY Multibanco reference generator (not served by any registry): builds
// the 9-digit reference (sub-entity, order number, two check digits) for an entity and an amount.
using System;
using System.Globalization;
using System.Linq;

namespace IFTHENPAY
{
    public class GenerateResult
    {
        public bool Success { get; set; }
        public string Result { get; set; }
    }

    public class Generator
    {
        /// <summary>
        /// Reference = sub-entity (3 digits) + the last 4 digits of the document number + check
        /// digits. The check digits are 98 - (N * 100 mod 97), N being the number written as entity
        /// (5 digits), sub-entity (3), order (4) and amount in cents (8).
        /// </summary>
        public GenerateResult Generate(string entidade, string subEntidade, string numeroDocumento, decimal valor)
        {
            var digitos = new string((numeroDocumento ?? "").Where(char.IsDigit).ToArray());
            long centimos = (long)Math.Round(valor * 100, MidpointRounding.AwayFromZero);
            if (!SoDigitos(entidade, 5) || !SoDigitos(subEntidade, 3) || digitos.Length == 0 || centimos <= 0 || centimos > 99999999)
                return new GenerateResult { Success = false, Result = "" };

            string ordem = digitos.Length > 4 ? digitos.Substring(digitos.Length - 4) : digitos.PadLeft(4, '0');
            int resto = 0;
            foreach (char c in entidade + subEntidade + ordem + centimos.ToString("00000000", CultureInfo.InvariantCulture) + "00")
                resto = (resto * 10 + (c - '0')) % 97;
            int controlo = 98 - resto;
            return new GenerateResult { Success = true, Result = subEntidade + ordem + controlo.ToString("00") };
        }

        private static bool SoDigitos(string valor, int tamanho)
        {
            return valor != null && valor.Length == tamanho && valor.All(char.IsDigit);
        }
    }
}
