// Stand-in for the Primavera web API's reports (api/Primavera/Mapasv2/...): the sales statistics, the sales and
// current-account documents issued and the settlement analysis as small PDFs, the revenue per product, the VAT
// map and the company's data, all from the in-memory invoicing system; and the creation of user fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Faturacao.ExternalServices.Domain;

namespace Servers
{
    public static partial class Primavera
    {
        private static void RegistarMapas(Servidor s)
        {
            const string Mapas = "api/Primavera/Mapasv2/";
            s.Registar("GET", Mapas + "Estatistica/{ano}", p => PdfMapa(p, f => EstatisticaVendas(p, f)));
            s.Registar("GET", Mapas + "DocumentosVenda/Emitidos/{ano}", p => PdfMapa(p, f =>
                ListaDoMapa("Documentos de venda emitidos de " + p.Query["di"] + " a " + p.Query["df"],
                    DoAnoDoCliente(p, f).Where(d => Modulo(f, d) == "Vendas" && (p.Query["ia"] == "True" || !d.Anulado)))));
            s.Registar("GET", Mapas + "AnaliseLiquidacoes/{ano}", p => PdfMapa(p, f => AnaliseLiquidacoes(p, f)));
            s.Registar("GET", Mapas + "DocumentosCC/Emitidos/{ano}", p => PdfMapa(p, f => ListaDoMapa("Documentos de conta corrente emitidos de " + p.Query["di"] + " a " + p.Query["df"], DocumentosCCDoMapa(p, f))));
            s.Registar("GET", Mapas + "Empresa", p => Com(p, f => f.Tabelas.Empresa.Nome));
            s.Registar("GET", Mapas + "Empresa/Dados", p => Com(p, f => f.Tabelas.Empresa));
            s.Registar("GET", Mapas + "Receitas", p => Com(p, f => EstatisticaReceitas(f, int.Parse(p.Cabecalhos["Ano"]), int.Parse(p.Cabecalhos["Mes"]))));
            s.Registar("GET", Mapas + "MapaIVA", p => Com(p, f => ListaMapaIva(f, DateTime.ParseExact(p.Cabecalhos["DataInicio"], "yyyyMMdd", CultureInfo.InvariantCulture),
                DateTime.ParseExact(p.Cabecalhos["DataFim"], "yyyyMMdd", CultureInfo.InvariantCulture))));
            s.Registar("POST", "api/Primavera/Configuracoes/CamposUtilizador/Criar", p => CriarCamposUtilizador(p));
        }

        /// <summary>The report's lines as a PDF, in the envelope as a list of bytes.</summary>
        private static Resposta PdfMapa(Pedido p, Func<Faturador, List<string>> linhas)
        {
            return Com(p, f => Pdf(linhas(f)).Select(b => (int)b).ToList());
        }

        /// <summary>The documents of the route's year, of the client NifCliente when given, within di–df (yyyy-MM-dd) when given.</summary>
        private static IEnumerable<Documento> DoAnoDoCliente(Pedido p, Faturador f)
        {
            string nif = p.Query["NifCliente"], di = p.Query["di"], df = p.Query["df"];
            // Dates written yyyy-MM-dd compare as text as they do as dates.
            return f.Documentos.Where(d => d.DataDoc.Year == int.Parse(p["ano"]) && (string.IsNullOrEmpty(nif) || d.Cliente?.Nif == nif)
                && (di == null || string.CompareOrdinal(d.DataDoc.ToString("yyyy-MM-dd"), di) >= 0 && string.CompareOrdinal(d.DataDoc.ToString("yyyy-MM-dd"), df) <= 0));
        }

