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
        public virtual string HumanName { get { return "Emissão de fatura recibo"; } }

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
    /// Inherits every field and the description text from EmissaoFaturaRecibo and only overrides
    /// HumanName.
    /// </summary>
    public class EmissaoRecibo : EmissaoFaturaRecibo
    {
        /// <summary>
        /// An override, so code that reaches the object through IDesc or the base type also gets
        /// "Emissão de recibo".
        /// </summary>
        public override string HumanName { get { return "Emissão de recibo"; } }
    }
}
