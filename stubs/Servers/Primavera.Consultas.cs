// Stand-in for the Primavera web API's lookups and pending lines: history, requests already sent, document
// states, lines of pending and issued documents, receipt lines and posting notes, from the in-memory invoicing system.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Faturacao;
using Faturacao.ExternalServices.Domain;

namespace Servers
{
    public static partial class Primavera
    {
        static partial void RegistarConsultas(Servidor s)
        {
            s.Registar("POST", Docs + "Historico", p => { var filtro = p.Ler<DadosFiltro>(); return Com(p, f => f.Documentos.Where(d => Filtrar(f, d, filtro)).Select(d => Historico(f, d)).ToList()); });
            s.Registar("GET", Docs + "Agendas/Anoletivo/{ano}", p => Com(p, f => f.Documentos.Where(d => d.RefIdAgenda > 0 && d.AnoEconomico == p["ano"]).Select(d => Historico(f, d)).ToList()));
            s.Registar("POST", Docs + "verificar", p => Com(p, f => p.Ler<List<GuidPedidos>>().Where(g => g.Guid != null && f.Pedidos.ContainsKey(g.Guid))
                .Select(g => f.Documento(f.Pedidos[g.Guid]))
                .Select(d => new DocRequestInfo(d.DocGuid, d.IDdoc, d.TipoDocumento, d.Serie, d.Numero, d.TotalDocumento, "Documento " + d.DescricaoDoc + " criado", true)).ToList()));
            s.Registar("GET", Docs + "EstadoDocumentos", p => Com(p, f => Estados(f, f.Documentos)));
            s.Registar("POST", "api/Primavera/Documentosv4/EstadoDocumentos", p => { var ids = p.Ler<List<string>>(); return Com(p, f => Estados(f, f.Documentos.Where(d => ids.Contains(d.IDdoc)))); });
            s.Registar("GET", Docs + "Pendentes/LinhasDocPendentes", p => Com(p, f => Linhas(f, Pendentes(p, f, null))));
            s.Registar("GET", Docs + "Pendentes/LinhasDocPendentes/{nif}", p => Com(p, f => Linhas(f, Pendentes(p, f, p["nif"]))));
            s.Registar("GET", Docs + "LinhasDocumentos", p => Com(p, f => Linhas(f, f.Documentos.Where(d => NoPeriodo(p, d.DataDoc)))));
            s.Registar("POST", Docs + "LinhasDocumentos/idsdoc", p => { var ids = p.Ler<List<string>>(); return Com(p, f => Linhas(f, f.Documentos.Where(d => ids.Contains(d.IDdoc)))); });
            // Which documents each receipt of the period settled; as the route says, without the amounts.
            s.Registar("GET", Docs + "Recibos/LinhasSemValores", p => Com(p, f => f.Liquidacoes.Where(l => NoPeriodo(p, l.DataRecibo))
                .Select(l => new LinhasLiq { Entidade = l.Entidade, TipoDoc = l.TipoDoc, Serie = l.Serie, NumDoc = l.NumDoc, DataDoc = l.DataRecibo, id = l.IdRecibo, idCabLiq = l.IdRecibo,
                    IdHistorico = l.IdHistorico, TipoDocOrig = l.TipoDocOrig, SerieOrig = l.SerieOrig, NumDocOrig = l.NumDocOrig }).ToList()));
            s.Registar("GET", Docs + "GetNotasLancamento", p => Com(p, f => f.Documentos.Where(d => d.TipoDocumento == p.Cabecalhos["tipofac"] || d.TipoDocumento == p.Cabecalhos["tiporgc"])
                .Select(d => new ExtratoDocumentosContaCorrente(d.IDdoc, d.DataDoc, d.DataVencimento, DataLiquidacao(f, d), d.DescricaoDoc, d.TotalDocumento, d.ValorPendente, d.Cliente?.Nif,
                    d.Numero, d.TipoDocumento, d.Serie, d.Cliente?.Nome, d.ModoPag, "", 0, d.Anulado, Recebimentos(f, d), d.Cliente?.CodEntidade, d.Cliente?.NIFFaturacao)).ToList()));
        }

        /// <summary>
        /// The history filter: the entities (client code or NIF) unless ignored, the types and ids when given,
        /// the dates on the document's date or on its last settlement's.
        /// </summary>
        private static bool Filtrar(Faturador f, Documento d, DadosFiltro filtro)
        {
            if (!filtro.IgnorarLstEntidades && !(filtro.LstEntidades ?? new List<string>()).Any(e => e == d.Cliente?.CodEntidade || e == d.Cliente?.Nif))
                return false;
            if (filtro.TiposDoc != null && !filtro.TiposDoc.Contains(d.TipoDocumento))
                return false;
            if (filtro.LstIdsDoc != null && !filtro.LstIdsDoc.Contains(d.IDdoc))
                return false;
            if (filtro.TipoDataFiltrar == DadosFiltro.DataPesquisa.Nenhum)
                return true;
            var data = filtro.TipoDataFiltrar == DadosFiltro.DataPesquisa.DataDoc ? d.DataDoc : DataLiquidacao(f, d);
            return data.Date >= filtro.DataInicio.Date && data.Date <= filtro.DataFim.Date;
        }

