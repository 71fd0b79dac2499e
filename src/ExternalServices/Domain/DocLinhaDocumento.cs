using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Classe utilizada para retornar uma lista de Historico do documento e ao mesmo
    /// tempo uma lista de produtos do documento. Se olharmos para esta Classe com o DocumentosHistorico.cs
    /// percebemos que so roda LinhasDoc que roda um Tipo de Documento na BD
    /// </summary>
    public class DocLinhaDocumento
    {
        /// <summary>
        /// The history record of one document.
        /// </summary>
        public DocumentosHistorico Doc { get; set; }
        public List<LinhaPendentes> LinhasDoc { get; set; }
        
        /// <summary>
        /// Stores both references as given; null is not checked.
        /// </summary>
        public DocLinhaDocumento(DocumentosHistorico Doc,List<LinhaPendentes> LinhasDoc)
        {
            this.Doc = Doc;
            this.LinhasDoc = LinhasDoc;
        }
    }
}
