using System.Collections.Generic;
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

        /// <summary>
        /// The document of this type, series and number, or null.
        /// </summary>
        public DocumentoDeVenda GetDocumento(string tipoDoc, string serie, int numero)
        {
            return Get<DocumentoDeVenda>(x => x.TipoDoc == tipoDoc && x.Serie == serie && x.Numero == numero).FirstOrDefault();
        }

        public bool ExisteDoc(string idDoc)
        {
            return GetDocumento(idDoc) != null;
        }

        public List<DocumentoDeVenda> GetDocumentosIds(List<string> idsDocs)
        {
            return Get<DocumentoDeVenda>(x => idsDocs.Contains(x.ExternalIDdoc));
        }

        /// <summary>
        /// The payment notes among the documents with these external ids.
        /// </summary>
        public List<DocumentoDeVenda> GetDocumentosIdsNotasPagamento(List<string> idsDocs)
        {
            return Get<DocumentoDeVenda>(x => x.NotaPagamento && idsDocs.Contains(x.ExternalIDdoc));
        }

        /// <summary>
        /// The documents linked to an agenda.
        /// </summary>
        public List<DocumentoDeVenda> GetDocumentosAgenda()
        {
            return Get<DocumentoDeVenda>(x => x.IdAgenda > 0);
        }

        public List<DocumentoDeVenda> GetDocumentosAgenda(int idAgenda)
        {
            return Get<DocumentoDeVenda>(x => x.IdAgenda == idAgenda);
        }

        public List<DocumentoDeVenda> GetDocumentosAgenda(List<int> idsAgendas)
        {
            return Get<DocumentoDeVenda>(x => idsAgendas.Contains(x.IdAgenda));
        }

        /// <summary>
        /// The documents of these types linked to an agenda.
        /// </summary>
        public List<DocumentoDeVenda> GetDocumentosAgendaTipoDoc(List<string> tiposDoc)
        {
            return Get<DocumentoDeVenda>(x => x.IdAgenda > 0 && tiposDoc.Contains(x.TipoDoc));
        }
    }
}