        private static DocumentosHistorico Historico(Faturador f, Documento d)
        {
            double desconto = (d.LinhasDoc ?? new List<LinhasDocumento>()).Sum(l => l.Valor * l.Quantidade * l.Desconto / 100);
            return new DocumentosHistorico(d.IDdoc, d.IDdoc, d.Cliente?.CodEntidade, d.TipoDocumento, d.Numero, d.DataDoc, d.DataVencimento, DataLiquidacao(f, d), d.TotalDocumento,
                desconto, d.ModoPag, d.CondicoesPag, d.Serie, d.TotalIva, d.DataGravacao, d.DataGravacao, "", d.Anulado, d.Cliente?.Nome, d.ValorPendente, d.Cliente?.Nif, Modulo(f, d), d.CAE);
        }

        /// <summary>The module of the document's series: Vendas, Recibos or Pendentes.</summary>
        private static string Modulo(Faturador f, Documento d)
        {
            return f.Series.Where(x => x.TipoDoc == d.TipoDocumento && x.Serie == d.Serie).Select(x => x.Modulo).FirstOrDefault();
        }

        private static List<DateTime> Recebimentos(Faturador f, Documento d)
        {
            return f.Liquidacoes.Where(l => l.IdDoc == d.IDdoc).Select(l => l.DataRecibo).ToList();
        }

        private static DateTime DataLiquidacao(Faturador f, Documento d)
        {
            return Recebimentos(f, d).DefaultIfEmpty(DateTime.MinValue).Max();
        }

        /// <summary>The documents (not receipts) that are cancelled, or terminated: nothing left to pay.</summary>
        private static List<EstadoDocumento> Estados(Faturador f, IEnumerable<Documento> docs)
        {
            return docs.Where(d => Modulo(f, d) != "Recibos" && (d.Anulado || d.ValorPendente == 0))
                .Select(d => new EstadoDocumento(d.DescricaoDoc, d.IDdoc, d.Anulado ? "Anulado" : "Terminado", d.Anulado)).ToList();
        }

        /// <summary>The documents of the types in the headers tipofa, tipofac and tiporgc with an amount pending, of the NIF if given.</summary>
        private static IEnumerable<Documento> Pendentes(Pedido p, Faturador f, string nif)
        {
            var tipos = new[] { p.Cabecalhos["tipofa"], p.Cabecalhos["tipofac"], p.Cabecalhos["tiporgc"] };
            return f.Documentos.Where(d => tipos.Contains(d.TipoDocumento) && !d.Anulado && d.ValorPendente != 0 && (nif == null || d.Cliente?.Nif == nif));
        }

        /// <summary>Whether the date is within the headers datainicio and datafim (yyyyMMdd).</summary>
        private static bool NoPeriodo(Pedido p, DateTime data)
        {
            return data.Date >= DateTime.ParseExact(p.Cabecalhos["datainicio"], "yyyyMMdd", CultureInfo.InvariantCulture)
                && data.Date <= DateTime.ParseExact(p.Cabecalhos["datafim"], "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The lines of the documents, less comments, each with its total computed as when issued: quantity ×
        /// price, less the discount %, plus VAT unless the price includes it.
        /// </summary>
        private static List<LinhaPendentes> Linhas(Faturador f, IEnumerable<Documento> docs)
        {
            var linhas = new List<LinhaPendentes>();
            foreach (var d in docs)
            {
                int n = 0;
                foreach (var l in (d.LinhasDoc ?? new List<LinhasDocumento>()).Where(x => !x.LinhaComentario))
                {
                    double liquido = l.Valor * l.Quantidade * (1 - l.Desconto / 100);
                    double taxa = l.Iva / 100.0;
                    double total = l.IvaIncluido ? liquido : liquido * (1 + taxa);
                    linhas.Add(new LinhaPendentes(d.Cliente?.CodEntidade, d.Cliente?.Nif, d.IDdoc, d.TipoDocumento, d.Serie, d.Numero.ToString(), d.TotalDocumento, l.Descricao,
                        Math.Round(total, f.Tabelas.CasasDecimais, MidpointRounding.AwayFromZero), l.Referencia, l.Iva,
                        Math.Round(total - total / (1 + taxa), f.Tabelas.CasasDecimais, MidpointRounding.AwayFromZero), d.IDdoc + "/" + ++n));
                }
            }
            return linhas;
        }
    }
}
