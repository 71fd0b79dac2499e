/*
 * Stores pending current-account documents and their lines through the inherited BaseService Get,
 * Save and DeleteAll helpers. SaveDocumento calls CheckDates on the document before saving it.
 * AnulaDocumento cancels a document either by deleting it or by saving it again with a zero total.
 */
using System.Collections.Generic;
using Faturacao.DBASE.Models.Documentos;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosPendentesCCService:BaseService
    {
        public List<DocumentoPendenteCC> GetDocumentos()
        {
            return base.Get<DocumentoPendenteCC>();
        }

        public List<LinhaDocumentoPendenteCC> GetLinhasDocumentos()
        {
            return base.Get<LinhaDocumentoPendenteCC>();
        }

        public DocumentoPendenteCC SaveDocumento(DocumentoPendenteCC p, string Utilizador)
        {
            p.CheckDates();
            return base.Save(p, Utilizador);
        }

        /// <summary>
        /// The lines table is emptied before the documents table, so both are cleared by one call.
        /// </summary>
        public void RemoveAllDocumentos()
        {
            RemoveAllLinhasDoc();

            base.DeleteAll<DocumentoPendenteCC>();
        }

        public LinhaDocumentoPendenteCC SaveLinhaDocumento(LinhaDocumentoPendenteCC p, string Utilizador)
        {
            return Save(p, Utilizador);
        }

        public void RemoveAllLinhasDoc()
        {
            DeleteAll<LinhaDocumentoPendenteCC>();
        }

        /// <summary>
        /// Exceptions are caught here and reported as a false return, so callers must check the
        /// result instead of catching.
        /// </summary>
        public bool AnulaDocumento(string IdDoc,bool apagaDoc,string utilizadorLog)
        {
            try
            {
                if (apagaDoc)
                {
                    DeleteDocumento(IdDoc);
                }
                else
                {
                    DocumentoPendenteCC _doc = GetDocumento(IdDoc);
                    // Without deletion the document is kept, but its total is set to 0 and it is
                    // saved through SaveDocumento with the given user.
                    _doc.ValorTotal = 0;
                    SaveDocumento(_doc, utilizadorLog);
                }

                return true;
            }
            catch
            {
                return false;
            }
                
        }

    }
}
