/*
 * Reads, saves and deletes sales documents and their lines through BaseService's generic helpers,
 * and marks documents as cancelled. Saving a document runs its date checks first. AnulaDocumento
 * loads the document by id, sets Anulado and saves it back through SaveDocumento, so those checks
 * run there too.
 */
using System.Collections.Generic;
using Faturacao.DBASE.Models.Documentos;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosVendaService : BaseService
    {
        #region Documento venda (FT,FS,NC,RG,ND,VD,PP,AV)

        public List<DocumentoDeVenda> GetDocumentos()
        {
            return Get<DocumentoDeVenda>();
        }

        public List<LinhaDocumentoDeVenda> GetLinhasDocumentos()
        {
            return Get<LinhaDocumentoDeVenda>();
        }

        public Faturacao.DBASE.Models.Documentos.DocumentoDeVenda SaveDocumento(Faturacao.DBASE.Models.Documentos.DocumentoDeVenda p, string Utilizador)
        {
            // CheckDates runs on the document before Save, so anything it changes or throws
            // happens before the write.
            p.CheckDates();
            return Save<DocumentoDeVenda>(p, Utilizador);
        }

        public void RemoveAllDocumentosVenda()
        {
            // Lines are removed before their documents, so no line is left without its document
            // during the deletion.
            this.RemoveAllLinhasDocVenda();
            this.DeleteAll<DocumentoDeVenda>();
        }

        public Faturacao.DBASE.Models.Documentos.LinhaDocumentoDeVenda SaveLinhaDocumento(Faturacao.DBASE.Models.Documentos.LinhaDocumentoDeVenda p, string Utilizador)
        {
            return Save<LinhaDocumentoDeVenda>(p, Utilizador);
        }

        public void RemoveAllLinhasDocVenda()
        {
            this.DeleteAll<LinhaDocumentoDeVenda>();
        }
               
        public bool AnulaDocumento(string IdDoc, string Utilizador)
        {
            // Any exception from loading or saving is swallowed and reported as false, the same
            // result as a missing document, so callers cannot tell the two apart.
            try
            {
                var doc = GetDocumento(IdDoc);
                if (doc == null)
                {
                    return false;
                }

                // Only the Anulado flag changes; the document is kept, not deleted.
                doc.Anulado=true;

                SaveDocumento(doc, Utilizador);

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
