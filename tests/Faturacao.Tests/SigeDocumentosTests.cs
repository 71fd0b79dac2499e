/*
 * Exercises document issuing, receipts, printing, lookups, settlements, SAF-T export and series
 * for company 5417187526, whose data persists across all tests of this class. ComSeries saves the
 * company's series on every call and returns its V2 document service. Cliente saves a client only
 * when a lookup by NIF finds none. Doc builds documents with quantity 1, so line totals equal the
 * values passed. Tests issue through bd.Emitir or V2 calls and read back through V2, V3 and
 * FaturacaoService. They filter by their own client codes and series because other tests'
 * documents live in the same company.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.ExternalServices.WebServiceFaturacao.Clientes;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>
    /// Documents, receipts, prints, lookups, settlements, SAF-T and series of the school that invoices through SIGE
    /// (NIF 5417187526), against the SIGE routes of the invoicing stand-in. The school's system is shared by every
    /// SIGE test: each uses its own clients (21820xxxx) and series (SD...).
    /// </summary>
    [Collection("Escola")]
    public class SigeDocumentosTests
    {
        /// <summary>
        /// Shared fixture that gives the access for the NIF, the connection and Emitir.
        /// </summary>
        private readonly BaseDados bd;

        public SigeDocumentosTests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>The client of that NIF (its code too), saved in SIGE when it is not there yet.</summary>
        private static DadosCliente Cliente(AcessoServico acesso, string nif, string nome)
        {
            // The lookup comes first, so a run against data that already holds the client reuses
            // it instead of saving it twice.
            var clientes = WsGerais.GetService<IClientes>(acesso);
            string msg;
            var cliente = new DadosCliente { CodEntidade = nif, Nif = nif, NIFFaturacao = nif, Nome = nome };
            if (clientes.GetCliente(nif, out msg) == null)
                Assert.NotNull(clientes.GuardarCliente(cliente, out msg));
            // A new object with the NIF as code is returned whether or not the client was just
            // saved.
            return new DadosCliente { CodEntidade = nif, Nif = nif, NIFFaturacao = nif, Nome = nome };
        }

        /// <summary>A document of the client with one line per value, quantity 1, VAT 23% included.</summary>
        private static Documento Doc(string tipo, string serie, DadosCliente cliente, DateTime data, params double[] valores)
        {
            return new Documento
            {
                TipoDocumento = tipo, Serie = serie, DataDoc = data, Cliente = cliente, ModoPag = "NUM",
                LinhasDoc = valores.Select((v, i) => new LinhasDocumento("P" + i, "Propina " + i, v, 23, 0, 1, true, v)).ToList()
            };
        }

        /// <summary>The SIGE services of the school with the series SD25 (FA, NC), SDR25 (RE) and SDA25 (RAD).</summary>
        private WsFaturacaoDocumentosV2 ComSeries(out AcessoServico acesso)
        {
            acesso = bd.Acesso("5417187526");
            var docs = new WsFaturacaoDocumentosV2(acesso);
            string msg;
            DateTime inicio = new DateTime(2025, 1, 1), fim = new DateTime(2025, 12, 31);
            // Runs on every call. Saving an existing series keeps its external id, as
            // SeriesGravadasEListadas checks, so each test can start here.
            foreach (var tipo in new[] { "FA", "NC" })
                Assert.NotNull(docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs(tipo, tipo, tipo, "SD25", inicio, fim, "Série SD25", "")));
            Assert.NotNull(docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RE", "RE", "Recibo", "SDR25", inicio, fim, "Recibos SDR25", "")));
            Assert.NotNull(docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RAD", "RAD", "Adiantamento", "SDA25", inicio, fim, "Adiantamentos SDA25", "")));
            return docs;
        }

        [Fact]
        public void DocumentosRecibosEAnulacoes()
        {
            AcessoServico acesso;
            var docs = ComSeries(out acesso);
            string msg;
            // The client must not exist yet, so this test expects data in which 218200001 was
            // never saved.
            Assert.Null(WsGerais.GetService<IClientes>(acesso).GetCliente("218200001", out msg));
            var ana = Cliente(acesso, "218200001", "Ana Sousa");

            var fa1 = bd.Emitir(docs, Doc("FA", "SD25", ana, new DateTime(2025, 10, 1), 100, 20.5));
            var fa2 = bd.Emitir(docs, Doc("FA", "SD25", ana, new DateTime(2025, 10, 2), 30));
            // Consecutive invoices in SD25 take consecutive numbers.
            Assert.Equal(fa1.Numero + 1, fa2.Numero);
            Assert.Equal(new[] { 120.5, 30 }, new[] { fa1.TotalDocumento, fa2.TotalDocumento });
            var nc = Doc("NC", "SD25", ana, new DateTime(2025, 10, 3), 20.5);
            // A credit note whose line refers to no invoice is refused with this message. Pointing
            // its line at fa1 lets it through with the same 20.5.
            var semFatura = docs.CriaDocumento(nc, bd.Cnn, "ana");
            Assert.False(semFatura.Success);
            Assert.Equal("A nota de crédito precisa de ter referência a uma fatura", semFatura.Message);
            nc.LinhasDoc[0].IDDoc = fa1.IDdoc;
            Assert.Equal(20.5, bd.Emitir(docs, nc).TotalDocumento);

            // A posting in a series not there yet creates it; a treasury document is paid by its own treasury line.
            var di = docs.CriaPendente(Doc("DI", "SDI25", ana, new DateTime(2025, 10, 4), 45), out msg);
            Assert.True(di != null, msg);
            Assert.Equal(new[] { 1, 2 }, new[] { di.Numero, docs.CriaPendente(Doc("DI", "SDI25", ana, new DateTime(2025, 10, 5), 5), out msg).Numero });
            var rad = docs.CriaDocumentoTesouraria(Doc("RAD", "SDA25", ana, new DateTime(2025, 10, 6), 60), out msg);
            Assert.True(rad != null, msg);
            // The DI stays pending for its full 45. The RAD is settled by its own treasury line,
            // so nothing is pending on it.
            Assert.Equal(new[] { 45.0, 0 }, docs.ValorPendente(new List<string> { di.IDdoc, rad.IDdoc }, true, out msg).Select(x => x.Pendente));

            // A receipt settles both invoices; cancelled, it gives back what it settled. A settled invoice is cancelled once.
            var re = docs.CriaRecibo(new List<Documento> { fa1, fa2 }, "NUM", "SDR25", "RE", out msg, "", new DateTime(2025, 10, 10), "ana", "");
            Assert.True(re != null, msg);
            Assert.Equal(150.5, re.TotalDocumento);
            Assert.Equal(new[] { 0.0, 0 }, docs.ValorPendente(new List<string> { fa1.IDdoc, fa2.IDdoc }, true, out msg).Select(x => x.Pendente));
            // Cancelling the receipt restores each invoice's full amount as pending: 120.5 and 30.
            Assert.True(docs.AnularRecibo(new DocumentoLiquidacao { IDdoc = re.IDdoc }, out msg), msg);
            Assert.Equal(new[] { 120.5, 30 }, docs.ValorPendente(new List<string> { fa1.IDdoc, fa2.IDdoc }, true, out msg).Select(x => x.Pendente));
            // With its receipt cancelled fa2 can be cancelled. A second try fails with the message
            // that covers missing, cancelled or settled documents.
            Assert.True(docs.AnulaDoc(fa2.IDdoc, out msg), msg);
            Assert.False(docs.AnulaDoc(fa2.IDdoc, out msg));
            Assert.Equal("Documento inexistente, já anulado ou com recibos", msg);
        }

        [Fact]
        public void DocumentosEReciboImpressos()
        {
            AcessoServico acesso;
            var docs = ComSeries(out acesso);
            var rui = Cliente(acesso, "218200002", "Rui Sousa");
            var fa1 = bd.Emitir(docs, Doc("FA", "SD25", rui, new DateTime(2025, 9, 1), 40));
            var fa2 = bd.Emitir(docs, Doc("FA", "SD25", rui, new DateTime(2025, 9, 2), 70, 5));
            string msg = "";
            var re = docs.CriaRecibo(new List<Documento> { fa1 }, "NUM", "SDR25", "RE", out msg, "", new DateTime(2025, 9, 3), "ana", "");

            // The PDF bytes are read as ASCII, so text drawn in it can be matched as literal
            // strings in parentheses. fa2 totals 70 + 5 = 75.00, and this print is marked
            // Duplicado.
            var pdf = Encoding.ASCII.GetString(docs.ImprimirDocumentos(fa2.IDdoc, "FA", false, true, "", bd.Cnn, 2, 0, ref msg));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("(FA SD25/" + fa2.Numero + ")", pdf);
            Assert.Contains("(Total: 75.00)", pdf);
            Assert.Contains("(Duplicado)", pdf);
            // The receipt print carries its type, series and number.
            Assert.Contains("(RE SDR25/" + re.Numero + ")", Encoding.ASCII.GetString(docs.ImprimirRecibo(re.IDdoc, false, true)));
            // A list of two documents prints two pages, counted by opening the bytes with
            // PdfSharp.
            var lista = docs.ImprimirListaDocumentosVenda(new List<Documento> { fa1, fa2 }, 1, false, true, "", bd.Cnn, 0);
            using (var leitor = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(lista), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Equal(2, leitor.PageCount);
            Assert.Contains("(FA SD25/" + fa1.Numero + ")", Encoding.ASCII.GetString(lista));
            // fa1 was fully settled by the receipt, so its pending amount prints as 0.00.
            Assert.Contains("(Pendente: 0.00)", Encoding.ASCII.GetString(lista));
        }

        [Fact]
        public void HistoricoPendentesELiquidacoes()
        {
            AcessoServico acesso;
            var docs = ComSeries(out acesso);
            var v3 = new WsFaturacaoDocumentosV3(acesso);
            var eva = Cliente(acesso, "218200003", "Eva Sousa");
            var fa1 = Doc("FA", "SD25", eva, new DateTime(2025, 10, 1), 100, 20.5);
            // Request guids let VerificarPedidos map each request to the document it produced.
            fa1.DocGuid = "sd-guid-1";
            fa1 = bd.Emitir(docs, fa1);
            var fa2 = Doc("FA", "SD25", eva, new DateTime(2025, 11, 3), 50);
            fa2.DocGuid = "sd-guid-2";
            fa2 = bd.Emitir(docs, fa2);
            string msg = "";
            var re = docs.CriaRecibo(new List<Documento> { fa1 }, "NUM", "SDR25", "RE", out msg, "", new DateTime(2025, 11, 5), "ana", "");

            // History and the requests that produced a document.
            var historico = docs.GetDocumentosHistorico(ref msg, new DadosFiltro(new List<string> { "218200003" }, false, new List<string> { "FA" }, null));
            Assert.Equal(new[] { fa1.IDdoc, fa2.IDdoc }, historico.Select(x => x.Iddoc));
            Assert.Equal(170.5, historico.Sum(x => x.ValorTotal));
            Assert.Equal(new[] { 0.0, 50 }, historico.Select(x => x.ValorPendente));
            Assert.Equal(new[] { 0.0, 50 }, docs.GetExtratoDocumentosContaCorrente("218200003", new DateTime(2025, 1, 1), new DateTime(2025, 12, 31), out msg)
                .Where(x => x.TipoDoc == "FA").OrderBy(x => x.Numero).Select(x => x.Pendente));
            // The unknown guid sd-perdido yields no entry. Values are formatted with the invariant
            // culture, so 120.5 keeps its point.
            var pedidos = docs.VerificarPedidos(new List<GuidPedidos> { new GuidPedidos("2025", "sd-guid-1"), new GuidPedidos("2025", "sd-guid-2"), new GuidPedidos("2025", "sd-perdido") }, false);
            Assert.Equal(new[] { "sd-guid-1 " + fa1.IDdoc + " 120.5", "sd-guid-2 " + fa2.IDdoc + " 50" },
                pedidos.Select(x => x.LinhaAgGuid + " " + x.IDdoc + " " + x.Valor.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            // Lines by ids and by dates, pending amounts, and the invoices a late fee can be charged on.
            Assert.Equal(new[] { 100, 20.5 }, docs.GetLinhasDocumentos(new List<string> { fa1.IDdoc }).Dados.Select(x => x.TotalLinha));
            Assert.Equal("Propina 0", docs.GetLinhasDocumentos(new DateTime(2025, 11, 3), new DateTime(2025, 11, 3), out msg).Single(x => x.IdDoc == fa2.IDdoc).Descricao);
            Assert.Equal(new[] { 0.0, 50 }, docs.ValorPendente(new List<string> { fa1.IDdoc, fa2.IDdoc }, true, out msg).Select(x => x.Pendente));
            // Late-fee candidates are documents still pending; for this client that is only fa2,
            // with one pending line of 50.
            var multas = docs.GetDocumentosPendentesParaMultas().Where(x => x.CodEntidade == "218200003").ToList();
            Assert.Equal(fa2.IDdoc, multas.Single().IdDoc);
            Assert.Equal(50, multas.Single().LinhasPendentes.Single().TotalLinha);

            // The receipt and what it settled, by client, by receipt and by document.
            Assert.Contains(docs.GetLiquidacoes(ref msg), x => x.IdRecibo == re.IDdoc);
            // Settlements for this client: one receipt of 120.5.
            Assert.Equal(120.5, docs.GetLiquidacoes(ref msg, "218200003").Single().Valor);
            Assert.Contains(docs.GetLinhasLiquidacoes(ref msg), x => x.IdDoc == fa1.IDdoc && x.IdRecibo == re.IDdoc);
            Assert.Equal(120.5, docs.GetLinhasLiquidacoes(ref msg, "218200003").Single().ValorRecebido);
            // V3 looks both ways: from receipt ids to the lines they settled, and from document
            // ids to the receipts that settled them. fa2 has none, so one row comes back.
            Assert.Equal(fa1.IDdoc, v3.GetLinhasLiquidacoes(ref msg, new List<string> { re.IDdoc }).Single().IdDoc);
            Assert.Equal(re.IDdoc, v3.GetLinhasLiquidacoesDocumento(ref msg, new List<string> { fa1.IDdoc, fa2.IDdoc }).Single().IdRecibo);
            var liquidacao = v3.GetLiquidacoesDocumento(ref msg, new List<string> { fa1.IDdoc }).Single();
            Assert.Equal(re.IDdoc + " " + fa1.IDdoc, liquidacao.Recibo.IdRecibo + " " + liquidacao.LinhaRecibo.Single().IdDoc);

            // The current account: 170.5 owed, 120.5 paid.
            var conta = docs.GetContaCorrente(ref msg, new DadosFiltro(new List<string> { "218200003" }, new DateTime(2025, 1, 1), new DateTime(2025, 12, 31), false, null, null, DadosFiltro.DataPesquisa.DataDoc)).Single();
            // Debit is 120.5 + 50, credit is the 120.5 of the receipt, and balance is 50. The
            // detail holds the two invoices and the receipt.
            Assert.Equal(new[] { 170.5m, 120.5m, 50m }, new[] { conta.LinhaCabecalho.Debito, conta.LinhaCabecalho.Credito, conta.LinhaCabecalho.Saldo });
            Assert.Equal(3, conta.LinhasDetalhe.Count);
            // FaturacaoService reaches the same balance of 50 by NIF through the connection.
            var geral = new Services.FaturacaoService().GetContaCorrenteGeralByNIF(bd.Cnn, "218200003");
            Assert.True(geral.Success, geral.Message);
            Assert.Equal(50, geral.Dados.Single().LinhaCabecalho.Saldo);
        }

        [Fact]
        public void SAFTDasVendas()
        {
            AcessoServico acesso;
            var docs = ComSeries(out acesso);
            var ivo = Cliente(acesso, "218200004", "Ivo Sousa");
            var fa = bd.Emitir(docs, Doc("FA", "SD25", ivo, new DateTime(2025, 3, 10), 80, 15));
            // Dated April, outside the March export.
            bd.Emitir(docs, Doc("FA", "SD25", ivo, new DateTime(2025, 4, 1), 9));
            string msg, nome;

            // Here the file name gives the period as dd-MM-yyyy. Invoices are picked by
            // CustomerTaxID because the company's file also holds other tests' documents.
            var saft = XDocument.Load(new MemoryStream(docs.CriarSAFT(new DateTime(2025, 3, 1), new DateTime(2025, 3, 31), 0, out msg, out nome, false)));
            Assert.Equal("SAFT_01-03-2025_31-03-2025.xml", nome);
            Assert.Equal("5417187526", saft.Root.Element("Header").Element("TaxRegistrationNumber").Value);
            var faturas = saft.Descendants("Invoice").Where(x => x.Element("CustomerTaxID").Value == "218200004").ToList();
            // fa totals 80 + 15 = 95.00; the April invoice is absent.
            Assert.Equal("FA SD25/" + fa.Numero + " 95.00", faturas.Single().Element("InvoiceNo").Value + " " + faturas.Single().Element("GrossTotal").Value);
            // A period with no documents returns null and names its dates in the message.
            Assert.Null(docs.CriarSAFT(new DateTime(1990, 1, 1), new DateTime(1990, 1, 31), 0, out msg, out nome, false));
            Assert.Equal("Não existem documentos entre 01-01-1990 e 31-01-1990", msg);
        }

        [Fact]
        public void SeriesGravadasEListadas()
        {
            AcessoServico acesso;
            var docs = ComSeries(out acesso);
            string msg;
            var venda = docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs("FA", "FA", "FA", "SDV25", new DateTime(2025, 1, 1), new DateTime(2025, 12, 31), "Vendas SDV25", ""));
            var recibo = docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RE", "RE", "RE", "SDV25", new DateTime(2025, 1, 1), new DateTime(2025, 12, 31), "Recibos SDV25", ""));
            var pendente = docs.GravaSerieDocumentoPendente(out msg, new SeriesDocs("DI", "DI", "DI", "SDV25", new DateTime(2025, 1, 1), new DateTime(2025, 12, 31), "Internos SDV25", ""));
            // Sales, receipt and pending series of the same name get three different external ids.
            Assert.Equal(3, new[] { venda.IdExterno, recibo.IdExterno, pendente.IdExterno }.Distinct().Count());
            // Saved again, a series keeps its number.
            Assert.Equal(venda.IdExterno, docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs("FA", "FA", "FA", "SDV25", new DateTime(2025, 1, 1), new DateTime(2025, 12, 31), "Vendas", "")).IdExterno);

            // The sales listing shows the re-saved description Vendas and the NC series from
            // ComSeries, but no RE series; those come from GetSeriesTipoDOCRE.
            var vendas = docs.GetSeriesTipoDOC(out msg).Where(x => x.Serie.StartsWith("SD")).Select(x => x.TipoDoc + " " + x.Serie + " " + x.Descricao).ToList();
            Assert.Contains("FA SDV25 Vendas", vendas);
            Assert.Contains("NC SD25 Série SD25", vendas);
            Assert.DoesNotContain(vendas, x => x.StartsWith("RE"));
            Assert.Contains(docs.GetSeriesTipoDOCRE(out msg), x => x.TipoDoc == "RE" && x.Serie == "SDV25" && x.IdExterno == recibo.IdExterno);
            var v3 = new WsFaturacaoDocumentosV3(acesso);
            // Treasury series by type: RAD gives SDA25, and DI gives the SDV25 pending series with
            // its end date.
            Assert.Equal("SDA25", v3.GetSeriesTesouraria("RAD").Dados.Single(x => x.Serie.StartsWith("SD")).Serie);
            Assert.Equal(new DateTime(2025, 12, 31), v3.GetSeriesTesouraria("DI").Dados.Single(x => x.Serie == "SDV25").DataFinal);
        }

        [Fact]
        public void DocumentoNumaSerieQueNaoExiste()
        {
            AcessoServico acesso;
            var docs = ComSeries(out acesso);
            var luis = Cliente(acesso, "218200005", "Luis Sousa");
            // SDXX was never saved, so the document is refused.
            var r = docs.CriaDocumento(Doc("FA", "SDXX", luis, new DateTime(2025, 10, 1), 10), bd.Cnn, "ana");
            Assert.False(r.Success);
            Assert.Equal("Série inválida", r.Message);

            // A client that carries its id, with the invoicing service out of reach: the series is not found either.
            luis.IDclienteExterno = "1";
            // Access on a free local port where nothing answers. The outcome is the same refusal
            // as for an unknown series.
            var foraDoAr = new AcessoServico(1, "5417187526", "segredo", "http://127.0.0.1:" + Servers.Servidor.PortaLivre() + "/", false, false);
            r = new WsFaturacaoDocumentosV2(foraDoAr).CriaDocumento(Doc("FA", "SD25", luis, new DateTime(2025, 10, 1), 10), bd.Cnn, "ana");
            Assert.Equal("False Série inválida", r.Success + " " + r.Message);
        }

        [Fact]
        public void ReciboComUmDocumentoSemCodigoDeCliente()
        {
            AcessoServico acesso;
            var docs = ComSeries(out acesso);
            var rita = Cliente(acesso, "218200006", "Rita Sousa");
            var fa1 = bd.Emitir(docs, Doc("FA", "SD25", rita, new DateTime(2025, 10, 1), 10));
            var fa2 = bd.Emitir(docs, Doc("FA", "SD25", rita, new DateTime(2025, 10, 2), 20));
            // The first document comes without its client's code; the receipt is the client's of the other one.
            fa1.Cliente = new DadosCliente();
            string msg;
            var re = docs.CriaRecibo(new List<Documento> { fa1, fa2 }, "NUM", "SDR25", "RE", out msg, "", new DateTime(2025, 10, 3), "ana", "");
            Assert.True(re != null, msg);
            // The receipt takes fa2's client code and settles 10 + 20 = 30.
            Assert.Equal("218200006 30", re.Cliente.CodEntidade + " " + re.TotalDocumento);
        }

        [Fact]
        public void ListaDeClientesComUmPacoteRecusado()
        {
            var clientes = WsGerais.GetService<IClientes>(bd.Acesso("5417187526"));
            // 101 clients go in two packets; the first packet holds a client without a code, which SIGE refuses.
            var lista = Enumerable.Range(0, 101).Select(i => new DadosCliente { CodEntidade = i == 0 ? "" : (218210000 + i).ToString(), Nome = "Cliente " + i }).ToList();
            string msg;
            // Only the message is checked: it names the client that has no code.
            clientes.GuardarListaClientes(lista, out msg);
            Assert.Equal("O cliente Cliente 0 não tem código", msg);
        }
    }
}
