/*
 * Base log entry for a document, describing IDDoc, TipoDoc, Serie and NumDoc on four lines.
 */
using System;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class Documento : IDesc
    {
        public string IDDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public string NumDoc { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }

        /// <summary>
        /// HumanName and GetDescricaoParaLog are virtual, so subclasses such as AuxInseriuDocAgenda
        /// can relabel the entry and append lines to this text.
        /// </summary>
        public virtual string HumanName { get { return "Documento"; } }

        public virtual string GetDescricaoParaLog() {
            return "IDDoc: " + IDDoc +Environment.NewLine+
                   "TipoDoc: " + TipoDoc + Environment.NewLine +
                   "Serie: " + Serie + Environment.NewLine +
                   "NumDoc: " + NumDoc;
        }
    }
}
