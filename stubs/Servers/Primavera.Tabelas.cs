// Stand-in for the Primavera web API of the invoicing system: the routes of its configuration tables (VAT
// codes, payment modes, bank accounts, CAE, countries, reversal reasons, rounding, current-account document
// types and the nature of each document type), and the date of the last document of each series.
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;

namespace Servers
{
    public static partial class Primavera
    {
        static partial void RegistarTabelas(Servidor s)
        {
            const string DocsV4 = "api/Primavera/Documentosv4/";
            s.Registar("POST", Docs + "DataUtltimodocumentoPorSerie", p => UltimasDatas(p));
            s.Registar("POST", Docs + "DataUtltimodocumentoPorSerie/{tipo}", p => UltimasDatas(p));
            s.Registar("GET", Docs + "CAE", p => Com(p, f => f.Tabelas.CAE));
            s.Registar("GET", Docs + "ModosPagamento", p => Com(p, f => f.Tabelas.ModosPagamento));
            s.Registar("GET", Docs + "codigosIVA", p => Com(p, f => f.Tabelas.CodigosIVA));
            s.Registar("GET", Docs + "ContasBancarias", p => Com(p, f => f.Tabelas.ContasBancarias));
            s.Registar("GET", Docs + "TipoDocNatureza", p => Com(p, f => f.Tabelas.Naturezas.Concat(f.Tabelas.TiposDocumentoCC).ToList()));
            s.Registar("GET", DocsV4 + "paises", p => Com(p, f => f.Tabelas.Paises));
            s.Registar("GET", DocsV4 + "Vendas/motivosEstorno", p => Com(p, f => f.Tabelas.MotivosEstorno));
            s.Registar("GET", DocsV4 + "moeda/arredondamento", p => Com(p, f => f.Tabelas.CasasDecimais));
            s.Registar("POST", DocsV4 + "movimentos/gravaModoPagamento", p => GravarModoPagamento(p));
            s.Registar("POST", DocsV4 + "editar/tiposDocumentoCC", p => GravarTipoDocCC(p));
            s.Registar("GET", DocsV4 + "tiposDocumentoCC/listaTipos", p => Com(p, f => f.Tabelas.TiposDocumentoCC.ToDictionary(t => t.Documento, t => t.Descricao)));
            s.Registar("GET", DocsV4 + "tiposDocumentoCC/getTipo/{tipo}", p => TipoDocCC(p));
        }

        /// <summary>
        /// For each series posted, the date (yyyy-MM-dd) of its last document issued, or "" when it has none.
        /// The type is the route's suffix, else the one posted with the series.
        /// </summary>
        private static Resposta UltimasDatas(Pedido p)
        {
            var series = p.Ler<List<DocSerie>>();
            return Com(p, f => series.Select(d =>
            {
                string tipo = p.Parametros.ContainsKey("tipo") ? p["tipo"] : d.TipoDoc;
                var ultimo = f.Documentos.Where(x => x.TipoDocumento == tipo && x.Serie == d.Serie).OrderBy(x => x.DataDoc).LastOrDefault();
                return new DataUltimoDocumento { TipoDoc = tipo, Serie = d.Serie, Data = ultimo == null ? "" : ultimo.DataDoc.ToString("yyyy-MM-dd") };
            }).ToList());
        }

        /// <summary>Changes the payment mode of the same code, or adds it with the next external id.</summary>
        private static Resposta GravarModoPagamento(Pedido p)
        {
            var modo = p.Ler<ModosPagamento>();
            if (string.IsNullOrEmpty(modo.CodMov))
                return Resposta.Envelope(null, false, "Modo de pagamento sem código");
            return Com(p, f =>
            {
                var lista = f.Tabelas.ModosPagamento;
                int i = lista.FindIndex(m => m.CodMov == modo.CodMov);
                if (string.IsNullOrEmpty(modo.IdExterno))
                    modo.IdExterno = i >= 0 ? lista[i].IdExterno : (lista.Select(m => { int n; int.TryParse(m.IdExterno, out n); return n; }).DefaultIfEmpty(0).Max() + 1).ToString();
                if (i >= 0)
                    lista[i] = modo;
                else
                    lista.Add(modo);
                return modo;
            });
        }

        /// <summary>Changes the current-account document type of the same code, or adds it.</summary>
        private static Resposta GravarTipoDocCC(Pedido p)
        {
            var tipo = p.Ler<TipoDocNatureza>();
            if (string.IsNullOrEmpty(tipo.Documento))
                return Resposta.Envelope(null, false, "Tipo de documento sem código");
            return Com(p, f =>
            {
                var lista = f.Tabelas.TiposDocumentoCC;
                int i = lista.FindIndex(t => t.Documento == tipo.Documento);
                if (i >= 0)
                    lista[i] = tipo;
                else
                    lista.Add(tipo);
                return tipo;
            });
        }

        private static Resposta TipoDocCC(Pedido p)
        {
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var tipo = faturador.Tabelas.TiposDocumentoCC.FirstOrDefault(t => t.Documento == p["tipo"]);
                return tipo == null ? Resposta.Envelope(null, false, "O tipo de documento " + p["tipo"] + " não existe") : Resposta.Envelope(tipo);
            }
        }
    }
}
