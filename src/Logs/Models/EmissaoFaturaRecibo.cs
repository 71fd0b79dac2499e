using System;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class EmissaoFaturaRecibo : IDesc
    {
        public string IDDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public string NumDoc { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        public string HumanName { get { return "Emissão de fatura recibo"; } }

        /// <summary>
        /// Gives four labelled lines with the identity of the issued document.
        /// </summary>
        public string GetDescricaoParaLog()
        {
            return "IDDoc: " + IDDoc + Environment.NewLine +
                   "TipoDoc: " + TipoDoc + Environment.NewLine +
                   "Serie: " + Serie + Environment.NewLine +
                   "NumDoc: " + NumDoc;
        }
    }
    
    /// <summary>
    /// Inherits every field and the description text from EmissaoFaturaRecibo and only hides
    /// HumanName.
    /// </summary>
    public class EmissaoRecibo : EmissaoFaturaRecibo
    {
        /// <summary>
        /// A hiding member, not an override: code that reaches the object through IDesc or the base
        /// type still gets "Emissão de fatura recibo".
        /// </summary>
        public new string HumanName { get { return "Emissão de recibo"; } }
    }
}