        /// <summary>The receipts of type tiporec and the settlements of type tipoaul made when an invoice-receipt was issued, by date.</summary>
        private static IEnumerable<Documento> DocumentosCCDoMapa(Pedido p, Faturador f)
        {
            var aul = DoAnoDoCliente(p, f).Where(d => d.DocLiquidacao?.TipoDocumento == p.Query["tipoaul"]).Select(d => new Documento
            {
                TipoDocumento = d.DocLiquidacao.TipoDocumento, DescricaoDoc = d.DocLiquidacao.TipoDocumento + " " + d.DocLiquidacao.Serie + "/" + d.DocLiquidacao.Numero,
                DataDoc = d.DocLiquidacao.DataDoc, Cliente = d.Cliente, TotalDocumento = d.DocLiquidacao.TotalDocumento, Anulado = d.Anulado
            });
            return DoAnoDoCliente(p, f).Where(d => d.TipoDocumento == p.Query["tiporec"]).Concat(aul).OrderBy(d => d.DataDoc).ToList();
        }

        /// <summary>The title, one line per document (a cancelled one marked) and the total of each type, less the cancelled.</summary>
        private static List<string> ListaDoMapa(string titulo, IEnumerable<Documento> docs)
        {
            var linhas = new List<string> { titulo };
            linhas.AddRange(docs.Select(d => d.DescricaoDoc + " " + d.DataDoc.ToString("dd-MM-yyyy") + " " + d.Cliente?.Nome + " " + ValorMapa(d.TotalDocumento) + (d.Anulado ? " ANULADO" : "")));
            linhas.Add("Total " + string.Join(", ", docs.Where(d => !d.Anulado).GroupBy(d => d.TipoDocumento).Select(g => g.Key + " " + ValorMapa(g.Sum(d => d.TotalDocumento)))));
            return linhas;
        }

        /// <summary>
        /// Per month of mesinicial–mesfinal of the year, the invoices, invoice-receipts and credit notes (types
        /// tipoft, tipofr, tipoNC; cancelled ones only with ia) and the sales less the credit notes.
        /// </summary>
        private static List<string> EstatisticaVendas(Pedido p, Faturador f)
        {
            int ano = int.Parse(p["ano"]), inicio = int.Parse(p.Query["mesinicial"]), fim = int.Parse(p.Query["mesfinal"]);
            var tipos = new[] { p.Query["tipoft"], p.Query["tipofr"], p.Query["tipoNC"] };
            var linhas = new List<string> { "Estatística de vendas de " + ano + " (mapa " + p.Query["map"] + "), meses " + inicio + " a " + fim };
            for (int mes = inicio; mes <= fim; mes++)
            {
                var doMes = f.Documentos.Where(d => d.DataDoc.Year == ano && d.DataDoc.Month == mes && tipos.Contains(d.TipoDocumento) && (p.Query["ia"] == "True" || !d.Anulado)).ToList();
                if (doMes.Count == 0)
                    continue;
                var totais = tipos.Select(t => doMes.Where(d => d.TipoDocumento == t).Sum(d => d.TotalDocumento)).ToList();
                linhas.Add("Mês " + mes + ": " + string.Join(", ", tipos.Select((t, i) => t + " " + doMes.Count(d => d.TipoDocumento == t) + " doc. " + ValorMapa(totais[i])))
                    + ", vendas " + ValorMapa(totais[0] + totais[1] - totais[2]));
            }
            return linhas;
        }

        /// <summary>The debit documents of the year (of the client if given), not cancelled: total, settled and pending.</summary>
        private static List<string> AnaliseLiquidacoes(Pedido p, Faturador f)
        {
            var docs = DoAnoDoCliente(p, f).Where(d => NaturezaDebito(f, d) && !d.Anulado).ToList();
            var linhas = new List<string> { "Análise de liquidações de vendas de " + p["ano"] };
            linhas.AddRange(docs.Select(d => d.DescricaoDoc + " " + d.Cliente?.Nome + ": " + ValorMapa(d.TotalDocumento) + ", liquidado "
                + ValorMapa(d.TotalDocumento - d.ValorPendente) + ", pendente " + ValorMapa(d.ValorPendente)));
            linhas.Add("Total: " + ValorMapa(docs.Sum(d => d.TotalDocumento)) + ", liquidado " + ValorMapa(docs.Sum(d => d.TotalDocumento - d.ValorPendente))
                + ", pendente " + ValorMapa(docs.Sum(d => d.ValorPendente)));
            return linhas;
        }

