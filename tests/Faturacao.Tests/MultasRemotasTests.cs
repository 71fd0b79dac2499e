/*
 * Builds overdue invoices for one client and sets fine rules through APIMultas. It then checks
 * that DocumentosPendentesParaMultaService finds the pending overdue invoices, computes each fine
 * and issues it as a new FA. The rules table is shared, so the test keeps the existing rules,
 * replaces them, and restores them in finally even when an assertion fails. Dates count back from
 * DateTime.Today, so the days overdue are the same on any run day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Fines on the invoices still pending in the invoicing stand-in, and the fine invoices issued there.</summary>
    [Collection("Escola")]
    public class MultasRemotasTests
    {
        private readonly BaseDados bd;

        public MultasRemotasTests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static Documento Fatura(int diasAtraso, params double[] valores)
        {
            // The due date is diasAtraso days before today and the document date is 30 days before
            // that. The first value becomes the PRP121 line and any further value the CNT121 line,
            // both at rate 0.
            return new Documento
            {
                TipoDocumento = "FA", Serie = "2026", DataDoc = DateTime.Today.AddDays(-diasAtraso - 30), DataVencimento = DateTime.Today.AddDays(-diasAtraso),
                Cliente = new DadosCliente { Nif = "218000121", Nome = "Eva Sousa", CodEntidade = "C121" },
                LinhasDoc = valores.Select((v, i) => new LinhasDocumento(i == 0 ? "PRP121" : "CNT121", i == 0 ? "Propina" : "Cantina", v, 0, 0, 1, true, v)).ToList()
            };
        }

        [Fact]
        public void MultasDasFaturasEmAtrasoEmitidasNoFaturador()
        {
            // Only the rules of this test are in force while it runs; the others are put back after.
            var regras = new API.V2.APIMultas(bd.Cnn);
            var antes = regras.GetAll();
            antes.ForEach(m => regras.Delete(m.Id));
            try
            {
                // One rule charges 2% of the debt for 1 to 30 days overdue. The other charges a
                // flat 5 from day 61 with DiaAte 0, and it still applies at 90 days, so 31 to 60
                // days has no fine.
                regras.Save(new Multa { DiaDe = 1, DiaAte = 30, Taxa = 2 });
                regras.Save(new Multa { DiaDe = 61, DiaAte = 0, ByMontante = true, Montante = 5 });
                var artigos = new API.V1.ArtigosServicos(bd.Cnn);
                artigos.Save(new Artigos(0, "Propina", "PRP121", 100, 0, "M07", "UN", true, "", "", false, "ISE", 0));
                artigos.Save(new Artigos(0, "Cantina", "CNT121", 20, 0, "M07", "UN", true, "", "", false, "ISE", 0));
                // The fine item PR0006 is added only when it is missing, and it is left in place
                // afterwards.
                if (artigos.Get("PR0006") == null)
                    artigos.Save(new Artigos(0, "Multa por atraso", "PR0006", 0, 0, "M07", "UN", true, "", "", false, "ISE", 0));
                var docs = new WsFaturacaoDocumentosV2(bd.Acesso("509000121"));
                string msg;
                docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs("FA", "FA", "FA", "2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Série 2026", ""));
                docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RE", "RE", "Recibo", "R26", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Recibos 2026", ""));
                // FA 2026/1 is 30 days overdue with 100 + 20.5 = 120.5 owed, so its 2% fine is
                // 2.41.
                docs.CriaDocumento(Fatura(30, 100, 20.5), bd.Cnn, "ana");
                // 45 days overdue: no rule covers it, so no fine; the paid invoice is no longer pending.
                docs.CriaDocumento(Fatura(45, 60), bd.Cnn, "ana");
                // FA 2026/3 is 90 days overdue and falls under the flat rule, giving a fine of 5.
                docs.CriaDocumento(Fatura(90, 80), bd.Cnn, "ana");
                // FA 2026/4 is paid in full by a receipt dated today, so it is no longer pending.
                var paga = docs.CriaDocumento(Fatura(40, 40), bd.Cnn, "ana").Dados;
                docs.CriaRecibo(new List<Documento> { paga }, "NUM", "R26", "RE", out msg, "", DateTime.Today, "ana", "");

                var servico = new Services.DocumentosPendentesParaMultaService(bd.Cnn, 2026);
                // Sorting by the Doc text makes the comparison independent of the service's order.
                var comMulta = servico.GetDocumentosPendentesComMulta().OrderBy(d => d.Doc).ToList();

                Assert.Equal(new[] { "FA 2026/1 30 120.5 2.41 %", "FA 2026/3 90 80 5 €" },
                    comMulta.Select(d => string.Join(" ", d.Doc, d.DiasAtraso, d.ValorEmDivida, d.ValorMulta, d.TipoMulta)).ToArray());
                // One fine invoice is issued per listed document, and each result must report
                // success.
                var resultados = servico.CriarMultas("2026", comMulta, "ana");
                Assert.All(resultados, r => Assert.True(r.Sucesso, r.Mensagem));
                Assert.Equal(2, resultados.Count);

                // The fine invoices are numbered after the four invoices issued above, hence
                // NumDoc > 4.
                var multas = docs.GetDocumentosHistorico(ref msg, new DadosFiltro(new List<string> { "218000121" }, false, new List<string> { "FA" }, null)).Where(d => d.NumDoc > 4).OrderBy(d => d.NumDoc).ToList();
                Assert.Equal(new[] { 2.41, 5 }, multas.Select(d => d.ValorTotal));
                Assert.Equal(new[] { 2.41, 5 }, docs.ValorPendente(multas.Select(d => d.Iddoc).ToList(), true, out msg).Select(v => v.Pendente));
                // The fine invoices are pending too, and overdue since they carry no due date, but are not fined again.
                Assert.Equal(new[] { "FA 2026/1", "FA 2026/3" }, servico.GetDocumentosPendentesComMulta().Select(d => d.Doc).OrderBy(d => d));
            }
            finally
            {
                // The rules this test saved are deleted before the earlier ones are saved back.
                regras.GetAll().ForEach(m => regras.Delete(m.Id));
                antes.ForEach(m => regras.Save(m));
            }
        }
    }
}
