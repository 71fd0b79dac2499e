/*
 * Exercises the remote document services for seven separate companies, one NIF per test (509000051
 * to 509000057), so no test sees another test's documents. Each test takes the shared BaseDados of
 * the Escola collection and opens that company's V2 document service with its series through
 * BaseDados.ComSeries. It issues documents with bd.Emitir and reads them back through V2 or V3
 * calls. Those calls cover the SAF-T export and its exported marks, series communication, the
 * annual income declaration, requisition lines, credited lines and the in-progress check. The Doc
 * and Receber helpers fix quantity, VAT and receipt series, so every expected total can be worked
 * out by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>
    /// SAF-T, series communicated to the tax authority, income declaration, requisitions, lines taken into credit
    /// notes and the check for sales being processed, through the Primavera routes of the invoicing stand-in.
    /// </summary>
    [Collection("Escola")]
    public class SAFTRemotoTests
    {
        /// <summary>
        /// Shared fixture that xUnit passes to every class of the Escola collection. It gives
        /// access by NIF and issues documents.
        /// </summary>
        private readonly BaseDados bd;
        /// <summary>
        /// Fixed clients used by several tests. Their codes C001 and C002 are what the SAF-T
        /// CustomerID, the requisition filter and the declaration's Entidade are checked against.
        /// </summary>
        private static readonly DadosCliente Ana = new DadosCliente { Nif = "245879641", Nome = "Ana Silva", CodEntidade = "C001" };
        private static readonly DadosCliente Rui = new DadosCliente { Nif = "298765432", Nome = "Rui Costa", CodEntidade = "C002" };

        public SAFTRemotoTests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>A document of the client with one line per value: quantity 2, VAT 23% included.</summary>
        private static Documento Doc(string tipo, DadosCliente cliente, DateTime data, params double[] valores)
        {
            // With quantity 2 every line total is twice its value, VAT included: values 100 and
            // 20.5 give lines of 200 and 41 and a document of 241. Product codes follow the
            // value's index (P0, P1 and so on), and a line removed later does not renumber the
            // others.
            return new Documento
            {
                TipoDocumento = tipo, Serie = "2026", DataDoc = data, Cliente = cliente,
                LinhasDoc = valores.Select((v, i) => new LinhasDocumento("P" + i, tipo + " linha " + i, v, 23, 0, 2, true, v)).ToList()
            };
        }

        private static SeriesDocs Serie(string tipo, string serie, int ano)
        {
            // A series of the type valid from 1 January to 31 December of the given year, so a
            // 2027 series stays out of 2026 listings.
            return new SeriesDocs(tipo, tipo, tipo, serie, new DateTime(ano, 1, 1), new DateTime(ano, 12, 31), "Série " + serie, "");
        }


        private static Documento Receber(WsFaturacaoDocumentosV2 docs, Documento doc, DateTime data)
        {
            string msg;
            // Settles the document in receipt series R26, type RE, payment mode NUM, on the given
            // date. The service's message becomes the failure text when no receipt comes back.
            // When the document's ValorPagar is set, only that amount is settled, as the
            // declaration test shows.
            var recibo = docs.CriaRecibo(new List<Documento> { doc }, "NUM", "R26", "RE", out msg, "", data, "ana", "");
            Assert.True(recibo != null, msg);
            return recibo;
        }

        [Fact]
        public void SAFTDosDocumentosERecibosDoPeriodoMarcadosExportados()
        {
            // Company 509000051 appears only in this test, so the October period holds exactly the
            // documents issued below.
            var docs = BaseDados.ComSeries(bd.Acesso("509000051"));
            var fa = bd.Emitir(docs, Doc("FA", Ana, new DateTime(2026, 10, 1), 100, 20.5));
            var fr = bd.Emitir(docs, Doc("FR", Rui, new DateTime(2026, 10, 15), 30));
            // Dated November, outside the exported period, so it must be neither in the file nor
            // marked as exported.
            var novembro = bd.Emitir(docs, Doc("FA", Rui, new DateTime(2026, 11, 3), 50));
            var re = Receber(docs, fa, new DateTime(2026, 10, 20));
            DateTime inicio = new DateTime(2026, 10, 1), fim = new DateTime(2026, 10, 31);
            string msg, nome;

            // False exports the sales documents, named SAFT plus the NIF and the period as
            // yyyyMMdd-yyyyMMdd. Gross totals: FA is 2 × 100 + 2 × 20.5 = 241 and FR is 2 × 30 =
            // 60.
            var saft = XDocument.Load(new MemoryStream(docs.CriarSAFT(inicio, fim, 0, out msg, out nome, false)));
            Assert.Equal("SAFT509000051_20261001-20261031.xml", nome);
            Assert.Equal("509000051", saft.Descendants("TaxRegistrationNumber").Single().Value);
            Assert.Equal(new[] { "FA 2026/1 C001 241.00", "FR 2026/1 C002 60.00" },
                saft.Descendants("Invoice").Select(x => x.Element("InvoiceNo").Value + " " + x.Element("CustomerID").Value + " " + x.Element("GrossTotal").Value));
            Assert.Equal(new[] { "P0 200.00", "P1 41.00" }, saft.Descendants("Invoice").First().Elements("Line").Select(x => x.Element("ProductCode").Value + " " + x.Element("LineTotal").Value));

            // True exports the receipts of the same period under the SAFT_RECIBOS prefix. The one
            // receipt settles all 241 of FA 2026/1.
            var recibos = XDocument.Load(new MemoryStream(docs.CriarSAFT(inicio, fim, 0, out msg, out nome, true)));
            Assert.Equal("SAFT_RECIBOS509000051_20261001-20261031.xml", nome);
            Assert.Equal("RE R26/1 liquida FA 2026/1 241.00", string.Join(" ", recibos.Descendants("Payment").Select(x => x.Element("PaymentRefNo").Value + " liquida "
                + x.Element("Line").Element("OriginatingON").Value + " " + x.Element("Line").Element("SettlementAmount").Value)));

            // Both exports mark what they contained: the two invoices and the receipt are flagged,
            // and the November invoice is not.
            Assert.Equal(new[] { true, true, true, false }, new[] { fa, fr, re, novembro }.Select(d => docs.DocumentoExportadoSAFT(d.IDdoc).Dados));
        }

        [Fact]
        public void SAFTDeUmPeriodoSemDocumentosNaoDaFicheiro()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000052"));
            bd.Emitir(docs, Doc("FA", Ana, new DateTime(2026, 10, 1), 100));
            string msg, nome;

            // September holds nothing for this company because its one invoice is dated October.
            // No bytes come back, and the message gives the period as dd-MM-yyyy.
            Assert.Null(docs.CriarSAFT(new DateTime(2026, 9, 1), new DateTime(2026, 9, 30), 0, out msg, out nome, false));
            Assert.Equal("Não existem documentos entre 01-09-2026 e 30-09-2026", msg);
        }

        [Fact]
        public void SeriesComunicadasAATETesouraria()
        {
            var acesso = bd.Acesso("509000053");
            var docs = BaseDados.ComSeries(acesso);
            string msg;
            // A second RE series, valid only in 2027, shows that treasury series are listed
            // whatever their year while the 2026 communication listing leaves it out.
            docs.GravaSerieDocumentoRecibo(out msg, Serie("RE", "R27", 2027));
            var v3 = new WsFaturacaoDocumentosV3(acesso);
            var aComunicar = new List<DocSerie> { new DocSerie { TipoDoc = "FA", Serie = "2026" }, new DocSerie { TipoDoc = "RE", Serie = "R26" } };

            // Communication is refused until AT credentials are saved for the company.
            var semCredenciais = v3.ComunicarSeries(aComunicar);
            Assert.False(semCredenciais.Success);
            Assert.Equal("Não existem credenciais da AT gravadas para comunicar séries", semCredenciais.Message);
            Assert.True(v3.SaveCredenciasComunicacaoSerie(new Credenciais("509000053/1", "segredo")).Success);
            var comunicadas = v3.ComunicarSeries(aComunicar);
            Assert.True(comunicadas.Success, comunicadas.Message);
            // Each series sent back carries a code from the AT of eight uppercase hexadecimal
            // digits.
            Assert.All(comunicadas.Dados, s => Assert.Matches("^[0-9A-F]{8}$", s.CodigoAT));

            // The series valid in 2026 with their state; the codes given by the AT stay with them.
            var de2026 = v3.GetComunicacaoSeries(new DateTime(2026, 1, 1), new DateTime(2026, 12, 31)).Dados;
            // Only FA 2026 and RE R26 were sent, so only they show as active and the company's
            // other series stay not communicated. R27 is absent because it is valid only in 2027.
            Assert.Equal(new[] { "FA 2026 Ativa", "FR 2026 Não comunicada", "NC 2026 Não comunicada", "FAC C26 Não comunicada", "RGC C26 Não comunicada",
                "DI C26 Não comunicada", "DIC C26 Não comunicada", "RE R26 Ativa", "RAD R26 Não comunicada" }, de2026.Select(s => s.TipoDoc + " " + s.Serie + " " + s.GetDescricaoEstadoComunicacao()));
            // The stored codes match those returned by the communication, in the same order.
            Assert.Equal(comunicadas.Dados.Select(s => s.CodigoAT), de2026.Where(s => s.CodigoAT != null).Select(s => s.CodigoAT));

            // RE lists both receipt series regardless of year, and FA, a sales type, has no
            // treasury series.
            Assert.Equal(new[] { "R26", "R27" }, v3.GetSeriesTesouraria("RE").Dados.Select(s => s.Serie));
            Assert.Empty(v3.GetSeriesTesouraria("FA").Dados);
        }

        [Fact]
        public void DeclaracaoAnualDoRecebidoPorPagador()
        {
            var acesso = bd.Acesso("509000054");
            var docs = BaseDados.ComSeries(acesso);
            var fa1 = bd.Emitir(docs, Doc("FA", Ana, new DateTime(2026, 2, 1), 100));
            var fa2 = bd.Emitir(docs, Doc("FA", Rui, new DateTime(2026, 3, 1), 30));
            var fa3 = bd.Emitir(docs, Doc("FA", Rui, new DateTime(2026, 12, 1), 50));
            // The first receipt settles only 80 of the 200 owed. With ValorPagar cleared, the
            // second settles the remaining 120.
            fa1.ValorPagar = 80;
            Receber(docs, fa1, new DateTime(2026, 3, 10));
            fa1.ValorPagar = null;
            Receber(docs, fa1, new DateTime(2026, 6, 1));
            Receber(docs, fa2, new DateTime(2026, 4, 2));
            // Invoice of December 2026 received in January 2027. The expected declaration leaves
            // these 100 out, although the filter searches by document date.
            Receber(docs, fa3, new DateTime(2027, 1, 5));
            var v3 = new WsFaturacaoDocumentosV3(acesso);

            var declaracao = v3.GetDeclaracaoRendimentosAnual(new DadosFiltro(new List<string>(), new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), true, null, null, DadosFiltro.DataPesquisa.DataDoc));
            Assert.True(declaracao.Success, declaracao.Message);
            Assert.Equal("509000054", declaracao.Dados.Empresa.Contribuinte);
            // Grouped by payer NIF: Ana has 80 + 120 = 200 from two receipts of one invoice, and
            // Rui has 60 from fa2 alone. Each line is described by the invoice it paid.
            Assert.Equal(new[] { "245879641 Ana Silva 200: 80 + 120", "298765432 Rui Costa 60: 60" },
                declaracao.Dados.Dados.Select(d => d.NIF + " " + d.Nome + " " + d.Total + ": " + string.Join(" + ", d.Linhas.Select(l => l.Valor))));
            Assert.Equal("FA 2026/1", declaracao.Dados.Dados[0].Linhas[0].Descricao);
            // A non-empty entity list restricts the declaration to those client codes, here only
            // Rui's C002.
            var deRui = v3.GetDeclaracaoRendimentosAnual(new DadosFiltro(new List<string> { "C002" }, new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), false, null, null, DadosFiltro.DataPesquisa.DataDoc));
            Assert.Equal("C002", deRui.Dados.Dados.Single().Entidade);
        }

        [Fact]
        public void RequisicoesSaoAsLinhasDosDocumentosDoFiltro()
        {
            var acesso = bd.Acesso("509000055");
            var docs = BaseDados.ComSeries(acesso);
            var fa = bd.Emitir(docs, Doc("FA", Ana, new DateTime(2026, 10, 1), 100, 20.5));
            bd.Emitir(docs, Doc("FA", Rui, new DateTime(2026, 10, 2), 30));
            bd.Emitir(docs, Doc("FR", Ana, new DateTime(2026, 10, 3), 10));
            bd.Emitir(docs, Doc("FA", Ana, new DateTime(2026, 12, 1), 40));

            // Filter is client C001, October, type FA. Rui's invoice, Ana's FR and Ana's December
            // invoice fall out, leaving the lines of fa.
            var requisicoes = new WsFaturacaoDocumentosV3(acesso).GetRequisicoes(new DadosFiltro(new List<string> { "C001" }, new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), false,
                new List<string> { "FA" }, null, DadosFiltro.DataPesquisa.DataDoc));
            Assert.True(requisicoes.Success, requisicoes.Message);
            // One row per document line, each carrying its line total and the document total: 200
            // and 41 of 241.
            Assert.Equal(new[] { "FA 2026/1 P0 200 de 241 Ana Silva", "FA 2026/1 P1 41 de 241 Ana Silva" },
                requisicoes.Dados.Select(r => r.NomeDoc + " " + r.Artigo + " " + r.TotalLinha + " de " + r.TotalDoc + " " + r.Nome));
            Assert.All(requisicoes.Dados, r => Assert.Equal(fa.IDdoc, r.IdDoc));
            // The name built for a log line holds the line id, which GetIdLinhaFromNomeLOG reads
            // back unchanged.
            Assert.Equal(requisicoes.Dados[1].IdLinha, DocRequisicoes.GetIdLinhaFromNomeLOG(requisicoes.Dados[1].GetNomeParaLinhaLOG()));
        }

        [Fact]
        public void LinhasTransformadasEmNotaDeCredito()
        {
            var acesso = bd.Acesso("509000056");
            var docs = BaseDados.ComSeries(acesso);
            // Lines of 200, 40 and 30, each value doubled by quantity 2.
            var fa = bd.Emitir(docs, Doc("FA", Ana, new DateTime(2026, 10, 1), 100, 20, 15));
            var fa2 = bd.Emitir(docs, Doc("FA", Ana, new DateTime(2026, 10, 1), 60));
            var nc = Doc("NC", Ana, new DateTime(2026, 10, 10), 10, 0, 5);
            // Removing the zero line keeps the codes P0 and P2. The credit note then covers P0
            // with 20 and P2 with 10, leaving P1 of fa uncredited.
            nc.LinhasDoc.RemoveAt(1);
            // Pointing every credit line at fa ties the credit to that invoice's lines.
            nc.LinhasDoc.ForEach(l => l.IDDoc = fa.IDdoc);
            nc = bd.Emitir(docs, nc);
            var v3 = new WsFaturacaoDocumentosV3(acesso);

            var linhas = v3.GetLinhasForamTranformadas(new List<string> { fa.IDdoc, fa2.IDdoc });
            Assert.True(linhas.Success, linhas.Message);
            // Only credited lines come back. fa2 has none and P1 of fa has none, so there are two
            // rows.
            Assert.Equal(new[] { "P0 200 creditada 20", "P2 30 creditada 10" }, linhas.Dados.Select(l => l.Referencia + " " + l.TotalLinha + " creditada " + l.TotalLinhaNotaDeCredito));
            Assert.All(linhas.Dados, l => Assert.True(l.TemNotaDeCreditoAssociada && l.CabecalhoNotaDeCreditoAtiva && l.IdDocCabecalhoNC == nc.IDdoc && l.IdDoc == fa.IDdoc));
            // Over 1000 ids go in parts of 1000: an unknown document in the first part fails the whole list.
            var recusadas = v3.GetLinhasForamTranformadas(Enumerable.Repeat(fa2.IDdoc, 999).Concat(new[] { "FA-0", fa.IDdoc }).ToList());
            // 999 copies of fa2 plus FA-0 fill the first part. The whole call fails with a message
            // naming the unknown id, even though fa itself is in the list.
            Assert.Equal("False O documento FA-0 não existe", recusadas.Success + " " + recusadas.Message);
            string msg;
            // After the credit note is cancelled, any line still reported shows its credit note
            // header as inactive.
            Assert.True(docs.AnulaDoc(nc.IDdoc, out msg), msg);
            Assert.All(v3.GetLinhasForamTranformadas(new List<string> { fa.IDdoc }).Dados, l => Assert.False(l.CabecalhoNotaDeCreditoAtiva));
        }

        [Fact]
        public void VendasEmProcessamentoEnquantoOFaturadorEmite()
        {
            var acesso = bd.Acesso("509000057");
            var docs = BaseDados.ComSeries(acesso);
            bd.Emitir(docs, Doc("FA", Ana, new DateTime(2026, 10, 1), 100));
            var v3 = new WsFaturacaoDocumentosV3(acesso);
            string msg = null;

            // With no issuing under way the check returns false and sets the message, passed in as
            // null, to an empty string.
            Assert.False(v3.VerificarSeEstaAProcessarDocumentosVenda(ref msg));
            Assert.Equal("", msg);
            // While this thread holds the lock object of company 509000057's invoicer, the check
            // reports sales documents as being processed.
            lock (Servers.Faturador.De("509000057").Bloqueio)
                Assert.True(v3.VerificarSeEstaAProcessarDocumentosVenda(ref msg));
        }
    }
}
