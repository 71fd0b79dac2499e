/*
 * Drives the invoicing web-service routes end to end: invoices are issued, paid by receipts,
 * cancelled, reversed and printed as PDF, and pending amounts are read back after each step. Each
 * test uses its own access record under a different NIF, so document numbering starts at 1 in each
 * test. Most tests get their series through BaseDados.ComSeries. One builds the service by hand to
 * show the refusal when a series is missing. Fatura builds every document for the same client with
 * one line per value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Faturacao.ExternalServices.Domain;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Documents issued, paid, cancelled and printed through the Primavera routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class FaturacaoRemotaTests
    {
        private readonly BaseDados bd;

        public FaturacaoRemotaTests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>
        /// Each value becomes one line. The totals asserted across this class come to twice the sum
        /// of the values, matching the 2 passed for every line: 100 and 20.5 give 2 × 120.5 = 241.
        /// </summary>
        private static Documento Fatura(string tipo, string serie, params double[] valores)
        {
            return new Documento
            {
                TipoDocumento = tipo, Serie = serie, DataDoc = new DateTime(2026, 10, 1), Cliente = new DadosCliente { Nif = "218000011", Nome = "Ana Silva", CodEntidade = "C001" },
                LinhasDoc = valores.Select((v, i) => new LinhasDocumento("P" + i, "Propina " + i, v, 23, 0, 2, true, v)).ToList()
            };
        }

        [Fact]
        public void FaturaEmitidaPagaEImpressa()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000011"));

            var fa = docs.CriaDocumento(Fatura("FA", "2026", 100, 20.5), bd.Cnn, "ana");
            Assert.True(fa.Success, fa.Message);
            // This is the first document in this access's series, so it gets number 1 and the next
            // one gets 2.
            Assert.Equal(1, fa.Dados.Numero);
            Assert.Equal(241, fa.Dados.TotalDocumento);
            var fa2 = docs.CriaDocumento(Fatura("FA", "2026", 10), bd.Cnn, "ana");
            Assert.Equal(2, fa2.Dados.Numero);

            string msg;
            // Three pending lines: two from the first invoice and one from the second.
            Assert.Equal(3, docs.GetLinhasPendentes("218000011", out msg).Count);
            var recibo = docs.CriaRecibo(new List<Documento> { fa.Dados, fa2.Dados }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 2), "ana", "");
            Assert.NotNull(recibo);
            // 261 is 241 plus 20, the second invoice's 10 doubled. Once the receipt settles both
            // invoices, every pending amount is 0 and no pending line is left.
            Assert.Equal(261, recibo.TotalDocumento);
            Assert.All(docs.ValorPendente(new List<string> { fa.Dados.IDdoc, fa2.Dados.IDdoc }, true, out msg), x => Assert.Equal(0, x.Pendente));
            Assert.Empty(docs.GetLinhasPendentes("218000011", out msg));

            var pdf = docs.ImprimirDocumentos(fa.Dados.IDdoc, "FA", false, true, "", bd.Cnn, 1, 0, ref msg);
            Assert.True(pdf != null, msg);
            // The bytes can be read as ASCII because the PDF keeps the document label and pending
            // amount as literal strings in parentheses.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            Assert.Contains("(FA 2026/1)", Encoding.ASCII.GetString(pdf));
            Assert.Contains("(Pendente: 0.00)", Encoding.ASCII.GetString(pdf));
        }

        [Fact]
        public void FaturaRecusadaEEmitidaDeNovo()
        {
            // The school's invoicing system names invoices FT; its series FT 2026 is made after a first refusal.
            var acesso = bd.Acesso("509000015");
            // Mapping FA to FT makes the service look for the series under FT, where none exists
            // yet, so the first attempt is refused with the message checked below.
            acesso.TipoDocs.Find(x => x.CodTipoDoc == "FA").Tipo = "FT";
            var docs = new ExternalServices.WebServiceFaturacao.Documentos.WsFaturacaoDocumentosV2(acesso);
            var fa = Fatura("FA", "2026", 40);
            Assert.Equal("A série 2026 não existe para o tipo de documento FT", docs.CriaDocumento(fa, bd.Cnn, "ana").Message);
            string msg;
            // Creating series 2026 for FT lets the same document be issued again. Numbering in the
            // new series starts at 1, and the description uses FT while the type stays FA.
            docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs("FT", "FT", "FT", "2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Série 2026", ""));
            var emitida = docs.CriaDocumento(fa, bd.Cnn, "ana");
            Assert.True(emitida.Success, emitida.Message);
            Assert.Equal("FA FT 2026/1", emitida.Dados.TipoDocumento + " " + emitida.Dados.DescricaoDoc);
        }

        [Fact]
        public void FaturaReciboNotaDeCreditoEReferenciaMultibancoDaFatura()
        {
            // Turns on the MB payment configuration with its entity and sub-entity before any
            // document is issued. The reference read below starts with the sub-entity, and the
            // printed line puts the entity before the reference.
            var ifthenpay = new API.V2.IFTHENPAYConfigAPI(bd.Cnn);
            var conf = ifthenpay.Get() ?? new IFTHENPAYConfig();
            conf.Enidade = "11604";
            conf.Subentidade = "999";
            conf.Ativo = true;
            ifthenpay.Save(conf);
            var docs = BaseDados.ComSeries(bd.Acesso("509000012"));

            var fa = docs.CriaDocumento(Fatura("FA", "2026", 50, 10), bd.Cnn, "ana").Dados;
            var fr = docs.CriaDocumento(Fatura("FR", "2026", 30, 5), bd.Cnn, "ana").Dados;
            var nc = docs.CriaDocumento(Fatura("NC", "2026", 5, 2.5), bd.Cnn, "ana").Dados;

            // Each total is twice the sum of its values: 60, 35 and 7.5 doubled give 120, 70 and
            // 15.
            Assert.Equal(new[] { 120.0, 70.0, 15.0 }, new[] { fa.TotalDocumento, fr.TotalDocumento, nc.TotalDocumento });
            Assert.Equal("FR", fr.TipoDocumento);
            // The invoice-receipt carries its own settlement document, so its pending amount is 0
            // while the plain invoice keeps all 120.
            Assert.Equal("AUL", fr.DocLiquidacao.TipoDocumento);
            string msg;
            var pendentes = docs.ValorPendente(new List<string> { fa.IDdoc, fr.IDdoc }, true, out msg);
            Assert.Equal(120, pendentes.Single(x => x.IdDoc == fa.IDdoc).Pendente);
            Assert.Equal(0, pendentes.Single(x => x.IdDoc == fr.IDdoc).Pendente);

            var referencia = new DBASE.ReferenciasDocService().DaReferenciaMBDoDocumento(fa.IDdoc);
            Assert.Matches("^999 \\d{3} \\d{3}$", referencia);
            // Only the plain invoice gets an MB reference. The settled invoice-receipt gets an
            // empty string.
            Assert.Equal("", new DBASE.ReferenciasDocService().DaReferenciaMBDoDocumento(fr.IDdoc));
            var pdf = docs.ImprimirDocumentos(fa.IDdoc, "FA", false, true, "", bd.Cnn, 1, 0, ref msg);
            // Code page 1252 is used because the printed label holds an accented character, which
            // ASCII would not keep.
            Assert.Contains("(Referência Multibanco 11604 " + referencia + ")", Encoding.GetEncoding(1252).GetString(pdf));
        }

        [Fact]
        public void DocumentosAnuladosERecibosEstornados()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000013"));
            var fa1 = docs.CriaDocumento(Fatura("FA", "2026", 40), bd.Cnn, "ana").Dados;
            var fa2 = docs.CriaDocumento(Fatura("FA", "2026", 70), bd.Cnn, "ana").Dados;
            var fa3 = docs.CriaDocumento(Fatura("FA", "2026", 90), bd.Cnn, "ana").Dados;
            string msg;
            // A pending entry of type FAC in series C26 with value 25, which reads back as 50
            // pending.
            var lancamento = docs.CriaPendente(Fatura("FAC", "C26", 25), out msg);
            var re1 = docs.CriaRecibo(new List<Documento> { fa1 }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 2), "ana", "");
            var re2 = docs.CriaRecibo(new List<Documento> { fa2 }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 2), "ana", "");

            // The first invoice cannot be cancelled while its receipt stands. Cancelling the
            // receipt first lets the next attempt succeed.
            Assert.False(docs.AnulaDoc(fa1.IDdoc, out msg));
            Assert.True(docs.AnularRecibo(new DocumentoLiquidacao { IDdoc = re1.IDdoc, TipoDocumento = "RE", Serie = re1.Serie, Numero = re1.Numero }, out msg), msg);
            Assert.True(docs.AnulaDoc(fa1.IDdoc, out msg), msg);
            Assert.True(docs.AnulaDoc(fa3.IDdoc, out msg), msg);
            // A second cancellation of the same invoice is refused.
            Assert.False(docs.AnulaDoc(fa3.IDdoc, out msg));
            // Reversing the second receipt puts the 70 invoice back to its full 140 pending, as
            // the final check shows.
            var estorno = docs.EstornarRecibo(new DocumentoLiquidacao { IDdoc = re2.IDdoc, TipoDocumento = "RE", Serie = re2.Serie, Numero = re2.Numero });
            Assert.True(estorno.Success, estorno.Message);
            Assert.Equal(50, docs.ValorPendente(new List<string> { lancamento.IDdoc }, false, out msg).Single().Pendente);
            Assert.True(docs.AnulaNotaLancamento(lancamento.IDdoc, out msg), msg);

            // Every cancellation clears the pending amounts already read.
            var pendentes = docs.ValorPendente(new List<string> { fa1.IDdoc, fa2.IDdoc, fa3.IDdoc, lancamento.IDdoc }, false, out msg);
            // Expected values in order: the cancelled first and third invoices and the cancelled
            // entry at 0, and the second invoice at 140 because its receipt was reversed.
            Assert.Equal(new[] { 0.0, 140, 0, 0 }, new[] { fa1, fa2, fa3, lancamento }.Select(d => pendentes.Single(x => x.IdDoc == d.IDdoc).Pendente));
        }

        [Fact]
        public void ListaDeDocumentosEReciboImpressos()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000014"));
            var fa1 = docs.CriaDocumento(Fatura("FA", "2026", 40), bd.Cnn, "ana").Dados;
            var fa2 = docs.CriaDocumento(Fatura("FA", "2026", 70), bd.Cnn, "ana").Dados;
            string msg;
            var re = docs.CriaRecibo(new List<Documento> { fa1 }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 2), "ana", "");

            // The two invoices printed as one list give a two-page PDF, opened with PdfSharp in
            // import mode only to count pages. The second invoice is number 2 in the series.
            var lista = docs.ImprimirListaDocumentosVenda(new List<Documento> { fa1, fa2 }, 1, false, true, "", bd.Cnn, 0);
            using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(new System.IO.MemoryStream(lista), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Equal(2, pdf.PageCount);
            Assert.Contains("(FA 2026/2)", Encoding.ASCII.GetString(lista));
            Assert.Contains("(RE R26/1)", Encoding.ASCII.GetString(docs.ImprimirRecibo(re.IDdoc, false, true)));
            // The same documents also print through FaturacaoService, which takes the connection
            // first and is given the type code, FA or RE, of each document.
            Assert.Contains("(FA 2026/1)", Encoding.ASCII.GetString(new Services.FaturacaoService().ImprimirDocumentos(bd.Cnn, fa1.IDdoc, "FA", false, true, "")));
            Assert.Contains("(RE R26/1)", Encoding.ASCII.GetString(new Services.FaturacaoService().ImprimirDocumentos(bd.Cnn, re.IDdoc, "RE", false, true, "")));
        }
    }
}
