// Stand-in for the SIGE web API's clients, documents, receipts, series, prints, SAF-T export, history, pending
// amounts and settlements (FaturacaoAPI/Clientes/... and FaturacaoAPI/Documentos/...), over the in-memory
// invoicing system. SIGE names everything by number: a document, client or series is its place in the system's
// list (1, 2, ...), a payment mode its IdExterno.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;

namespace Servers
{
    public static partial class Sige
    {
        static partial void RegistarDocumentos(Servidor s)
        {
            const string Docs = Api + "Documentos/";
            s.Registar("GET", Api + "Clientes/GetClientes", p => Com(p, f => f.Clientes.Where(c => string.IsNullOrEmpty(p.Query["value"])
                || new[] { c.CodEntidade, c.Nif, c.NIFFaturacao }.Contains(p.Query["value"])).Select(c => SigeCliente(f, c)).ToList()));
            s.Registar("POST", Api + "Clientes/SaveUtilizador", p => { var lista = p.Ler<List<DadosCliente.SIGE>>(); return Com(p, f => lista.Select(c => SigeGravarCliente(f, c)).Where(e => e != null).ToList()); });
            s.Registar("POST", Docs + "GetDocumentosPorPagarClientes", p => { var ids = p.Ler<List<long>>(); return Com(p, f => f.Documentos.Where(d => !d.Anulado && d.ValorPendente != 0 && !SigeCredito(f, d)
                && (ids == null || ids.Any(id => SigeItem(f.Clientes, id)?.CodEntidade == d.Cliente?.CodEntidade))).Select(d => SigeHistorico(f, d)).ToList()); });
            s.Registar("POST", Docs + "DocToPDF", p => SigeImprimir(p));
            s.Registar("POST", Docs + "CriarDocumento", p => SigeCriarDocumento(p));
            s.Registar("POST", Docs + "CriarRecibo", p => SigeCriarRecibo(p));
            s.Registar("POST", Docs + "GerarSAFT", p => SigeGerarSAFT(p));
            s.Registar("GET", Docs + "SAFT/{inicio}/{fim}", p => SigeFicheiroSAFT(p));
            s.Registar("POST", Docs + "GetDCGuidIdDocumentoRecuperacao", p => { var guids = p.Ler<List<string>>(); return Com(p, f => guids.Where(g => g != null && f.Pedidos.ContainsKey(g))
                .ToDictionary(g => g, g => SigeId(f, f.Documento(f.Pedidos[g])))); });
            s.Registar("POST", Docs + "CancelarDocumento", p => SigeCancelar(p));
            s.Registar("GET", Docs + "GetSeries", p => Com(p, f => f.Series.Where(x => ((int)SigeTipo(x)).ToString() == p.Query["TipoDocumento"])
                .Select(x => new SeriesDocs.SIGEsimplificado(f.Series.IndexOf(x) + 1, x.DescricaoSerie, x.Serie, "", x.DataInicial, x.DataFinal, x.TipoDoc, null)).ToList()));
            s.Registar("GET", Docs + "GetIDSerieBySiglaCodigoTipo", p => Com(p, f => f.Series.Where(x => x.Serie == p.Query["sigla"] && x.TipoDoc == p.Query["codigoDocumento"]
                && ((int)SigeTipo(x)).ToString() == p.Query["tipoDocumento"]).Select(x => (long?)f.Series.IndexOf(x) + 1).FirstOrDefault()));
            s.Registar("POST", Docs + "GetDetalhes", p => { var ids = p.Ler<List<long>>(); return Com(p, f => ids.Select(id => SigeItem(f.Documentos, id)).Where(d => d != null).SelectMany(d => SigeLinhas(f, d)).ToList()); });
            s.Registar("POST", Docs + "GetDocumentosPorPagarDocumentos", p => { var ids = p.Ler<List<long>>(); return Com(p, f => ids.Select(id => SigeItem(f.Documentos, id)).Where(d => d != null).Select(d => SigeHistorico(f, d)).ToList()); });
            s.Registar("POST", Docs + "GetHistoricoDocumentos", p => { var filtro = p.Ler<DadosFiltro.SIGE>(); return Com(p, f => f.Documentos.Where(d => SigeFiltrar(f, d, filtro)).Select(d => SigeHistorico(f, d)).ToList()); });
            s.Registar("POST", Docs + "SaveSerie", p => { var serie = p.Ler<SeriesDocs.SIGEcompleto>(); return Com(p, f => SigeGravarSerie(f, serie)); });
            s.Registar("POST", Docs + "GetDetalhesRecibo", p => { var ids = p.Ler<List<long>>(); return Com(p, f => SigeLiquidacoes(f, l => ids == null || ids.Contains(SigeId(f, f.Documento(l.IdRecibo))))); });
            s.Registar("POST", Docs + "GetDetalhesReciboByDocumento", p => { var ids = p.Ler<List<long>>(); return Com(p, f => SigeLiquidacoes(f, l => ids.Contains(SigeId(f, f.Documento(l.IdDoc))))); });
        }

