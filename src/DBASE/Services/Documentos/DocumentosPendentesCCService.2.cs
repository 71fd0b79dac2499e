using System.Linq;
using Faturacao.DBASE.Models.Documentos;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosPendentesCCService
    {
        /// <summary>
        /// The document with this external id, or null.
        /// </summary>
        public DocumentoPendenteCC GetDocumento(string idDoc)
        {
            return Get<DocumentoPendenteCC>(x => x.ExternalIDdoc == idDoc).FirstOrDefault();
        }

        /// <summary>
        /// Deletes the document with this external id and its lines.
        /// </summary>
        public void DeleteDocumento(string idDoc)
        {
            foreach (var doc in Get<DocumentoPendenteCC>(x => x.ExternalIDdoc == idDoc))
            {
                foreach (var linha in Get<LinhaDocumentoPendenteCC>(x => x.DocumentoPendenteCCID == doc.ID))
                {
                    Delete<LinhaDocumentoPendenteCC>(linha.ID);
                }
                Delete<DocumentoPendenteCC>(doc.ID);
            }
        }
    }
}
