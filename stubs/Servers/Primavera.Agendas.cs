// Stand-in for the Primavera web API's settlements of documents brought into the agendas: the receipts that
// settle the documents asked, each with all its lines, from the in-memory invoicing system.
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;

namespace Servers
{
    public static partial class Primavera
    {
        public static void RegistarAgendas(Servidor s)
        {
            s.Registar("POST", "api/Primavera/Documentosv4/Liquidacoes/documentos", p => { var ids = p.Ler<List<string>>(); return Com(p, f => Recibos(f, ids)); });
        }

        /// <summary>The receipts (not cancelled) that settle any of the documents, each with every line it settled.</summary>
        private static List<DocumentoRecibo> Recibos(Faturador f, List<string> ids)
        {
            return f.Liquidacoes.Where(l => ids.Contains(l.IdDoc)).Select(l => f.Documento(l.IdRecibo)).Distinct().Where(r => !r.Anulado)
                .Select(r => new DocumentoRecibo
                {
                    Recibo = new Liquidacao(r.Cliente?.Nome, r.Cliente?.Nif, r.IDdoc, r.Cliente?.CodEntidade, r.DataDoc, r.TipoDocumento, r.Serie, r.Numero, r.TotalDocumento,
                        r.DataGravacao, r.ModoPag, r.Obs, r.DataGravacao),
                    LinhaRecibo = f.Liquidacoes.Where(l => l.IdRecibo == r.IDdoc).ToList()
                }).ToList();
        }
    }
}
