/*
 * Read-only queries over the local document tables. One gives the ids of the documents marked
 * uncollectable. Another finds a document's agenda by looking in sales, then pending, then
 * receipts. The last maps each source document to the receipt lines that settle it, joining the
 * lines to their receipt headers.
 */
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.DBASE.Services.Documentos
{
    public partial class DocumentosGeralService
    {
        /// <summary>
        /// The external ids of the documents marked uncollectable.
        /// </summary>
        public HashSet<string> GetIdsDocsIncobraveis()
        {
            // Duplicate ids collapse into one entry of the set.
            return new HashSet<string>(Get<DocumentoIncobravel>().Select(x => x.ExternalIDdoc));
        }

        /// <summary>
        /// The agenda of the sales document, receipt or pending document with this external id;
        /// 0 when it is in none.
        /// </summary>
        public int GetIdAgendaDoDocumento(string idDoc)
        {
            // Lookup order matters: a document found among sales returns that agenda even if the
            // pending or receipt tables also have it.
            var venda = new DocumentosVendaService().GetDocumento(idDoc);
            if (venda != null)
                return venda.IdAgenda;
            var pendente = new DocumentosPendentesCCService().GetDocumento(idDoc);
            if (pendente != null)
                return pendente.IdAgenda;
            var recibo = new DocumentosLiquidacaoService().GetDocumento(idDoc);
            return recibo == null ? 0 : recibo.IdAgenda;
        }

        /// <summary>
        /// Source document id -> the receipt lines that settle it, from the local receipts.
        /// </summary>
        public Dictionary<string, List<LinhasLiquidacao>> GetDcIdDocsRecibos()
        {
            // Every receipt line is used, with no filter.
            return GetDcIdDocsRecibos(Get<LinhaDocumentoDeLiquidacao>());
        }

        public Dictionary<string, List<LinhasLiquidacao>> GetDcIdDocsRecibos(List<string> idsDocs)
        {
            // Only lines whose source document is in idsDocs are joined.
            return GetDcIdDocsRecibos(Get<LinhaDocumentoDeLiquidacao>(x => idsDocs.Contains(x.IdDocOrig)));
        }

        private Dictionary<string, List<LinhasLiquidacao>> GetDcIdDocsRecibos(List<LinhaDocumentoDeLiquidacao> linhas)
        {
            // All receipt headers are loaded, whatever lines are passed. Grouping by ID keeps the
            // first header of any duplicate, so ToDictionary cannot throw.
            var recibos = Get<DocumentoDeLiquidacao>().GroupBy(x => x.ID).ToDictionary(x => x.Key, x => x.First());
            var dic = new Dictionary<string, List<LinhasLiquidacao>>();
            // Lines whose receipt header is not found are skipped.
            foreach (var linha in linhas.Where(x => recibos.ContainsKey(x.DocumentoDeLiquidacaoID)))
            {
                var rec = recibos[linha.DocumentoDeLiquidacaoID];
                if (!dic.ContainsKey(linha.IdDocOrig))
                    dic.Add(linha.IdDocOrig, new List<LinhasLiquidacao>());
                // ExternalIDRecibo fills two constructor arguments. A missing document date
                // becomes DateTime.MinValue, and a missing external modification date falls back
                // to CreatedOn.
                dic[linha.IdDocOrig].Add(new LinhasLiquidacao(linha.ExternalID, linha.ExternalIDRecibo, linha.ExternalIDRecibo, rec.CodEntidade, rec.TipoDoc, rec.Serie, rec.NumDoc,
                    rec.DataDoc ?? System.DateTime.MinValue, rec.Valor, linha.ValorRecebido, linha.ValorPendente, linha.TipoDocOrig, linha.SerieOrig, linha.NumDocOrig, linha.IdDocOrig,
                    rec.ModifiedOnExternal ?? rec.CreatedOn));
            }
            // A document with no matching lines has no key, so callers must check ContainsKey.
            return dic;
        }
    }
}
