/*
 * Checks the local copies of sales, receipts and current-account postings kept by the DBASE
 * services. GetContaCorrente for an access turns these into debit, credit and balance lines.
 * NotasPagamentoService builds a payment note from an agenda, its invoice and credit note, and the
 * generated payment reference. Both tests use client C027 with distinct document ids, so each
 * filters or looks up only its own records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class ContaCorrenteTests
    {
        private readonly BaseDados bd;

        public ContaCorrenteTests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static DocumentoDeVenda Venda(string idDoc, string tipo, int numero, DateTime data, double valor, int idAgenda = 0, bool notaPagamento = false)
        {
            // Sales document of client C027. Type FA is stored with FT as its second type code
            // while other types repeat their own, and both extra dates equal the document date.
            return new DocumentoDeVenda(0, idDoc, "C027", "Sofia Matos", "245000271", tipo, tipo == "FA" ? "FT" : tipo, "A", numero, data, null, valor, false, "", "", "", "", data, data, idAgenda, "2026/2027", "", notaPagamento);
        }

        [Fact]
        public void ContaCorrenteDoEspelhoLocalComFaturaAnuladaAZero()
        {
            var vendas = new DocumentosVendaService();
            vendas.SaveDocumento(Venda("V.FA.2701", "FA", 2701, new DateTime(2026, 9, 1), 120.5), "ana");
            vendas.SaveDocumento(Venda("V.FA.2702", "FA", 2702, new DateTime(2026, 9, 2), 80), "ana");
            vendas.SaveDocumento(Venda("V.NC.2703", "NC", 2703, new DateTime(2026, 9, 15), 20.25), "ana");
            // Cancelling FA 2702 keeps it in the account but with zero amounts, as the checks
            // below show.
            Assert.True(vendas.AnulaDocumento("V.FA.2702", "rui"));

            // A receipt of the valid invoice, one of the cancelled invoice, and a current-account debit.
            var liquidacoes = new DocumentosLiquidacaoService();
            // Each tuple holds the receipt id, the invoice it settles, the amount and the October
            // day; the receipt number is 2700 plus the day, giving 2704 and 2705.
            foreach (var r in new[] { Tuple.Create("R.RE.2704", "V.FA.2701", 100.5, 2), Tuple.Create("R.RE.2705", "V.FA.2702", 80.0, 3) })
            {
                var rec = liquidacoes.SaveDocumento(new DocumentoDeLiquidacao(0, r.Item1, "Sofia Matos", "C027", "245000271", new DateTime(2026, 10, r.Item4), "RE", "RE", "R", 2700 + r.Item4, r.Item3, "NUM", "", null, new DateTime(2026, 10, r.Item4), 0), "ana");
                // The line ties the receipt, through its saved ID, to the id of the invoice it
                // settles.
                liquidacoes.SaveLinhaDocumento(new LinhaDocumentoDeLiquidacao(0, r.Item1 + ".1", r.Item1, rec.ID, r.Item3, 0, "FA", "A", 0, r.Item2), "ana");
            }
            new DocumentosPendentesCCService().SaveDocumento(new DocumentoPendenteCC(0, "P.FAC.2706", "C027", "Sofia Matos", "245000271", "FAC", "FAC", "P", 2706, new DateTime(2026, 10, 5), null, 30, false, "", "", "", "", new DateTime(2026, 10, 5), new DateTime(2026, 10, 5), 0), "ana");

            var meus = new[] { "V.FA.2701", "V.FA.2702", "V.NC.2703", "R.RE.2704", "R.RE.2705", "P.FAC.2706" };
            // The account returns every document of the access, so only this test's ids are kept.
            var linhas = new DocumentosGeralService().GetContaCorrente(bd.Acesso("509000027")).Where(x => meus.Contains(x.IdentDoc.IDdoc)).ToList();

            // Sorted by modification date; debit and credit by the nature of each type.
            Assert.Equal(meus, linhas.Select(x => x.IdentDoc.IDdoc));
            Assert.Equal(new[] { 120.5, 0, 0, 0, 0, 30 }, linhas.Select(x => x.Debito));
            Assert.Equal(new[] { 0, 0, 20.25, 100.5, 0, 0 }, linhas.Select(x => x.Credito));
            // Each line's balance is debit minus credit: the 20.25 credit note gives -20.25, and
            // the receipt for the cancelled invoice is zero, like that invoice.
            Assert.Equal(new[] { 120.5, 0, -20.25, -100.5, 0, 30 }, linhas.Select(x => x.Saldo));
        }

        [Fact]
        public void NotaDePagamentoDescontaANotaDeCreditoComReferenciaMultibanco()
        {
            var outubro = new DateTime(2026, 10, 1);
            // The agenda's first line records a credit note of 25 against the 100 tuition invoice;
            // the second line has none.
            int idAgenda = new AgendaService().SaveAgenda(new Agenda(0, 2026, 4501, "245000271"), new List<LinhaAgenda>
            {
                new LinhaAgenda() { Descricao = "Propina outubro", Valor = 100, DataFaturacaoEsperada = outubro, DescricaoDocumento = "FT A/4501", IDdoc = "V.FA.4501", NC = true, ValorNC = 25, IdDocNC = "V.NC.4502" },
                new LinhaAgenda() { Descricao = "Cantina outubro", Valor = 60, DataFaturacaoEsperada = outubro, DescricaoDocumento = "FT A/4503", IDdoc = "V.FA.4503" }
            }, "ana");
            var vendas = new DocumentosVendaService();
            // Only this invoice is marked as a payment note; FA 4503 is not, so GetDocumento
            // returns null for it.
            vendas.SaveDocumento(Venda("V.FA.4501", "FA", 4501, outubro, 100, idAgenda, true), "ana");
            vendas.SaveDocumento(Venda("V.NC.4502", "NC", 4502, new DateTime(2026, 10, 3), 25, idAgenda), "ana");
            vendas.SaveDocumento(Venda("V.FA.4503", "FA", 4503, outubro, 60, idAgenda), "ana");
            // The reference of the invoice for the amount left to pay (100 - 25), student process 45.
            IFTHENHELPER.GeraReferenciaMZ(bd.Cnn, "V.FA.4501", "4501", 100m, outubro, "A", 0m, "ana", 75m, "45");

            var srv = new NotasPagamentoService();
            var nota = srv.GetDocumento("V.FA.4501");

            Assert.Equal(75m, nota.ValorPagar);
            Assert.Equal(new ReferenciasDocService().DaReferenciaMBDoDocumento("V.FA.4501"), nota.Referencia);
            Assert.NotEmpty(nota.Referencia);
            Assert.Equal("19001", nota.Entidade);
            // The note takes the credit note's date, 3 October, not the invoice's date.
            Assert.Equal(new DateTime(2026, 10, 3), nota.DataNota);
            Assert.Equal("FT A/4501", nota.RefDocumento);
            Assert.Equal(new[] { "V.FA.4501", "V.NC.4502" }, nota.Documentos.Select(x => x.IdDoc));
            Assert.Equal(new[] { 100m, 25m }, nota.Documentos.Select(x => x.Valor));
            Assert.Null(srv.GetDocumento("V.FA.4503"));
        }
    }
}
