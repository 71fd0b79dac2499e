/*
 * Pairs one sales document with a list of agenda lines, storing both references exactly as passed
 * to the constructor, with no copy or null check.
 */
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class DocumentoLinhaAgenda
    {
        public DocumentoDeVenda Doc { get; set; }
        public List<LinhaAgenda> LinhasAg { get; set; }

        public DocumentoLinhaAgenda(DocumentoDeVenda doc, List<LinhaAgenda> linhas) 
        {
            this.Doc = doc;
            this.LinhasAg = linhas;
        }
    }
}
