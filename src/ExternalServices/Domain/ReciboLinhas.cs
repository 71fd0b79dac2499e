/*
 * Groups one DocumentoDeLiquidacao with its LinhaDocumentoDeLiquidacao lines. The constructor
 * stores the list reference as given, so later changes to that list show through.
 */
using Faturacao.DBASE.Models.Documentos;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ReciboLinhas
    {
        public DocumentoDeLiquidacao Recibo { get; set; }
        public List<LinhaDocumentoDeLiquidacao> Linhas { get; set; }

        public ReciboLinhas(DocumentoDeLiquidacao Recibo, List<LinhaDocumentoDeLiquidacao> Linhas)
        {
            this.Recibo = Recibo;
            this.Linhas = Linhas;
        }
    }
}
