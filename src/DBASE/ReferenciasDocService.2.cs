using System.Linq;
using Faturacao.DBASE.Models;

namespace Faturacao.DBASE
{
    public partial class ReferenciasDocService
    {
        /// <summary>
        /// The Multibanco reference kept for the document, or "" when it has none.
        /// </summary>
        public string DaReferenciaMBDoDocumento(string idDoc)
        {
            var referencia = ReadAll().FirstOrDefault(x => x.IDDoc == idDoc);
            return referencia == null ? "" : referencia.ReferenciaGerada ?? "";
        }
    }
}
