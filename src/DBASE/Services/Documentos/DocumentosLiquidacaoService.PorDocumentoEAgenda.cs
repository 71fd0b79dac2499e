using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Documentos;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosLiquidacaoService
    {
        /// <summary>
        /// The receipt with this external id, or null.
        /// </summary>
        public DocumentoDeLiquidacao GetDocumento(string idDoc)
        {
            return Get<DocumentoDeLiquidacao>(x => x.ExternalIDRecibo == idDoc).FirstOrDefault();
        }

        public bool ExisteDoc(string idDoc)
        {
            return GetDocumento(idDoc) != null;
        }

        public List<DocumentoDeLiquidacao> GetDocumentosAgenda(int idAgenda)
        {
            return Get<DocumentoDeLiquidacao>(x => x.IdAgenda == idAgenda);
        }

        public List<LinhaDocumentoDeLiquidacao> GetLinhasDocumento(string idRecibo)
        {
            return Get<LinhaDocumentoDeLiquidacao>(x => x.ExternalIDRecibo == idRecibo);
        }

        /// <summary>
        /// The external ids of the receipts that settle any of these documents.
        /// </summary>
        public HashSet<string> GetIdsLiquidacoesDocumento(List<string> idsDocs)
        {
            return new HashSet<string>(Get<LinhaDocumentoDeLiquidacao>(x => idsDocs.Contains(x.IdDocOrig)).Select(x => x.ExternalIDRecibo));
        }

        /// <summary>
        /// Deletes the receipt header; its lines stay.
        /// </summary>
        public void DeleteRecibo(string idDoc)
        {
            foreach (var doc in Get<DocumentoDeLiquidacao>(x => x.ExternalIDRecibo == idDoc))
            {
                Delete<DocumentoDeLiquidacao>(doc.ID);
            }
        }
    }
}
