/*
 * Pairs an agenda id with one DocumentosHistorico, both set by the constructor and left settable.
 */
using Faturacao.DBASE;

namespace Faturacao.ExternalServices.Domain
{
    public class AgendaDocumento
    {
        public int IdAgenda { get; set; }
        public DocumentosHistorico Doc { get; set; }
        public AgendaDocumento(int IdAgenda, DocumentosHistorico Doc)
        {
            this.IdAgenda = IdAgenda;
            this.Doc = Doc;
        }
    }
}
