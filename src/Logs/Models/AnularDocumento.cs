/*
 * Log entry for annulling a document. Its description gives IDDoc, TipoDoc, Serie, NumDoc and
 * Resultado on separate lines, with no newline after the last.
 */
using System;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class AnularDocumento : IDesc
    {
        public string IDDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public string NumDoc { get; set; }
        public string Resultado { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        public string HumanName { get { return "Anulação de documento"; } }

        public string GetDescricaoParaLog() {
            // All fields are strings, so the text the caller set is written unchanged, and a null
            // property appears as an empty value.
            return "IDDoc: " + IDDoc + Environment.NewLine +
                   "TipoDoc: " + TipoDoc + Environment.NewLine +
                   "Serie: " + Serie + Environment.NewLine +
                   "NumDoc: " + NumDoc + Environment.NewLine +
                   "Resultado: " +Resultado;
        }
    }
}
