// Stand-in for the Primavera web API's SAF-T export, the communication of series to the tax authority (AT),
// the treasury series, the annual income declaration, requisitions, the lines taken into credit notes and the
// check for sales being processed, over the in-memory invoicing system.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Faturacao.ExternalServices.Domain;

namespace Servers
{
    public static partial class Primavera
    {
        /// <summary>The credentials for the tax authority that each company (NIF) saved.</summary>
        private static readonly ConcurrentDictionary<string, Credenciais> credenciaisAT = new ConcurrentDictionary<string, Credenciais>();

        public static void RegistarSAFT(Servidor s)
        {
            const string DocsV4 = "api/Primavera/Documentosv4/";
            s.Registar("GET", Docs + "exp/saft", p => FicheiroSAFT(p, false));
            s.Registar("GET", Docs + "exp/saft/v2", p => FicheiroSAFT(p, false));
            s.Registar("GET", Docs + "exp/saftrecibos", p => FicheiroSAFT(p, true));
            s.Registar("GET", Docs + "exp/saftrecibos/v2", p => FicheiroSAFT(p, true));
            s.Registar("GET", Docs + "SAFT/DocumentoExportado/{IdDoc}", p => Com(p, f => f.ExportadosSAFT.Contains(p["IdDoc"])));
            // Treasury series: those of the type outside the sales module (receipts and current-account postings).
            s.Registar("GET", DocsV4 + "SeriesTesouraria/Lista/{tipoDoc}", p => Com(p, f => f.Series.Where(x => x.TipoDoc == p["tipoDoc"] && x.Modulo != "Vendas").ToList()));
            s.Registar("POST", DocsV4 + "credencial/comunicaoserie", p => { credenciaisAT[p.Utilizador] = p.Ler<Credenciais>(); return Resposta.Envelope("Credenciais gravadas"); });
            s.Registar("POST", DocsV4 + "comunicaoserie/gravar", p => ComunicarSeriesAT(p));
            s.Registar("POST", DocsV4 + "comunicaoserie/lista", p => SeriesComunicacaoAT(p));
            s.Registar("POST", DocsV4 + "DeclaracaoRendimentosAnual", p => { var filtro = p.Ler<DadosFiltro>(); return Com(p, f => Rendimentos(f, p.Utilizador, filtro)); });
            s.Registar("POST", DocsV4 + "requisicoes/lista", p => { var filtro = p.Ler<DadosFiltro>(); return Com(p, f => Requisicoes(f, filtro)); });
            s.Registar("POST", DocsV4 + "linhas/transformadas", p =>
            {
                var ids = p.Ler<List<string>>();
                var faturador = Faturador.De(p.Utilizador);
                lock (faturador.Bloqueio)
                {
                    // Refused when one of the documents does not exist.
                    var desconhecido = ids.FirstOrDefault(id => faturador.Documento(id) == null);
                    return desconhecido != null ? Resposta.Envelope(null, false, "O documento " + desconhecido + " não existe") : Resposta.Envelope(LinhasTransformadas(faturador, ids));
                }
            });
            // Sales are being processed while the invoicing system is busy issuing (its lock is taken): a bare bool.
            s.Registar("GET", DocsV4 + "Verificar/Vendas/emprocesso", p =>
            {
                var faturador = Faturador.De(p.Utilizador);
                bool livre = Monitor.TryEnter(faturador.Bloqueio);
                if (livre)
                    Monitor.Exit(faturador.Bloqueio);
                return Resposta.Json(!livre);
            });
        }

