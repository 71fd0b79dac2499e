/*
 * Holds the identity of one document: id, internal and external type, series and number. It
 * formats a display name from the external type, series and number. For example, TipoDocExternal
 * "FA", Serie "A" and Numero 12 give "FA A/12". Null strings concatenate as empty text.
 */
namespace Faturacao.DBASE.Models.Documentos
{
    public class IdentDocumento
    {
        public string IDdoc { get; set; }
        public string TipoDoc { get; set; }
        public string TipoDocExternal { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }

        public IdentDocumento(string IDdoc, string TipoDoc, string TipoDocExternal, string Serie, int Numero)
        {
            this.IDdoc = IDdoc;
            this.TipoDoc = TipoDoc;
           
            this.TipoDocExternal = TipoDocExternal;
            this.Serie = Serie;
            this.Numero = Numero;
        }

        public string GetNomeDoc()
        {
            return TipoDocExternal + " " + Serie + "/" + Numero;
        }
        /// <summary>
        /// Gives the same result as the instance method for Doc, and throws NullReferenceException
        /// when Doc is null.
        /// </summary>
        public static string GetNomeDoc(IdentDocumento Doc)
        {
            return Doc.TipoDocExternal + " " + Doc.Serie + "/" + Doc.Numero;
        }

        public enum Natureza
        {
            Debito, Credito
        }

    }
}