        /// <summary>The item numbered id (1, 2, ...) in the list, or null.</summary>
        private static T SigeItem<T>(List<T> lista, long id) where T : class
        {
            return id > 0 && id <= lista.Count ? lista[(int)id - 1] : null;
        }

        private static long SigeId(Faturador f, Documento d)
        {
            return f.Documentos.IndexOf(d) + 1;
        }

        /// <summary>Runs f on the caller's invoicing system, which answers itself (a value or a refusal).</summary>
        private static Resposta SigeNoFaturador(Pedido p, Func<Faturador, Resposta> f)
        {
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
                return f(faturador);
        }

        private static DadosCliente.SIGE SigeCliente(Faturador f, DadosCliente c)
        {
            return new DadosCliente.SIGE(f.Clientes.IndexOf(c) + 1, c.CodEntidade, c.Nome, c.Morada, c.NIFFaturacao, c.Telefone, c.Email, c.CodPostal, c.Localidade, c.Country, "", null);
        }

        /// <summary>Saves the client under its code, in the place of the one of that code; gives the error, or null.</summary>
        private static string SigeGravarCliente(Faturador f, DadosCliente.SIGE sige)
        {
            if (string.IsNullOrEmpty(sige.Codigo))
                return "O cliente " + sige.Nome + " não tem código";
            var cliente = sige.ToDadosCliente();
            int i = f.Clientes.FindIndex(c => c.CodEntidade == cliente.CodEntidade);
            if (i < 0)
                f.Clientes.Add(cliente);
            else
                f.Clientes[i] = cliente;
            return null;
        }

        /// <summary>The SIGE type of the series: that of its document type, else an internal document.</summary>
        private static SeriesDocs.SIGE.TiposDoc SigeTipo(SeriesDocs serie)
        {
            SeriesDocs.SIGE.TiposDoc tipo;
            return SeriesDocs.GetTipoDocGalmelio_SIGE().TryGetValue(serie.TipoDoc, out tipo) ? tipo : SeriesDocs.SIGE.TiposDoc.DocumentoInterno;
        }

        /// <summary>Creates the series of the type and acronym, or changes it in its place; answers its number.</summary>
        private static long SigeGravarSerie(Faturador f, SeriesDocs.SIGEcompleto sige)
        {
            var t = sige.TiposDocumento;
            string modulo = t == SeriesDocs.SIGE.TiposDoc.Recibo || t == SeriesDocs.SIGE.TiposDoc.Reciboadiantamento ? "Recibos"
                : t == SeriesDocs.SIGE.TiposDoc.Factura_a_Cliente || t == SeriesDocs.SIGE.TiposDoc.FacturaSimplificada || t == SeriesDocs.SIGE.TiposDoc.Nota_de_Credito
                || t == SeriesDocs.SIGE.TiposDoc.Nota_de_Debito ? "Vendas" : "Pendentes";
            var serie = new SeriesDocs(sige.CodigoDocumento, sige.Nome, sige.Nome, sige.Sigla, sige.DataInicio ?? DateTime.MinValue, sige.DataFim ?? DateTime.MaxValue, sige.Nome, "")
                { Inativa = !sige.Activa, Modulo = modulo };
            int i = f.Series.FindIndex(x => x.TipoDoc == serie.TipoDoc && x.Serie == serie.Serie);
            if (i < 0)
                f.Series.Add(serie);
            else
                f.Series[i] = serie;
            return f.Series.IndexOf(serie) + 1;
        }

        /// <summary>Whether the document's type is a credit (receipts, credit notes...) in the system's tables.</summary>
        private static bool SigeCredito(Faturador f, Documento d)
        {
            return f.Tabelas.Naturezas.Concat(f.Tabelas.TiposDocumentoCC).Any(n => n.Documento == d.TipoDocumento && n.Natureza == "C");
        }

