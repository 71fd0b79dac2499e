// Stand-in for the Primavera web API's invoices pending for late-payment fines
// (api/Primavera/Documentosv2/PendentesParaMultas): the invoices (FA) of the in-memory invoicing system with an
// amount still pending, each with its lines less the fine lines (product PR0006) and its due date as dd-MM-yyyy.
using System.Linq;

namespace Servers
{
    public static partial class Primavera
    {
        private static void RegistarMultas(Servidor s)
        {
            s.Registar("GET", Docs + "PendentesParaMultas", p => Com(p, f => PendentesClientes(f, f.Documentos.Where(d => d.TipoDocumento == "FA"), true)
                .Select(d => { d.LinhasPendentes.RemoveAll(l => l.Referencia == "PR0006"); return d; }).ToList()));
        }
    }
}