        /// <summary>Whether the document's type has the debit nature (sales or current account).</summary>
        private static bool NaturezaDebito(Faturador f, Documento d)
        {
            return f.Tabelas.Naturezas.Concat(f.Tabelas.TiposDocumentoCC).Any(n => n.Documento == d.TipoDocumento && n.Natureza == "D");
        }

        /// <summary>
        /// Per product reference, what the debit documents of the month issued (not cancelled), and of it what
        /// was received and what is pending, each line sharing its document's settled part.
        /// </summary>
        private static List<EstatReceitas> EstatisticaReceitas(Faturador f, int ano, int mes)
        {
            var docs = f.Documentos.Where(d => d.DataDoc.Year == ano && d.DataDoc.Month == mes && NaturezaDebito(f, d) && !d.Anulado).ToList();
            return Linhas(f, docs).GroupBy(l => l.Referencia).Select(g =>
            {
                double original = g.Sum(l => l.TotalLinha);
                double pendente = g.Sum(l => l.ValorTotal == 0 ? 0 : l.TotalLinha * f.Documento(l.IdDoc).ValorPendente / l.ValorTotal);
                pendente = Math.Round(pendente, f.Tabelas.CasasDecimais, MidpointRounding.AwayFromZero);
                return new EstatReceitas(g.Key, g.First().Descricao, "", "", original, Math.Round(original - pendente, f.Tabelas.CasasDecimais, MidpointRounding.AwayFromZero), pendente);
            }).ToList();
        }

        /// <summary>Per document type and VAT rate, the incidence and the VAT of the sales documents of the period, not cancelled.</summary>
        private static List<MapaIva> ListaMapaIva(Faturador f, DateTime inicio, DateTime fim)
        {
            var docs = f.Documentos.Where(d => d.DataDoc.Date >= inicio && d.DataDoc.Date <= fim && Modulo(f, d) == "Vendas" && !d.Anulado);
            return Linhas(f, docs).GroupBy(l => new { l.TipoDoc, l.TaxaIva }).Select(g =>
            {
                double iva = Math.Round(g.Sum(l => l.ValorIva), f.Tabelas.CasasDecimais, MidpointRounding.AwayFromZero);
                double incidencia = Math.Round(g.Sum(l => l.TotalLinha) - iva, f.Tabelas.CasasDecimais, MidpointRounding.AwayFromZero);
                return new MapaIva(g.Key.TipoDoc, f.Tabelas.Naturezas.Where(n => n.Documento == g.Key.TipoDoc).Select(n => n.Descricao).FirstOrDefault(), incidencia,
                    f.Tabelas.CodigosIVA.Where(c => c.Taxa == g.Key.TaxaIva).Select(c => c.CodIva).FirstOrDefault(), g.Key.TaxaIva, 0, iva, 0, 0, 0, 0, 0, 0);
            }).ToList();
        }

        /// <summary>Creates the user fields posted that the table does not have yet, and answers those created.</summary>
        private static Resposta CriarCamposUtilizador(Pedido p)
        {
            var campos = p.Ler<List<CamposUtilizador>>();
            return Com(p, f =>
            {
                var criados = new List<CamposUtilizador>();
                foreach (var campo in campos.Where(c => !f.CamposUtilizador.Any(x => x.Tabela == c.Tabela && x.NomeCampo == c.NomeCampo)))
                {
                    f.CamposUtilizador.Add(campo);
                    criados.Add(campo);
                }
                return criados;
            });
        }

        private static string ValorMapa(double valor)
        {
            return valor.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