        private static DocumentosHistorico.SIGE SigeHistorico(Faturador f, Documento d)
        {
            var modo = f.Tabelas.ModosPagamento.FirstOrDefault(m => m.CodMov == d.ModoPag);
            return new DocumentosHistorico.SIGE
            {
                DocumentoID = SigeId(f, d), DescricaoDocumento = d.DescricaoDoc, CodigoTerceiro = d.Cliente?.CodEntidade, CodigoTipoDocumento = d.TipoDocumento, Num = d.Numero,
                Data = d.DataDoc, DataVencimento = d.DataVencimento == DateTime.MinValue ? (DateTime?)null : d.DataVencimento, Total = d.TotalDocumento, SiglaSerie = d.Serie,
                UPD = d.DataGravacao, DataCriacao = d.DataGravacao, Anulado = d.Anulado, NomeTerceiro = d.Cliente?.Nome, NIF = d.Cliente?.NIFFaturacao, CAE = d.CAE,
                ValorPorPagar = d.ValorPendente, ModoPagamento = d.ModoPag, refModoPagamento = modo == null ? (long?)null : modo.IdExterno.TryLong()
            };
        }

        /// <summary>The history filter: each criterion given (clients by code or NIF, dates of the document, types, numbers).</summary>
        private static bool SigeFiltrar(Faturador f, Documento d, DadosFiltro.SIGE filtro)
        {
            return (filtro.LstClientes == null || filtro.LstClientes.Any(c => c == d.Cliente?.CodEntidade || c == d.Cliente?.NIFFaturacao))
                && (filtro.DataInicio == null || d.DataDoc.Date >= filtro.DataInicio.Value.Date) && (filtro.DataFim == null || d.DataDoc.Date <= filtro.DataFim.Value.Date)
                && (filtro.TiposDoc == null || filtro.TiposDoc.Contains(d.TipoDocumento)) && (filtro.LstIdsDoc == null || filtro.LstIdsDoc.Contains(SigeId(f, d)));
        }

        /// <summary>The document's lines less comments, numbered document × 1000 + n, their totals as when issued.</summary>
        private static IEnumerable<LinhaPendentes.SIGE> SigeLinhas(Faturador f, Documento d)
        {
            long id = SigeId(f, d);
            return d.LinhasDoc.Where(l => !l.LinhaComentario).Select((l, n) =>
            {
                double liquido = l.Valor * l.Quantidade * (1 - l.Desconto / 100);
                double total = l.IvaIncluido ? liquido : liquido * (1 + l.Iva / 100.0);
                double iva = total - total / (1 + l.Iva / 100.0);
                return new LinhaPendentes.SIGE(id * 1000 + n + 1, l.Descricao, Math.Round(total, 2, MidpointRounding.AwayFromZero), id, l.Referencia, l.Iva, Math.Round(iva, 2, MidpointRounding.AwayFromZero));
            });
        }

        /// <summary>What the receipts settled, of the settlements that pass: each numbered receipt × 1000 + n.</summary>
        private static List<LinhasLiquidacao.SIGE> SigeLiquidacoes(Faturador f, Func<LinhasLiquidacao, bool> filtro)
        {
            return f.Liquidacoes.Where(filtro).Select(l => new LinhasLiquidacao.SIGE
            {
                DocumentoReciboID = SigeId(f, f.Documento(l.IdRecibo)) * 1000 + f.Liquidacoes.Where(x => x.IdRecibo == l.IdRecibo).ToList().IndexOf(l) + 1,
                refRecibo = SigeId(f, f.Documento(l.IdRecibo)), Valor = l.ValorRecebido, CodigoTipoDocumentoOrigem = l.TipoDocOrig, SiglaSerieOrigem = l.SerieOrig,
                NumOrigem = l.NumDocOrig, refDocumento = SigeId(f, f.Documento(l.IdDoc))
            }).ToList();
        }

