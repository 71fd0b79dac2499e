using System.Linq;
using Faturacao.DBASE.Models.Documentos;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosVendaService
    {
        /// <summary>
        /// The document with this external id, or null.
        /// </summary>
        public DocumentoDeVenda GetDocumento(string idDoc)
        {
            return Get<DocumentoDeVenda>(x => x.ExternalIDdoc == idDoc).FirstOrDefault();
        }
    }
}
