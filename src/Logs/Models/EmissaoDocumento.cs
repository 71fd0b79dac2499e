/*
 * Log entry for issuing a document, with the same four-line IDDoc, TipoDoc, Serie and NumDoc
 * description as Documento but its own label.
 */
using System;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class EmissaoDocumento : IDesc
    {
        public string IDDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public string NumDoc { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        /// <summary>
        /// Neither virtual nor derived from Documento, so edits to Documento's text or label do not
        /// reach this class.
        /// </summary>
        public string HumanName { get { return "Emissão de documento"; } }
        public string GetDescricaoParaLog()
        {
            return "IDDoc: " + IDDoc + Environment.NewLine +
                   "TipoDoc: " + TipoDoc + Environment.NewLine +
                   "Serie: " + Serie + Environment.NewLine +
                   "NumDoc: " + NumDoc;
        }
    }
}
