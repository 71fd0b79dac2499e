using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Faturacao.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// Parses a whole number (invariant culture); null or text that is not a whole number gives 0.
        /// </summary>
        public static long TryLong(this string valor)
        {
            long resultado;
            if (long.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out resultado))
            {
                return resultado;
            }
            return 0;
        }

        /// <summary>
        /// Like TryLong, but null or text that is not a whole number gives null.
        /// </summary>
        public static long? TryLongNull(this string valor)
        {
            long resultado;
            if (long.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out resultado))
            {
                return resultado;
            }
            return null;
        }

        /// <summary>
        /// True when the text is a number that Convert.ToDecimal reads in the current culture.
        /// Null, empty and anything with letters or quotes give false.
        /// </summary>
        public static bool IsNumeric(string valor)
        {
            decimal resultado;
            return decimal.TryParse(valor, NumberStyles.Number, CultureInfo.CurrentCulture, out resultado);
        }

        /// <summary>
        /// Splits the list into consecutive chunks of at most tamanho items; the last chunk holds the rest.
        /// A null or empty list gives no chunks.
        /// </summary>
        public static List<List<T>> GetSplittedList<T>(this List<T> lista, int tamanho)
        {
            List<List<T>> partes = new List<List<T>>();
            if (lista == null)
            {
                return partes;
            }

            for (int i = 0; i < lista.Count; i += tamanho)
            {
                partes.Add(lista.GetRange(i, Math.Min(tamanho, lista.Count - i)));
            }
            return partes;
        }

        /// <summary>
        /// Removes accents and other combining marks: "Educação" gives "Educacao". Null stays null.
        /// </summary>
        public static string RemoveDiacritics(this string texto)
        {
            if (string.IsNullOrEmpty(texto))
            {
                return texto;
            }

            string decomposto = texto.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(decomposto.Length);
            foreach (char c in decomposto)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes of the text; null gives "".
        /// </summary>
        public static string ToBase64(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto ?? ""));
        }

        /// <summary>
        /// Rounds half away from zero, as accounting does: 10.005 gives 10.01. The value goes through
        /// decimal so that the double's binary error does not turn 10.005 into 10.00.
        /// </summary>
        public static double Arredonda(double valor, int casasDecimais)
        {
            return (double)Math.Round((decimal)valor, casasDecimais, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The text of the value's [Description] attribute, else the value's name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            string nome = value.ToString();
            FieldInfo campo = value.GetType().GetField(nome);
            if (campo == null)
            {
                return nome;
            }

            DescriptionAttribute atributo = (DescriptionAttribute)Attribute.GetCustomAttribute(campo, typeof(DescriptionAttribute));
            return atributo == null ? nome : atributo.Description;
        }

        /// <summary>
        /// The enum value whose description (see GetEnumDescription) is the given text. Throws
        /// ArgumentException when none matches, like the callers do for an unknown type.
        /// </summary>
        public static T GetEnumValueFromDescription<T>(string description) where T : struct, Enum
        {
            foreach (T valor in Enum.GetValues(typeof(T)))
            {
                if (string.Equals(GetEnumDescription(valor), description, StringComparison.Ordinal))
                {
                    return valor;
                }
            }
            throw new ArgumentException("Nenhum valor de " + typeof(T).Name + " tem a descrição '" + description + "'.", "description");
        }

        /// <summary>
        /// Reads a text resource embedded in the Faturacao assembly, found by its exact name or by a
        /// name ending in "." + resourceName. A byte order mark in the resource wins over the encoding.
        /// </summary>
        public static string LoadEmbeddedText(string resourceName, Encoding encoding)
        {
            Assembly assembly = typeof(Utils).Assembly;
            string[] nomes = assembly.GetManifestResourceNames();
            string nome = nomes.FirstOrDefault(x => x == resourceName)
                ?? nomes.FirstOrDefault(x => x.EndsWith("." + resourceName, StringComparison.Ordinal));
            if (nome == null)
            {
                throw new MissingManifestResourceException("O recurso '" + resourceName + "' não está incluído em " + assembly.GetName().Name + ".");
            }

            using (Stream stream = assembly.GetManifestResourceStream(nome))
            using (StreamReader reader = new StreamReader(stream, encoding ?? Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Builds a SQL IN list with each value quoted and single quotes doubled: ["a", "o'b"] gives
        /// ('a', 'o''b'). Null or empty input gives ('') so the IN clause is still valid; a null item becomes ''.
        /// </summary>
        public static string BuildIn(IEnumerable<string> values)
        {
            if (values == null || !values.Any())
            {
                return "('')";
            }
            return "(" + string.Join(", ", values.Select(x => "'" + (x ?? "").Replace("'", "''") + "'")) + ")";
        }

        /// <summary>
        /// Builds a SQL IN list of numbers: [1, 2] gives (1, 2). A null or empty list gives
        /// (valorSeVazia), which the caller chooses.
        /// </summary>
        public static string BuildIN(List<int> ids, string valorSeVazia)
        {
            if (ids == null || ids.Count == 0)
            {
                return "(" + valorSeVazia + ")";
            }
            return "(" + string.Join(", ", ids.Select(x => x.ToString(CultureInfo.InvariantCulture))) + ")";
        }

        /// <summary>
        /// ISO 13616 check of an IBAN as it is written into the SEPA file: country letters, two check
        /// digits, 11 to 30 letters or digits, no spaces, and the mod-97 remainder is 1.
        /// </summary>
        public static bool IsValidateIBAN(string iban)
        {
            if (iban == null || !Regex.IsMatch(iban, "^[A-Z]{2}[0-9]{2}[A-Za-z0-9]{11,30}$"))
            {
                return false;
            }
            return Mod97(iban.Substring(4) + iban.Substring(0, 4)) == 1;
        }

        /// <summary>
        /// BIC in the form the SEPA pain.008 schema accepts: 4 letters bank, 2 letters country,
        /// 2 characters location (the first not 0 or 1, the second not O), optional 3 characters branch.
        /// </summary>
        public static bool IsValidSwift(string bic)
        {
            return bic != null && Regex.IsMatch(bic, "^[A-Z]{6}[A-Z2-9][A-NP-Z0-9]([A-Z0-9]{3})?$");
        }

        /// <summary>
        /// The student's dedicated IBAN. The school's IBANdedicado is the root the bank gives: a
        /// Portuguese IBAN (PTkk BBBB AAAA CCCCCCCCCCC DD). The last digits of the account number
        /// CCCCCCCCCCC are replaced by the process number, then the NIB check digits DD and the IBAN
        /// check digits kk are recomputed (mod 97). Gives "" when the root is not a valid Portuguese
        /// IBAN or the process number is not a positive number of at most 11 digits.
        /// </summary>
        public static string CalculaIBAN_Dedicado(string ibanEntidade, string numeroProcesso)
        {
            string raiz = (ibanEntidade ?? "").Replace(" ", "").ToUpperInvariant();
            string processo = (numeroProcesso ?? "").Trim();
            if (raiz.Length != 25 || !raiz.StartsWith("PT", StringComparison.Ordinal) || !IsValidateIBAN(raiz))
            {
                return "";
            }
            if (processo.Length == 0 || processo.Length > 11 || !processo.All(c => c >= '0' && c <= '9') || processo.TrimStart('0').Length == 0)
            {
                return "";
            }

            string banco = raiz.Substring(4, 8);
            string conta = raiz.Substring(12, 11 - processo.Length) + processo;
            string nib = banco + conta;
            nib += (98 - Mod97(nib + "00")).ToString("00", CultureInfo.InvariantCulture);
            string digitosIBAN = (98 - Mod97(nib + "PT00")).ToString("00", CultureInfo.InvariantCulture);
            return "PT" + digitosIBAN + nib;
        }

        /// <summary>
        /// True when the text is a dedicated IBAN that CalculaIBAN_Dedicado could give: a valid
        /// 25-character Portuguese IBAN. The "" of a failed calculation gives false.
        /// </summary>
        public static bool IBAN_Dedicado_Valido(string iban)
        {
            return !string.IsNullOrEmpty(iban) && iban.Length == 25 && iban.StartsWith("PT", StringComparison.Ordinal) && IsValidateIBAN(iban);
        }

        /// <summary>
        /// True when the access data to the invoicing web service is filled in: the NIF and Secret of
        /// the basic authentication and the WsUrl that every call uses. Null gives false.
        /// </summary>
        public static bool TemDadosAcesso(AcessoServico dadosAcesso)
        {
            return dadosAcesso != null
                && !string.IsNullOrWhiteSpace(dadosAcesso.Nif)
                && !string.IsNullOrWhiteSpace(dadosAcesso.Secret)
                && !string.IsNullOrWhiteSpace(dadosAcesso.WsUrl);
        }

        /// <summary>
        /// Joins the PDFs into one, the pages in the order given. The streams are read from the start
        /// and left open. A null or empty list gives null.
        /// </summary>
        public static byte[] JuntarVariosPDFsNumSo(List<Stream> pdfs)
        {
            if (pdfs == null || pdfs.Count == 0)
            {
                return null;
            }

            using (PdfDocument documentoFinal = new PdfDocument())
            {
                foreach (Stream pdf in pdfs)
                {
                    if (pdf.CanSeek)
                    {
                        pdf.Position = 0;
                    }
                    using (PdfDocument documento = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                    {
                        foreach (PdfPage pagina in documento.Pages)
                        {
                            documentoFinal.AddPage(pagina);
                        }
                    }
                }

                using (MemoryStream ms = new MemoryStream())
                {
                    documentoFinal.Save(ms, false);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Remainder mod 97 of the digits, with each letter read as two digits (A = 10 ... Z = 35).
        /// </summary>
        private static int Mod97(string texto)
        {
            int resto = 0;
            foreach (char c in texto.ToUpperInvariant())
            {
                if (c >= '0' && c <= '9')
                {
                    resto = (resto * 10 + (c - '0')) % 97;
                }
                else
                {
                    resto = (resto * 100 + (c - 'A' + 10)) % 97;
                }
            }
            return resto;
        }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// Extension form of Utils.GetEnumDescription: the [Description] text, else the name.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            return Utils.GetEnumDescription(value);
        }
    }
}
