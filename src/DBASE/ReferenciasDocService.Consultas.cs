using System.Collections.Generic;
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
            var referencia = DaInfoReferenciaMBDoDocumento(idDoc);
            return referencia == null ? "" : referencia.ReferenciaGerada ?? "";
        }

        /// <summary>
        /// The reference row kept for the document, or null.
        /// </summary>
        public ReferenciaGeradaDocFat DaInfoReferenciaMBDoDocumento(string idDoc)
        {
            return ReadAll().FirstOrDefault(x => x.IDDoc == idDoc);
        }

        /// <summary>
        /// Document id -> reference row, for the documents of the list that have one.
        /// </summary>
        public Dictionary<string, ReferenciaGeradaDocFat> DaDicIdDocMBDoDocumento(List<string> idsDocs)
        {
            var dic = new Dictionary<string, ReferenciaGeradaDocFat>();
            foreach (var referencia in ReadAll().Where(x => idsDocs.Contains(x.IDDoc)))
            {
                if (!dic.ContainsKey(referencia.IDDoc))
                    dic.Add(referencia.IDDoc, referencia);
            }
            return dic;
        }

        /// <summary>
        /// Document id -> Multibanco reference, for the documents of the list that have one.
        /// </summary>
        public Dictionary<string, string> DaDicIdDocReferenciaMBDoDocumento(List<string> idsDocs)
        {
            return DaDicIdDocMBDoDocumento(idsDocs).ToDictionary(x => x.Key, x => x.Value.ReferenciaGerada ?? "");
        }

        /// <summary>
        /// Reference -> document id, for the references of the list generated in the year ano.
        /// </summary>
        public Dictionary<string, string> GetDocumntosDasReferencias(List<string> referencias, int ano)
        {
            var dic = new Dictionary<string, string>();
            foreach (var referencia in ReadAll().Where(x => x.Data.Year == ano && referencias.Contains(x.ReferenciaGerada)))
            {
                if (!dic.ContainsKey(referencia.ReferenciaGerada))
                    dic.Add(referencia.ReferenciaGerada, referencia.IDDoc);
            }
            return dic;
        }

        /// <summary>
        /// The reference rows of the given IZIPay reference numbers.
        /// </summary>
        public List<ReferenciaGeradaDocFat> GetDocumentosCompletosDasReferenciasIZIpay(List<string> referencias)
        {
            return ReadAll().Where(x => !string.IsNullOrEmpty(x.IdIZIPay) && referencias.Contains(x.ReferenciaGerada)).ToList();
        }
    }
}
