using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Documents looked up and recovered, and pending lines, through the Primavera routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class ConsultasRemotasTests
    {
        private readonly BaseDados bd;
        /// <summary>
        /// Ana is looked up by her client code C001 and Rui by his NIF in the history filters
        /// below; every document built here uses one of the two.
        /// </summary>
        private static readonly DadosCliente Ana = new DadosCliente { Nif = "245879641", Nome = "Ana Silva", CodEntidade = "C001" };
        private static readonly DadosCliente Rui = new DadosCliente { Nif = "298765432", Nome = "Rui Costa", CodEntidade = "C002" };

        public ConsultasRemotasTests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>A document of the client with one line per value: quantity 2, VAT 23% included.</summary>
        private static Documento Doc(string tipo, string serie, DadosCliente cliente, DateTime data, params double[] valores)
        {
            // The value v is passed twice to the line; with quantity 2 the line's total is 2·v, as
            // the expected totals show (100 gives 200, 20.5 gives 41).
            return new Documento
            {
                TipoDocumento = tipo, Serie = serie, DataDoc = data, Cliente = cliente,
                LinhasDoc = valores.Select((v, i) => new LinhasDocumento("P" + i, tipo + " linha " + i, v, 23, 0, 2, true, v)).ToList()
            };
        }

        /// <summary>Issues the document as sent for the request guid, from the agenda of that school year.</summary>
        private Documento Emitir(WsFaturacaoDocumentosV2 docs, Documento doc, string guid, int agenda, string ano)
        {
            // These three fields decide whether the document appears in GetListaDocumentosAgendas
            // and VerificarPedidos: the guid ties it to a request and the year to the school year
            // asked.
            doc.DocGuid = guid;
            doc.RefIdAgenda = agenda;
            doc.AnoEconomico = ano;
            return bd.Emitir(docs, doc);
        }

        [Fact]
        public void DocumentosProcuradosERecuperados()
        {
            // Each test uses its own nif, and the expected numbers in both tests start at 1.
            var acesso = bd.Acesso("509000021");
            var docs = BaseDados.ComSeries(acesso);
            string msg;
            var fa1 = Emitir(docs, Doc("FA", "2026", Ana, new DateTime(2026, 10, 1), 100, 20.5), "guid-1", 5, "2026");
            var fa2 = Emitir(docs, Doc("FA", "2026", Rui, new DateTime(2026, 11, 3), 50), "guid-2", 5, "2026");
            // fr has no guid, agenda or year, so it is left out of the agenda list and of the
            // requests checked.
            var fr = Emitir(docs, Doc("FR", "2026", Ana, new DateTime(2026, 10, 15), 30), "", 0, "");
            // fa3 is of school year 2025 and is cancelled below, so it counts in the history and
            // among cancelled documents but not among the 2026 agenda documents.
            var fa3 = Emitir(docs, Doc("FA", "2026", Rui, new DateTime(2026, 10, 20), 10), "guid-3", 5, "2025");
            // The receipt of 20 October settles fa1, which is why Ana's pending sum is 0 and her
            // first document's DataLiq is that date.
            Assert.NotNull(docs.CriaRecibo(new List<Documento> { fa1 }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 20), "ana", ""));
            Assert.True(docs.AnulaDoc(fa3.IDdoc, out msg), msg);

            // History: Ana's invoices of October by client code, type and date; Rui's by NIF; one by id.
            var deAna = docs.GetDocumentosHistorico(ref msg, new DadosFiltro(new List<string> { "C001" }, new DateTime(2026, 10, 1), new DateTime(2026, 10, 31), false,
                new List<string> { "FA", "FR" }, null, DadosFiltro.DataPesquisa.DataDoc));
            Assert.Equal(new[] { fa1.IDdoc, fr.IDdoc }, deAna.Select(x => x.Iddoc).ToArray());
            // 241 of fa1 plus 60 of fr (30 doubled).
            Assert.Equal(301, deAna.Sum(x => x.ValorTotal));
            Assert.Equal(0, deAna.Sum(x => x.ValorPendente));
            Assert.Equal(new DateTime(2026, 10, 20), deAna[0].DataLiq);
            var deRui = docs.GetDocumentosHistorico(ref msg, new DadosFiltro(new List<string> { "298765432" }, false, new List<string> { "FA" }, null));
            // fa2 is still fully pending (50 doubled); the cancelled fa3 leaves nothing pending.
            Assert.Equal(new[] { "FA 2026/2 pendente 100", "FA 2026/3 pendente 0 anulado" },
                deRui.Select(x => x.GetNomeDoc() + " pendente " + x.ValorPendente + (x.Anulado ? " anulado" : "")).ToArray());
            Assert.Equal("Rui Costa", docs.GetDocumentosHistorico(ref msg, new DadosFiltro(new List<string> { fa2.IDdoc })).Single().NomeEnt);

            var dados = docs.GetDadosDocumento("FA", "2026", 2, out msg);
            Assert.Equal(fa2.IDdoc, dados.IDdoc);
            // Its total is 100: a single line of 50 with quantity 2.
            Assert.Equal(100, dados.TotalDocumento);

            // The agenda documents of school year 2026, and the requests sent that produced a document.
            Assert.Equal(new[] { fa1.IDdoc, fa2.IDdoc }, docs.GetListaDocumentosAgendas(ref msg, 2026).Select(x => x.Iddoc).ToArray());
            // guid-perdido matches no document, so only two answers come back, in the order asked.
            var pedidos = docs.VerificarPedidos(new List<GuidPedidos> { new GuidPedidos("2026", "guid-1"), new GuidPedidos("2026", "guid-2"), new GuidPedidos("2026", "guid-perdido") }, false);
            Assert.Equal(new[] { "guid-1 FA 1 241", "guid-2 FA 2 100" }, pedidos.Select(x => x.LinhaAgGuid + " " + x.TipoDoc + " " + x.Numero + " " + x.Valor).ToArray());
            Assert.Equal(fa2.IDdoc, pedidos[1].IDdoc);

            // Paid or cancelled documents: all of them (V2), or among the ids asked (V3).
            Assert.Equal(new[] { "FA 2026/1 Terminado", "FR 2026/1 Terminado", "FA 2026/3 Anulado" },
                docs.GetDocsAnuladosOuTerminados(out msg).Select(x => x.Documento + " " + x.Estado).ToArray());
            // fa2 is neither paid nor cancelled, so of the two ids asked only fa3 is answered.
            var estados = new WsFaturacaoDocumentosV3(acesso).GetDocsAnuladosOuTerminados(new List<string> { fa2.IDdoc, fa3.IDdoc }, out msg);
            Assert.Equal(fa3.IDdoc, estados.Single().IdCabecDoc);
            Assert.True(estados.Single().Anulado);
        }

        [Fact]
        public void LinhasPendentesDeDocumentosERecibos()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000022"));
            string msg;
            var fa1 = docs.CriaDocumento(Doc("FA", "2026", Ana, new DateTime(2026, 10, 1), 100, 20.5), bd.Cnn, "ana").Dados;
            var fac = docs.CriaPendente(Doc("FAC", "C26", Rui, new DateTime(2026, 10, 5), 50), out msg);
            var rgc = docs.CriaPendente(Doc("RGC", "C26", Rui, new DateTime(2026, 10, 6), 20), out msg);
            var fa2 = docs.CriaDocumento(Doc("FA", "2026", Rui, new DateTime(2026, 11, 10), 30, 10), bd.Cnn, "ana").Dados;
            // Pays only 41 of fa1's 241, leaving 200 pending; fa2, with no amount set, is settled
            // in full by the same receipt, since it is absent from the pending lines.
            fa1.ValorPagar = 41;
            var recibo = docs.CriaRecibo(new List<Documento> { fa1, fa2 }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 11, 12), "ana", "");
            Assert.True(recibo != null, msg);

            // Pending: the lines of fa1 (200 left of 241), the FAC and the RGC; fa2 is paid.
            var pendentes = docs.GetLinhasPendentes(out msg);
            // Lines are listed with their full totals, not the amount left: fa1 still shows 200
            // and 41. FAC is 50×2 and RGC 20×2.
            Assert.Equal(new[] { "FA 1 200", "FA 1 41", "FAC 1 100", "RGC 1 40" }, pendentes.Select(x => x.TipoDoc + " " + x.NumDoc + " " + x.TotalLinha).ToArray());
            // The 23% included in 200: 200 − 200/1.23 ≈ 37.4.
            Assert.Equal(37.4, pendentes[0].ValorIva);
            // Filtered by Rui's NIF only the FAC and the RGC remain, since his fa2 was paid.
            Assert.Equal(new[] { fac.IDdoc, rgc.IDdoc }, docs.GetLinhasPendentes(Rui.Nif, out msg).Select(x => x.IdDoc).ToArray());

            // Lines of the documents of November, and of the documents asked by id.
            Assert.Equal(new[] { "FA linha 0 60", "FA linha 1 20" }, docs.GetLinhasDocumentos(new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), out msg)
                .Select(x => x.Descricao + " " + x.TotalLinha).ToArray());
            var porIds = docs.GetLinhasDocumentos(new List<string> { fa1.IDdoc, fa2.IDdoc });
            Assert.True(porIds.Success, porIds.Message);
            // 241 of fa1 plus 80 of fa2 (30 and 10 doubled).
            Assert.Equal(321, porIds.Dados.Sum(x => x.TotalLinha));

            // The receipt of November settled fa1 and fa2.
            var linhasRecibo = docs.GetLinhasRecibosSemValores(new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), out msg);
            // The backslash separates series and number of the settled document in the expected
            // text.
            Assert.Equal(new[] { "RE 1 liquida FA 2026\\1", "RE 1 liquida FA 2026\\2" }, linhasRecibo.Select(x => x.TipoDoc + " " + x.NumDoc + " liquida " + x.TipoDocOrig + " " + x.SerieOrig + "\\" + x.NumDocOrig).ToArray());
            // Both lines belong to the one receipt issued above.
            Assert.All(linhasRecibo, x => Assert.Equal(recibo.IDdoc, x.id));

            // The posting notes: the FAC and the RGC with what is pending on them.
            Assert.Equal(new[] { "FAC C26/1 100 100", "RGC C26/1 40 40" }, docs.GetNotasLancamento(out msg).Select(x => x.Documento + " " + x.Total + " " + x.Pendente).ToArray());
        }
    }
}