        /// <summary>
        /// A plain SAF-T-like file (not the official schema) of the period sdi–sdf (yyyyMMdd): the header and the
        /// sales documents issued in it, or with recibos its receipts with what each settled. The documents in
        /// the file are marked exported. Refused when the period has none.
        /// </summary>
        private static Resposta FicheiroSAFT(Pedido p, bool recibos)
        {
            var inicio = DateTime.ParseExact(p.Query["sdi"], "yyyyMMdd", CultureInfo.InvariantCulture);
            var fim = DateTime.ParseExact(p.Query["sdf"], "yyyyMMdd", CultureInfo.InvariantCulture);
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var docs = faturador.Documentos.Where(d => d.DataDoc.Date >= inicio && d.DataDoc.Date <= fim && Modulo(faturador, d) == (recibos ? "Recibos" : "Vendas")).ToList();
                if (docs.Count == 0)
                    return Resposta.Envelope(null, false, "Não existem documentos entre " + inicio.ToString("dd-MM-yyyy") + " e " + fim.ToString("dd-MM-yyyy"));
                XElement secao;
                if (recibos)
                    secao = new XElement("Payments", new XElement("NumberOfEntries", docs.Count), docs.Select(d => new XElement("Payment",
                        new XElement("PaymentRefNo", d.DescricaoDoc), new XElement("TransactionDate", d.DataDoc.ToString("yyyy-MM-dd")), new XElement("PaymentStatus", d.Anulado ? "A" : "N"),
                        new XElement("PaymentMechanism", d.ModoPag), new XElement("CustomerID", d.Cliente?.CodEntidade), new XElement("CustomerTaxID", d.Cliente?.Nif),
                        faturador.Liquidacoes.Where(l => l.IdRecibo == d.IDdoc).Select((l, i) => new XElement("Line", new XElement("LineNumber", i + 1),
                            new XElement("OriginatingON", l.TipoDocOrig + " " + l.SerieOrig + "/" + l.NumDocOrig), new XElement("SettlementAmount", ValorSAFT(l.ValorRecebido)))),
                        new XElement("GrossTotal", ValorSAFT(d.TotalDocumento)))));
                else
                    secao = new XElement("SalesInvoices", new XElement("NumberOfEntries", docs.Count), docs.Select(d => new XElement("Invoice",
                        new XElement("InvoiceNo", d.DescricaoDoc), new XElement("InvoiceDate", d.DataDoc.ToString("yyyy-MM-dd")), new XElement("InvoiceType", d.TipoDocumento),
                        new XElement("InvoiceStatus", d.Anulado ? "A" : "N"), new XElement("Hash", d.Assinatura), new XElement("CustomerID", d.Cliente?.CodEntidade),
                        new XElement("CustomerTaxID", d.Cliente?.Nif), Linhas(faturador, new[] { d }).Select((l, i) => new XElement("Line", new XElement("LineNumber", i + 1),
                            new XElement("ProductCode", l.Referencia), new XElement("ProductDescription", l.Descricao), new XElement("TaxPercentage", l.TaxaIva), new XElement("LineTotal", ValorSAFT(l.TotalLinha)))),
                        new XElement("TaxPayable", ValorSAFT(d.TotalIva)), new XElement("GrossTotal", ValorSAFT(d.TotalDocumento)))));
                var xml = new XDocument(new XDeclaration("1.0", "UTF-8", null), new XElement("AuditFile",
                    new XElement("Header", new XElement("TaxRegistrationNumber", p.Utilizador), new XElement("StartDate", inicio.ToString("yyyy-MM-dd")),
                        new XElement("EndDate", fim.ToString("yyyy-MM-dd")), new XElement("DateCreated", DateTime.Today.ToString("yyyy-MM-dd"))),
                    new XElement("SourceDocuments", secao)));
                docs.ForEach(d => faturador.ExportadosSAFT.Add(d.IDdoc));
                var bytes = Encoding.UTF8.GetBytes(xml.Declaration + Environment.NewLine + xml);
                return Resposta.Envelope(bytes.Select(b => (int)b).ToList(), true, "SAF-T com " + docs.Count + " documentos");
            }
        }