        /// <summary>
        /// Issues the document in the series and to the client posted: its product lines, or its one line of value;
        /// a credit note's lines name its source document. What its treasury lines received is paid.
        /// </summary>
        private static Resposta SigeCriarDocumento(Pedido p)
        {
            var sige = p.Ler<Documento.SIGE>();
            return SigeNoFaturador(p, f =>
            {
                var serie = SigeItem(f.Series, sige.refSerie);
                var cliente = SigeItem(f.Clientes, sige.ClienteId ?? 0);
                var origem = sige.refDocumento.HasValue ? SigeItem(f.Documentos, sige.refDocumento.Value) : null;
                if (serie == null || cliente == null || sige.refDocumento.HasValue && origem == null)
                    return Erro(serie == null ? "Série inexistente" : cliente == null ? "Cliente inexistente" : "Documento de origem inexistente");
                var linhas = (sige.ProdutoList ?? new List<Documento.SIGE.Linhas>()).Select(l => new LinhasDocumento(l.Codigo, l.Descricao, l.Price, (int)l.TaxaIva, l.TaxaDesconto,
                    (float)l.Quantity, l.IvaIncluido, l.Price) { IDDoc = origem?.IDdoc ?? "" }).ToList();
                if (sige.LinhaValor != null)
                    linhas.Add(new LinhasDocumento("", sige.LinhaValor.Descricao, sige.LinhaValor.Valor, 0, 0, 1, true, sige.LinhaValor.Valor));
                var tesouraria = sige.LinhasTesouraria ?? new List<Faturacao.ExternalServices.Domain.SIGE.LinhaTesouraria>();
                var doc = new Documento(cliente, linhas)
                {
                    TipoDocumento = serie.TipoDoc, Serie = serie.Serie, DataDoc = sige.DataDoc, DataVencimento = sige.DataVencimento ?? sige.DataDoc, Obs = sige.Obs,
                    DocGuid = sige.GuidRecuperacao, NumDocOriginal = origem?.DescricaoDoc ?? "",
                    ModoPag = tesouraria.Select(t => f.Tabelas.ModosPagamento.FirstOrDefault(m => m.IdExterno == t.refModoPagamento.ToString())?.CodMov).FirstOrDefault()
                };
                string erro;
                var emitido = f.Emitir(doc, out erro);
                if (emitido == null)
                    return Erro(erro);
                emitido.ValorPendente = Math.Round(emitido.TotalDocumento - tesouraria.Sum(t => (double)t.Valor), 2, MidpointRounding.AwayFromZero);
                return Ok(SigeEmitido(f, sige, emitido), "Documento " + emitido.DescricaoDoc + " criado");
            });
        }

        /// <summary>The document posted with what the system gave it: number, dates and total.</summary>
        private static Documento.SIGE SigeEmitido(Faturador f, Documento.SIGE sige, Documento emitido)
        {
            sige.DocumentoID = SigeId(f, emitido);
            sige.Numero = emitido.Numero;
            sige.DataDoc = emitido.DataDoc;
            sige.DataCriacao = emitido.DataGravacao;
            sige.Total = emitido.TotalDocumento;
            return sige;
        }

        /// <summary>Issues a receipt in the series posted that settles each document of its lines by the line's value.</summary>
        private static Resposta SigeCriarRecibo(Pedido p)
        {
            var sige = p.Ler<Documento.SIGE>();
            return SigeNoFaturador(p, f =>
            {
                var serie = SigeItem(f.Series, sige.refSerie);
                var docs = (sige.LinhasCC ?? new List<Faturacao.ExternalServices.Domain.SIGE.LinhaCC>())
                    .Select(l => new Documento { IDdoc = SigeItem(f.Documentos, l.DocumentoID)?.IDdoc, ValorPagar = l.Valor }).ToList();
                if (serie == null || docs.Count == 0)
                    return Erro(serie == null ? "Série inexistente" : "O recibo não liquida nenhum documento");
                var modo = (sige.LinhasTesouraria ?? new List<Faturacao.ExternalServices.Domain.SIGE.LinhaTesouraria>())
                    .Select(t => f.Tabelas.ModosPagamento.FirstOrDefault(m => m.IdExterno == t.refModoPagamento.ToString())?.CodMov).FirstOrDefault();
                string erro;
                var recibo = f.Liquidar(docs, serie.TipoDoc, serie.Serie, modo, sige.DataDoc, out erro);
                if (recibo == null)
                    return Erro(erro);
                recibo.Obs = sige.Obs;
                return Ok(SigeEmitido(f, sige, recibo), "Recibo " + recibo.DescricaoDoc + " criado");
            });
        }

        /// <summary>Cancels the document, refused while receipts settle it; a receipt gives back what it settled.</summary>
        private static Resposta SigeCancelar(Pedido p)
        {
            long id = p.Ler<Dictionary<string, long>>()["Id"];
            return SigeNoFaturador(p, f =>
            {
                var doc = SigeItem(f.Documentos, id);
                if (doc == null || f.Liquidacoes.Any(l => l.IdDoc == doc.IDdoc) || !f.Anular(doc.IDdoc))
                    return Erro("Documento inexistente, já anulado ou com recibos");
                return Ok(new Documento.SIGE { DocumentoID = id, Numero = doc.Numero, DataDoc = doc.DataDoc, DataCriacao = doc.DataGravacao, Total = doc.TotalDocumento },
                    "Documento " + doc.DescricaoDoc + " anulado");
            });
        }

