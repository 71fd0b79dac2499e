/*
 * Drives MB WAY payment requests end to end through FaturacaoService. Escola configures a
 * company's access record and its document series, and Fatura issues an invoice through bd.Emitir.
 * Each test then places requests, reads their states and asks for receipts, using its own tax
 * number so its company's rows stay apart. The second test counts FATURACAO_MBWayPedidos rows
 * before and after a refused request to show that nothing was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>MB WAY payment requests for invoices, their states and the receipts of the paid ones, against the MB WAY and invoicing stand-ins.</summary>
    [Collection("Escola")]
    public class MBWayTests
    {
        /// <summary>
        /// Given by xUnit through the constructor; it supplies the connection bd.Cnn and the helper
        /// queries Acesso, Emitir and Escalar used below.
        /// </summary>
        private readonly BaseDados bd;

        public MBWayTests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>The settings record of the company with MB WAY as given and the default receipt series R26; the series FA 2026 and RE R26.</summary>
        private WsFaturacaoDocumentosV2 Escola(string nif, bool mbwayAtivo)
        {
            var acesso = bd.Acesso(nif);
            // These settings are saved to the database before use, and the tests then expect
            // servico.MBwayAtivo(bd.Cnn) to report the same flag that was passed in.
            acesso.MBWayAtivo = mbwayAtivo;
            acesso.MBwayKey = "MBW-" + nif;
            // Find returns null if the record has no RE document type, and this assignment would
            // then throw. The receipt numbering RE R26/1 checked later depends on this default
            // series.
            acesso.TipoDocs.Find(x => x.CodTipoDoc == "RE").SeriePorDefeito = "R26";
            new AcessoAoServico(bd.Cnn).Save(acesso);
            var docs = new WsFaturacaoDocumentosV2(acesso);
            string msg = "";
            // Both series span all of 2026, which covers the invoice date of 1 October 2026 set in
            // Fatura.
            docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs("FA", "FA", "Fatura", "2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Série 2026", ""));
            docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs("RE", "RE", "Recibo", "R26", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Recibos 2026", ""));
            return docs;
        }

        /// <summary>
        /// Issues one FA in series 2026 with one line per value, named P0, P1 and so on, each at
        /// 23% with the value as the line total. With 80 and 12.5 the invoice total is 92.5.
        /// </summary>
        private Documento Fatura(WsFaturacaoDocumentosV2 docs, params double[] valores)
        {
            return bd.Emitir(docs, new Documento
            {
                TipoDocumento = "FA", Serie = "2026", DataDoc = new DateTime(2026, 10, 1), Cliente = new DadosCliente { Nif = "218000101", Nome = "Rui Costa", CodEntidade = "C101" },
                LinhasDoc = valores.Select((v, i) => new LinhasDocumento("P" + i, "Propina " + i, v, 23, 0, 1, true, v)).ToList()
            });
        }

        private long PedidosGuardados()
        {
            // Counts every stored request, not just this company's, so callers compare counts
            // rather than absolute numbers.
            return Convert.ToInt64(bd.Escalar("SELECT COUNT(*) FROM FATURACAO_MBWayPedidos"));
        }

        [Fact]
        public void PedidosMBWayDasFaturasSoOPagoTemRecibo()
        {
            var docs = Escola("509000101", true);
            var fa1 = Fatura(docs, 80, 12.5);
            var fa2 = Fatura(docs, 45.3);
            var servico = new Services.FaturacaoService();
            // The flag saved by Escola must read true here, or MBwaySetPedido refuses the request
            // as in the second test.
            Assert.True(servico.MBwayAtivo(bd.Cnn).Dados);

            // The amount sent is the invoice total, and each request uses its own phone number.
            var p1 = servico.MBwaySetPedido(bd.Cnn, "912000101", fa1.IDdoc, "FA", fa1.Serie, fa1.Numero, fa1.TotalDocumento, "ana");
            var p2 = servico.MBwaySetPedido(bd.Cnn, "912000102", fa2.IDdoc, "FA", fa2.Serie, fa2.Numero, fa2.TotalDocumento, "ana");
            Assert.True(p1.Success, p1.Message);
            Assert.Equal(new[] { "000", "000" }, new[] { p1.Dados.Estado, p2.Dados.Estado });
            // Valor comes back as text with two decimals: 80 + 12.5 gives "92.50" and 45.3 gives
            // "45.30".
            Assert.Equal(new[] { "92.50", "45.30" }, new[] { p1.Dados.Valor, p2.Dados.Valor });
            var ids = new List<string> { p1.Dados.IdPedido, p2.Dados.IdPedido };
            var guardados = new MBWayPedidosService().GetPedidos(ids);
            MBWayPedidos g1 = guardados[p1.Dados.IdPedido], g2 = guardados[p2.Dados.IdPedido];
            // The stored reference joins type, series and number: FA, 2026 and number 1 give
            // 2FA2026N1, and number 2 gives 2FA2026N2.
            Assert.Equal(new object[] { fa1.IDdoc, "FA", "2026", 1, "2FA2026N1", "912000101", 92.5 }, new object[] { g1.IDdoc, g1.TipoDoc, g1.Serie, g1.NumDoc, g1.Referencia, g1.NumTelm, g1.Valor });
            Assert.Equal(new object[] { fa2.IDdoc, 2, "2FA2026N2", 45.3 }, new object[] { g2.IDdoc, g2.NumDoc, g2.Referencia, g2.Valor });

            // Before any payment is registered, every request reads PENDENTE.
            Assert.All(servico.GetEstadosPedidoMBway(bd.Cnn, ids).Dados, e => Assert.Equal("PENDENTE", e.Estado));
            // Only the first request is paid, for its full 92.5, so the second can show the unpaid
            // case.
            Servers.MBWay.RegistarPagamento(p1.Dados.IdPedido, 92.5, new DateTime(2026, 10, 3, 10, 15, 0));
            var estados = servico.GetEstadosPedidoMBway(bd.Cnn, ids).Dados;
            // States are matched by IdPedido, not by position, so the order in which the service
            // returns them does not matter.
            Assert.Equal(new[] { "PAGO", "PENDENTE" }, ids.Select(id => estados.Single(e => e.IdPedido == id).Estado));

            // There is one result per request id: the paid request carries its receipt in Doc and
            // the unpaid one has a null Doc.
            var recibos = servico.CriaRecibosPedidoMBway(bd.Cnn, ids, "ana").Dados;
            var recibo = recibos.Single(r => r.DadosPedido.IdPedido == p1.Dados.IdPedido).Doc;
            // This is the first receipt in series R26, the default set in Escola.
            Assert.Equal("RE R26/1", recibo.DescricaoDoc);
            Assert.Equal(92.5, recibo.TotalDocumento);
            Assert.Null(recibos.Single(r => r.DadosPedido.IdPedido == p2.Dados.IdPedido).Doc);
            // Asked again, the paid invoice has nothing left to settle: the invoicing system keeps its one receipt.
            var outraVez = servico.CriaRecibosPedidoMBway(bd.Cnn, ids, "ana").Dados.Single(r => r.DadosPedido.IdPedido == p1.Dados.IdPedido);
            Assert.Null(outraVez.Doc);
            Assert.Equal("Documento a liquidar sem valor pendente", outraVez.MsgDoc);
            string msg = "";
            // A single settlement confirms that the repeated call created no second receipt.
            Assert.Single(docs.GetLiquidacoes(ref msg));
            var pendentes = docs.ValorPendente(new List<string> { fa1.IDdoc, fa2.IDdoc }, true, out msg);
            // The paid invoice has 0 pending, while the unpaid one still has its full 45.3.
            Assert.Equal(new[] { 0, 45.3 }, new[] { fa1, fa2 }.Select(d => pendentes.Single(x => x.IdDoc == d.IDdoc).Pendente));
        }

        [Fact]
        public void PedidoMBWaySemOServicoAtivoNaoSeGuarda()
        {
            // MB WAY is switched off for this company.
            var docs = Escola("509000102", false);
            var fa = Fatura(docs, 30);
            var servico = new Services.FaturacaoService();
            Assert.False(servico.MBwayAtivo(bd.Cnn).Dados);
            // The table is shared, so the count is taken right before the call and only the
            // difference is checked.
            long antes = PedidosGuardados();

            var pedido = servico.MBwaySetPedido(bd.Cnn, "912000103", fa.IDdoc, "FA", fa.Serie, fa.Numero, fa.TotalDocumento, "ana");

            Assert.False(pedido.Success);
            // The refusal comes back as a failed result with this message and null Dados, not as
            // an exception.
            Assert.Equal("O serviço de MB Way não está ativo", pedido.Message);
            Assert.Null(pedido.Dados);
            Assert.Equal(antes, PedidosGuardados());
        }
    }
}
