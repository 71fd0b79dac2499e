/*
 * Checks the reports and lists of WsFaturacaoMapasV2, and the user-field creation of WsGerais,
 * against documents issued through each company's documents client. Each test issues FA, FR and NC
 * documents and receipts with Linha and Doc. It then either decodes the printed PDFs through Texto
 * and looks for bracketed summary lines, or compares the returned rows. All expected figures
 * follow from line values that already include VAT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Reports, company data and user fields through the Primavera routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class MapasRemotosTests
    {
        private readonly BaseDados bd;
        /// <summary>
        /// These two clients are shared by the tests; reports filtered by the first client's tax
        /// number must leave out the second client's documents.
        /// </summary>
        private static readonly DadosCliente Ana = new DadosCliente { Nif = "245879641", Nome = "Ana Silva", CodEntidade = "C001" };
        private static readonly DadosCliente Rui = new DadosCliente { Nif = "298765432", Nome = "Rui Costa", CodEntidade = "C002" };

        public MapasRemotosTests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>A line of one unit at the value, VAT included.</summary>
        private static LinhasDocumento Linha(string referencia, double valor, int iva)
        {
            return new LinhasDocumento(referencia, "Artigo " + referencia, valor, iva, 0, 1, true, valor);
        }

        private static Documento Doc(string tipo, DadosCliente cliente, DateTime data, params LinhasDocumento[] linhas)
        {
            // Every document goes to series 2026 with payment mode NUM, which BaseDados.ComSeries
            // is expected to have prepared.
            return new Documento { TipoDocumento = tipo, Serie = "2026", DataDoc = data, Cliente = cliente, ModoPag = "NUM", LinhasDoc = linhas.ToList() };
        }

        private static string Texto(byte[] pdf)
        {
            Assert.NotNull(pdf);
            // The %PDF header is checked first. The whole file is then read as Windows-1252 so
            // that accented text such as Mês compares as written.
            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
            return Encoding.GetEncoding(1252).GetString(pdf);
        }

        [Fact]
        public void MapasEmPdfDosDocumentosEmitidos()
        {
            var acesso = bd.Acesso("509000091");
            var docs = BaseDados.ComSeries(acesso);
            string msg;
            // This October FA totals 150 (100 + 50), and the receipt further down settles 100 of
            // it.
            var fa = docs.CriaDocumento(Doc("FA", Ana, new DateTime(2026, 10, 1), Linha("P1", 100, 23), Linha("P2", 50, 6)), bd.Cnn, "ana").Dados;
            docs.CriaDocumento(Doc("FR", Ana, new DateTime(2026, 10, 5), Linha("P1", 60, 23)), bd.Cnn, "ana");
            docs.CriaDocumento(Doc("FA", Rui, new DateTime(2026, 10, 7), Linha("P1", 40, 23)), bd.Cnn, "ana");
            docs.CriaDocumento(Doc("NC", Ana, new DateTime(2026, 10, 20), Linha("P1", 10, 23)), bd.Cnn, "ana");
            // A November FA is issued and then cancelled; AnulaDoc returns false with the reason
            // in msg.
            Assert.True(docs.AnulaDoc(docs.CriaDocumento(Doc("FA", Ana, new DateTime(2026, 11, 3), Linha("P2", 30, 6)), bd.Cnn, "ana").Dados.IDdoc, out msg), msg);
            // ValorPagar sets how much of this invoice the receipt settles: 100 of 150, leaving 50
            // pending.
            fa.ValorPagar = 100;
            Assert.NotNull(docs.CriaRecibo(new List<Documento> { fa }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 15), "ana", ""));
            var mapas = new WsFaturacaoMapasV2(acesso);
            DateTime inicio = new DateTime(2026, 10, 1), fim = new DateTime(2026, 10, 31);

            // Covers months 10 to 11. October gives FA 150 + 40 = 190, FR 60 and NC 10, with sales
            // 190 + 60 − 10 = 240. With the last flag false, November, which only holds the
            // cancelled FA, is left out.
            var estatistica = Texto(mapas.ImprimirEstatisticas(2026, 10, 11, 1, false));
            Assert.Contains("(Mês 10: FA 2 doc. 190.00, FR 1 doc. 60.00, NC 1 doc. 10.00, vendas 240.00)", estatistica);
            Assert.DoesNotContain("Mês 11", estatistica);
            // With the flag true, the cancelled November FA of 30 is counted.
            Assert.Contains("(Mês 11: FA 1 doc. 30.00, FR 0 doc. 0.00, NC 0 doc. 0.00, vendas 30.00)", Texto(mapas.ImprimirEstatisticas(2026, 10, 11, 1, true)));

            // Only the first client's October documents appear: FA 150, FR 60 and NC 10.
            var emitidos = Texto(mapas.ImprimirDocumentosEmitidos(2026, Ana.Nif, inicio, fim, false));
            Assert.Contains("(FA 2026/1 01-10-2026 Ana Silva 150.00)", emitidos);
            Assert.Contains("(Total FA 150.00, FR 60.00, NC 10.00)", emitidos);
            Assert.DoesNotContain("Rui Costa", emitidos);

            // The total 210 is 150 + 60, without the credit note. Settled 160 is the receipt's 100
            // plus the FR's 60, so only the FA's 50 is pending.
            var liquidacoes = Texto(mapas.ImprimirAnaliseLiquidacoesVendas(2026, Ana.Nif));
            Assert.Contains("(FA 2026/1 Ana Silva: 150.00, liquidado 100.00, pendente 50.00)", liquidacoes);
            Assert.Contains("(Total: 210.00, liquidado 160.00, pendente 50.00)", liquidacoes);

            // In the current-account report the FR shows as AUL 2026/1 and the receipt as RE
            // R26/1; the totals list only these two types.
            var contaCorrente = Texto(mapas.ImprimirDocumentosEmitidosContaCorrente(2026, Ana.Nif, inicio, fim));
            Assert.Contains("(AUL 2026/1 05-10-2026 Ana Silva 60.00)", contaCorrente);
            Assert.Contains("(RE R26/1 15-10-2026 Ana Silva 100.00)", contaCorrente);
            Assert.Contains("(Total AUL 60.00, RE 100.00)", contaCorrente);
        }

        [Fact]
        public void ReceitasPorArtigoEMapaDeIva()
        {
            var acesso = bd.Acesso("509000092");
            var docs = BaseDados.ComSeries(acesso);
            string msg = "";
            // P1 100 and P2 50, both paid by the receipt below.
            var fa = docs.CriaDocumento(Doc("FA", Ana, new DateTime(2026, 10, 1), Linha("P1", 100, 23), Linha("P2", 50, 6)), bd.Cnn, "ana").Dados;
            var faRui = docs.CriaDocumento(Doc("FA", Rui, new DateTime(2026, 10, 2), Linha("P1", 100, 23)), bd.Cnn, "ana").Dados;
            docs.CriaDocumento(Doc("NC", Ana, new DateTime(2026, 10, 3), Linha("P1", 20, 23)), bd.Cnn, "ana");
            // This November invoice falls outside month 10 and outside the October VAT map.
            docs.CriaDocumento(Doc("FA", Rui, new DateTime(2026, 11, 2), Linha("P2", 30, 6)), bd.Cnn, "ana");
            // Only 40 of the second 100 is paid. The first invoice, with no ValorPagar set, comes
            // out fully settled.
            faRui.ValorPagar = 40;
            docs.CriaRecibo(new List<Documento> { fa, faRui }, "NUM", "R26", "RE", out msg, "", new DateTime(2026, 10, 10), "ana", "");
            var mapas = new WsFaturacaoMapasV2(acesso);

            // P1: 100 of Ana paid and 100 of Rui of which 40 paid; the credit note is no revenue.
            var receitas = mapas.GetEstatisticaReceitas(2026, 10, ref msg);
            // Each row reads reference, original value, received and pending, in the order P1 then
            // P2.
            Assert.Equal(new[] { "P1 200 140 60", "P2 50 50 0" }, receitas.Select(r => r.Referencia + " " + r.ValorOrig + " " + r.ValorRecebido + " " + r.ValorPendente));

            // The October rows split VAT included into base and VAT. FA at 23% is 100 + 100 = 200,
            // giving 200 / 1.23 = 162.60 and 37.40. FA at 6% is 50, giving 47.17 and 2.83. The NC
            // of 20 gives 16.26 and 3.74.
            var iva = mapas.GetListaMapaIva(new DateTime(2026, 10, 1), new DateTime(2026, 10, 31));
            Assert.Equal(new[] { ("FA", "23", 162.6, 37.4), ("FA", "6", 47.17, 2.83), ("NC", "23", 16.26, 3.74) }, iva.Select(m => (m.TipoDoc, m.CodIva, m.Incidencia, m.ValorIva)));
            // The credit note comes last, after the FA rows.
            Assert.Equal("Nota de crédito", iva.Last().DescTipoDoc);
        }

        [Fact]
        public void CamposDeUtilizadorCriadosUmaVez()
        {
            var gerais = new WsGerais(bd.Acesso("509000095"));
            var criados = gerais.CriaCampoUtilizador(new List<CamposUtilizador>
            {
                new CamposUtilizador("CDU_Turma", "Clientes", "Texto", "Turma do aluno", null), new CamposUtilizador("CDU_Ano", "Clientes", "Inteiro", "Ano do aluno", 0)
            });
            // Both new fields are returned, in the order they were given.
            Assert.True(criados.Success, criados.Message);
            Assert.Equal(new[] { "CDU_Turma", "CDU_Ano" }, criados.Dados.Select(c => c.NomeCampo));

            // The fields the company's table already has are not created again.
            criados = gerais.CriaCampoUtilizador(new List<CamposUtilizador>
            {
                new CamposUtilizador("CDU_Ano", "Clientes", "Inteiro", "Ano do aluno", 0), new CamposUtilizador("CDU_Escalao", "Clientes", "Texto", "Escalão", "A")
            });
            // Only CDU_Escalao comes back, with its description; CDU_Ano from the first call is
            // not returned again.
            Assert.Equal(new[] { "CDU_Escalao Escalão" }, criados.Dados.Select(c => c.NomeCampo + " " + c.DescricaoCampo));
        }
    }
}
