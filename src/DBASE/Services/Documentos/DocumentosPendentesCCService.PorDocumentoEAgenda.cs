/*
 * Finds pending current-account documents by external id or agenda and deletes them with their
 * lines, using the class's generic Get and Delete.
 */
using System.Collections.Generic;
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
            // With several matches the first one returned is used.
            return Get<DocumentoPendenteCC>(x => x.ExternalIDdoc == idDoc).FirstOrDefault();
        }

        public List<DocumentoPendenteCC> GetDocumentosAgenda(int idAgenda)
        {
            return Get<DocumentoPendenteCC>(x => x.IdAgenda == idAgenda);
        }

        /// <summary>
        /// Deletes the document with this external id and its lines.
        /// </summary>
        public void DeleteDocumento(string idDoc)
        {
            // Every document with this external id is deleted, not only the first.
            foreach (var doc in Get<DocumentoPendenteCC>(x => x.ExternalIDdoc == idDoc))
            {
                // Lines belong to a document through DocumentoPendenteCCID and are deleted before
                // their header.
                foreach (var linha in Get<LinhaDocumentoPendenteCC>(x => x.DocumentoPendenteCCID == doc.ID))
                {
                    Delete<LinhaDocumentoPendenteCC>(linha.ID);
                }
                Delete<DocumentoPendenteCC>(doc.ID);
            }
        }
    }
}