        /// <summary>The document ?ID= as a one-page PDF: its name, client, totals, the copy (Via) and the bank accounts posted.</summary>
        private static Resposta SigeImprimir(Pedido p)
        {
            var pedido = Newtonsoft.Json.Linq.JObject.Parse(p.Corpo);
            var linhas = SigeNoFaturador(p, f =>
            {
                var doc = SigeItem(f.Documentos, p.Query["ID"].TryLong());
                if (doc == null)
                    return null;
                var texto = new List<string> { doc.DescricaoDoc, doc.Cliente?.Nome + " " + doc.Cliente?.NIFFaturacao,
                    "Total: " + doc.TotalDocumento.ToString("0.00", CultureInfo.InvariantCulture), "Pendente: " + doc.ValorPendente.ToString("0.00", CultureInfo.InvariantCulture),
                    new[] { "Original", "Duplicado", "Triplicado", "Quadruplicado" }[Math.Max(0, Math.Min(3, pedido.Value<int>("Via") - 1))] };
                if (doc.Anulado)
                    texto.Add("ANULADO");
                texto.AddRange(pedido["Lstcontas"].Select(c => c.Value<string>("Banco") + " " + c.Value<string>("Iban")));
                return Resposta.Bytes(Primavera.Pdf(texto), "application/pdf");
            });
            return linhas ?? Resposta.SoEstado(404);
        }

        private static List<Documento> SigeVendas(Faturador f, DateTime inicio, DateTime fim)
        {
            return f.Documentos.Where(d => d.DataDoc.Date >= inicio.Date && d.DataDoc.Date <= fim.Date && f.Series.Any(x => x.TipoDoc == d.TipoDocumento && x.Serie == d.Serie && x.Modulo == "Vendas")).ToList();
        }

        /// <summary>Answers the address of the SAF-T of the period's sales documents on this server, refused when there are none.</summary>
        private static Resposta SigeGerarSAFT(Pedido p)
        {
            var pedido = p.Ler<Dictionary<string, object>>();
            DateTime inicio = (DateTime)pedido["DataIni"], fim = (DateTime)pedido["DataFim"];
            return SigeNoFaturador(p, f => SigeVendas(f, inicio, fim).Count == 0
                ? Erro("Não existem documentos entre " + inicio.ToString("dd-MM-yyyy") + " e " + fim.ToString("dd-MM-yyyy"))
                : Ok("http://" + p.Cabecalhos["Host"] + "/" + Api + "Documentos/SAFT/" + inicio.ToString("yyyyMMdd") + "/" + fim.ToString("yyyyMMdd"), "SAF-T gerado"));
        }

        /// <summary>A plain SAF-T-like XML (not the official schema) of the sales documents of the period; they are marked exported.</summary>
        private static Resposta SigeFicheiroSAFT(Pedido p)
        {
            var inicio = DateTime.ParseExact(p["inicio"], "yyyyMMdd", CultureInfo.InvariantCulture);
            var fim = DateTime.ParseExact(p["fim"], "yyyyMMdd", CultureInfo.InvariantCulture);
            return SigeNoFaturador(p, f =>
            {
                var docs = SigeVendas(f, inicio, fim);
                docs.ForEach(d => f.ExportadosSAFT.Add(d.IDdoc));
                var xml = new XDocument(new XDeclaration("1.0", "UTF-8", null), new XElement("AuditFile",
                    new XElement("Header", new XElement("TaxRegistrationNumber", p.Utilizador), new XElement("CompanyName", f.Tabelas.Empresa.Nome),
                        new XElement("StartDate", inicio.ToString("yyyy-MM-dd")), new XElement("EndDate", fim.ToString("yyyy-MM-dd"))),
                    new XElement("SourceDocuments", new XElement("SalesInvoices", new XElement("NumberOfEntries", docs.Count), docs.Select(d => new XElement("Invoice",
                        new XElement("InvoiceNo", d.DescricaoDoc), new XElement("InvoiceDate", d.DataDoc.ToString("yyyy-MM-dd")), new XElement("InvoiceType", d.TipoDocumento),
                        new XElement("InvoiceStatus", d.Anulado ? "A" : "N"), new XElement("CustomerID", d.Cliente?.CodEntidade), new XElement("CustomerTaxID", d.Cliente?.NIFFaturacao),
                        new XElement("GrossTotal", d.TotalDocumento.ToString("0.00", CultureInfo.InvariantCulture))))))));
                return Resposta.Bytes(Encoding.UTF8.GetBytes(xml.Declaration + Environment.NewLine + xml), "application/xml");
            });
        }
    }
}