        private static string ValorSAFT(double valor)
        {
            return valor.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Communicates the series posted (type and code) to the AT with the company's saved credentials: each gets
        /// the validation code that the AT gives (here a new one) and the state Ativa; one already active keeps its
        /// code. Refused without credentials or when a series does not exist.
        /// </summary>
        private static Resposta ComunicarSeriesAT(Pedido p)
        {
            var lista = p.Ler<List<DocSerie>>();
            Credenciais credenciais;
            if (!credenciaisAT.TryGetValue(p.Utilizador, out credenciais))
                return Resposta.Envelope(null, false, "Não existem credenciais da AT gravadas para comunicar séries");
            var faturador = Faturador.De(p.Utilizador);
            lock (faturador.Bloqueio)
            {
                var series = lista.Select(d => faturador.Series.FirstOrDefault(x => x.TipoDoc == d.TipoDoc && x.Serie == d.Serie)).ToList();
                int i = series.IndexOf(null);
                if (i >= 0)
                    return Resposta.Envelope(null, false, "A série " + lista[i].Serie + " não existe para o tipo de documento " + lista[i].TipoDoc);
                foreach (var serie in series.Where(x => x.EstadoCom != SeriesDocs.EstadoComunicacao.Ativa))
                {
                    serie.CodigoAT = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
                    serie.EstadoCom = SeriesDocs.EstadoComunicacao.Ativa;
                    serie.RespostaComAT = "Série comunicada por " + credenciais.Username;
                }
                return Resposta.Envelope(series, true, series.Count + " séries comunicadas");
            }
        }

        /// <summary>The series valid within the headers datainicio and datafim (yyyyMMdd), with their state of communication.</summary>
        private static Resposta SeriesComunicacaoAT(Pedido p)
        {
            var inicio = DateTime.ParseExact(p.Cabecalhos["datainicio"], "yyyyMMdd", CultureInfo.InvariantCulture);
            var fim = DateTime.ParseExact(p.Cabecalhos["datafim"], "yyyyMMdd", CultureInfo.InvariantCulture);
            return Com(p, f => f.Series.Where(x => x.DataInicial.Date <= fim && x.DataFinal.Date >= inicio).ToList());
        }

        /// <summary>
        /// Per payer (the client of the documents settled), what the receipts dated within the filter's dates
        /// received: one line per document settled, and their total; of the filter's entities unless ignored.
        /// </summary>
        private static DeclaracaoRendimentos Rendimentos(Faturador f, string nif, DadosFiltro filtro)
        {
            var dados = f.Liquidacoes.Where(l => l.DataRecibo.Date >= filtro.DataInicio.Date && l.DataRecibo.Date <= filtro.DataFim.Date)
                .Select(l => new { Liquidacao = l, f.Documento(l.IdDoc).Cliente })
                .Where(x => filtro.IgnorarLstEntidades || (filtro.LstEntidades ?? new List<string>()).Any(e => e == x.Cliente?.CodEntidade || e == x.Cliente?.Nif))
                .GroupBy(x => x.Cliente?.Nif)
                .Select(g => new DeclaracaoRendimentos.Detalhe(g.First().Cliente?.Nome, g.First().Cliente?.CodEntidade, g.Key,
                    g.Select(x => new DeclaracaoRendimentos.LinhasDetalhes(f.Documento(x.Liquidacao.IdDoc).DescricaoDoc, (decimal)x.Liquidacao.ValorRecebido)).ToList()))
                .ToList();
            return new DeclaracaoRendimentos(new DadosEmpresa("", "", "", "", "", "", nif, 0, "", "", ""), dados);
        }

        /// <summary>The lines of the documents that match the filter (as the history's), each with its document.</summary>
        private static List<DocRequisicoes> Requisicoes(Faturador f, DadosFiltro filtro)
        {
            var docs = f.Documentos.Where(d => Filtrar(f, d, filtro)).ToList();
            return Linhas(f, docs).Select(l =>
            {
                var d = f.Documento(l.IdDoc);
                return new DocRequisicoes(d.IDdoc, d.Cliente?.CodEntidade, d.Cliente?.Nome, d.Cliente?.Nif, d.TipoDocumento, d.Serie, d.Numero, l.Referencia, l.Descricao,
                    d.DescricaoDoc, l.TotalLinha, d.TotalDocumento, d.DataDoc, l.IdLinha);
            }).ToList();
        }

        /// <summary>
        /// The lines of the documents that were taken into a credit note: a note's line that names the document
        /// (IDDoc) with the same reference. Each comes with the note's id, the total of its line there and whether
        /// the note stands (a note not cancelled is preferred).
        /// </summary>
        private static List<LinhaPendentes> LinhasTransformadas(Faturador f, List<string> ids)
        {
            var linhas = Linhas(f, f.Documentos.Where(d => ids.Contains(d.IDdoc)));
            foreach (var linha in linhas)
            {
                var nota = f.Documentos.Where(n => n.IDdoc != linha.IdDoc && (n.LinhasDoc ?? new List<LinhasDocumento>()).Any(l => l.IDDoc == linha.IdDoc && l.Referencia == linha.Referencia))
                    .OrderBy(n => n.Anulado).FirstOrDefault();
                if (nota == null)
                    continue;
                linha.TemNotaDeCreditoAssociada = true;
                linha.IdDocCabecalhoNC = nota.IDdoc;
                linha.CabecalhoNotaDeCreditoAtiva = !nota.Anulado;
                linha.TotalLinhaNotaDeCredito = Linhas(f, new[] { nota }).Where(l => l.Referencia == linha.Referencia).Sum(l => l.TotalLinha);
            }
            return linhas.Where(l => l.TemNotaDeCreditoAssociada).ToList();
        }
    }
}
