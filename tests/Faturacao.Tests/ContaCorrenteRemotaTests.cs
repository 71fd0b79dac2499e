using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Logs;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Current-account postings, statements and settlements through the Primavera routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class ContaCorrenteRemotaTests
    {
        private readonly BaseDados bd;
        private static readonly DadosCliente Ana = new DadosCliente { Nif = "245879641", Nome = "Ana Silva", CodEntidade = "C001" };
        private static readonly DadosCliente Rui = new DadosCliente { Nif = "298765432", Nome = "Rui Costa", CodEntidade = "C002" };

        public ContaCorrenteRemotaTests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static DateTime Dia(int dia)
        {
            return new DateTime(2026, 10, dia);
        }

        /// <summary>A document of the client on that day of October with one line per value: quantity 2, VAT 23% included.</summary>
        private static Documento Doc(string tipo, string serie, DadosCliente cliente, int dia, params double[] valores)
        {
            return new Documento
            {
                TipoDocumento = tipo, Serie = serie, DataDoc = Dia(dia), Cliente = cliente, ModoPag = "NUM",
                LinhasDoc = valores.Select((v, i) => new LinhasDocumento("P" + i, tipo + " linha " + i, v, 23, 0, 2, true, v)).ToList()
            };
        }

        /// <summary>
        /// Ana's account in October: FA 241 (41 of it paid by RE on the 20th), FR 60 settled when issued, FAC 50
        /// and NC 10; and an FA of Rui.
        /// </summary>
        private static Dictionary<string, Documento> ContaDaAna(WsFaturacaoDocumentosV2 docs, string cnn)
        {
            string msg;
            var emitidos = new Dictionary<string, Documento>();
            emitidos["FA"] = docs.CriaDocumento(Doc("FA", "2026", Ana, 1, 100, 20.5), cnn, "ana").Dados;
            emitidos["FR"] = docs.CriaDocumento(Doc("FR", "2026", Ana, 5, 30), cnn, "ana").Dados;
            emitidos["FAC"] = docs.CriaPendente(Doc("FAC", "C26", Ana, 6, 25), out msg);
            docs.CriaDocumento(Doc("FA", "2026", Rui, 7, 10), cnn, "ana");
            emitidos["FA"].ValorPagar = 41;
            emitidos["RE"] = docs.CriaRecibo(new List<Documento> { emitidos["FA"] }, "NUM", "R26", "RE", out msg, "", Dia(20), "ana", "");
            emitidos["NC"] = docs.CriaDocumento(Doc("NC", "2026", Ana, 25, 5), cnn, "ana").Dados;
            return emitidos;
        }

        [Fact]
        public void LancamentosEmContaCorrenteEDocumentoDeTesouraria()
        {
            // The school's own current-account types, in its settings and in its invoicing system.
            var acesso = bd.Acesso("509000041");
            foreach (var tipo in new[] { new TipoDocNatureza("DI", "Débito interno", "D"), new TipoDocNatureza("DIC", "Crédito interno", "C") })
            {
                acesso.TipoDocsCC.Add(tipo);
                Assert.True(new WsFaturacaoDocumentosV3(acesso).GravaTipoDocContaCorrente(tipo).Success);
            }
            new API.V1.AcessoAoServico(bd.Cnn).Save(acesso);
            var docs = BaseDados.ComSeries(new API.V1.AcessoAoServico(bd.Cnn).Get(1));
            string msg;

            var lancamentos = new[] { Doc("FAC", "C26", Ana, 5, 50), Doc("RGC", "C26", Ana, 6, 20), Doc("DI", "C26", Ana, 7, 30, 5), Doc("DIC", "C26", Ana, 8, 10), Doc("FAC", "C26", Rui, 9, 15) }
                .Select(d => docs.CriaPendente(d, out msg)).ToList();
            var rad = docs.CriaDocumentoTesouraria(Doc("RAD", "R26", Ana, 10, 60), out msg);
            Assert.True(rad != null, msg);
            Assert.Equal(new[] { "FAC C26/1 100", "RGC C26/1 40", "DI C26/1 70", "DIC C26/1 20", "FAC C26/2 30", "RAD R26/1 120" },
                lancamentos.Concat(new[] { rad }).Select(d => d.TipoDocumento + " " + d.Serie + "/" + d.Numero + " " + d.TotalDocumento));

            // Each posting is pending for its client: FAC and RGC in the client's pending lines; DI, DIC and RAD in full.
            Assert.Equal(new[] { "FAC 1 100", "RGC 1 40" }, docs.GetLinhasPendentes(Ana.Nif, out msg).Select(x => x.TipoDoc + " " + x.NumDoc + " " + x.TotalLinha));
            Assert.Equal(lancamentos[4].IDdoc, docs.GetLinhasPendentes(Rui.Nif, out msg).Single().IdDoc);
            var ids = new[] { lancamentos[2], lancamentos[3], rad }.Select(d => d.IDdoc).ToList();
            var pendentes = docs.ValorPendente(ids, true, out msg);
            Assert.Equal(new[] { 70.0, 20, 120 }, ids.Select(id => pendentes.Single(x => x.IdDoc == id).Pendente));
        }

        [Fact]
        public void ExtratoDaContaCorrenteDoCliente()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000042"));
            ContaDaAna(docs, bd.Cnn);
            string msg;

            // The statement: credits (AUL of the FR, RE, NC) negative, with what is pending on each.
            var extrato = docs.GetExtratoDocumentosContaCorrente(Ana.Nif, Dia(1), Dia(31), out msg);
            Assert.Equal(new[] { "FA 2026/1 241 200", "FR 2026/1 60 0", "AUL 2026/1 -60 0", "FAC C26/1 50 50", "RE R26/1 -41 0", "NC 2026/1 -10 -10" },
                extrato.Select(x => x.Documento + " " + x.Total + " " + x.Pendente));
            var naturezas = docs.GetNaturezaDocs(out msg).ToDictionary(n => n.Documento, n => n.Natureza);
            Assert.Equal(new[] { "FA", "FR", "FAC" }, extrato.Where(x => naturezas[x.TipoDoc] == "D").Select(x => x.TipoDoc));
            Assert.All(extrato.Where(x => naturezas[x.TipoDoc] == "C"), x => Assert.True(x.Total < 0));

            // The account of client C001 in October with its running balance; the FA of everyone.
            var conta = docs.GetContaCorrente(ref msg, new DadosFiltro(new List<string> { "C001" }, Dia(1), Dia(31), false, null, null, DadosFiltro.DataPesquisa.DataDoc)).Single();
            Assert.Equal(new[] { 351m, 111, 240 }, new[] { conta.LinhaCabecalho.Debito, conta.LinhaCabecalho.Credito, conta.LinhaCabecalho.Saldo });
            Assert.Equal(new[] { 241m, 301, 241, 291, 250, 240 }, conta.LinhasDetalhe.Select(x => x.Saldo));
            Assert.Equal(new[] { "Ana Silva 241", "Rui Costa 20" }, docs.GetContaCorrente(ref msg, new DadosFiltro(new List<string>(), true, new List<string> { "FA" }, null))
                .Select(c => c.LinhaCabecalho.NomeCliente + " " + c.LinhaCabecalho.Saldo));
        }

        [Fact]
        public void ContaCorrenteGeralSemIncobraveisEComSaldoAcumulado()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000043"));
            var emitidos = ContaDaAna(docs, bd.Cnn);
            new DocumentosGeralService().SaveDocumentoIncobravel(new DocumentoIncobravel(emitidos["FAC"].IDdoc), "ana");
            var servico = new Services.FaturacaoService();

            // From the invoicing system's account, less the uncollectable FAC, the header made again.
            var porNif = servico.GetContaCorrenteGeralByNIF(bd.Cnn, Ana.Nif);
            Assert.True(porNif.Success, porNif.Message);
            var conta = porNif.Dados.Single();
            Assert.Equal(new[] { "FA 2026/1", "FR 2026/1", "AUL 2026/1", "RE R26/1", "NC 2026/1" }, conta.LinhasDetalhe.Select(x => x.Documento));
            Assert.Equal(new[] { 301.0, 111, 190 }, new[] { conta.LinhaCabecalho.Debito, conta.LinhaCabecalho.Credito, conta.LinhaCabecalho.Saldo });

            // Built here from the statement: the FAC flagged, each line with its balance and what it holds or settles.
            var geral = servico.GetContaCorrenteGeral(bd.Cnn, Ana.Nif, Dia(1), Dia(31), true).Single();
            Assert.Equal(240, geral.LinhaCabecalho.Saldo);
            Assert.Equal(new[] { "FA 241 FA linha 0|FA linha 1", "FR 301 FR linha 0", "AUL 241 ", "FAC 291 FAC linha 0 incobrável", "RE 250 FA 2026\\1", "NC 240 NC linha 0" },
                geral.LinhasDetalhe.Select(x => x.TipoDoc + " " + x.Saldo + " " + x.Obs.Trim().Replace(Environment.NewLine, "|") + (x.Incobravel ? " incobrável" : "")));
        }

        [Fact]
        public void LiquidacoesDosRecibosEAutoLiquidacaoDaFaturaRecibo()
        {
            var acesso = bd.Acesso("509000044");
            var docs = BaseDados.ComSeries(acesso);
            string msg = "";
            var fa1 = docs.CriaDocumento(Doc("FA", "2026", Ana, 1, 50), bd.Cnn, "ana").Dados;
            var fa2 = docs.CriaDocumento(Doc("FA", "2026", Ana, 2, 20), bd.Cnn, "ana").Dados;
            var fa3 = docs.CriaDocumento(Doc("FA", "2026", Rui, 3, 15), bd.Cnn, "ana").Dados;
            fa2.ValorPagar = 25;
            var re1 = docs.CriaRecibo(new List<Documento> { fa1, fa2 }, "NUM", "R26", "RE", out msg, "", Dia(10), "ana", "");
            var re2 = docs.CriaRecibo(new List<Documento> { fa3 }, "MB", "R26", "RE", out msg, "", Dia(12), "ana", "");
            var fr = docs.CriaDocumento(Doc("FR", "2026", Ana, 15, 10), bd.Cnn, "ana").Dados;

            // The receipts, and what each settled: all of them, or those of a client code.
            Assert.Equal(new[] { "RE R26/1 C001 125 NUM", "RE R26/2 C002 30 MB" }, docs.GetLiquidacoes(ref msg).Select(x => x.GetNomeDoc() + " " + x.Entidade + " " + x.Valor + " " + x.ModoPag));
            Assert.Equal(re2.IDdoc, docs.GetLiquidacoes(ref msg, "C002").Single().IdRecibo);
            Assert.Equal(new[] { "RE R26/1 FA 2026/1 100 0", "RE R26/1 FA 2026/2 25 15", "RE R26/2 FA 2026/3 30 0" },
                docs.GetLinhasLiquidacoes(ref msg).Select(x => x.GetNomeDocRecibo() + " " + x.GetNomeDocOrig() + " " + x.ValorRecebido + " " + x.ValorPendente));
            Assert.Equal(125, docs.GetLinhasLiquidacoes(ref msg, "C001").Sum(x => x.ValorRecebido));

            // V3: the lines of receipts, the lines that settle documents, the receipts of documents.
            var v3 = new WsFaturacaoDocumentosV3(acesso);
            Assert.Equal(fa3.IDdoc, v3.GetLinhasLiquidacoes(ref msg, new List<string> { re2.IDdoc }).Single().IdDoc);
            Assert.Equal(re1.IDdoc, v3.GetLinhasLiquidacoesDocumento(ref msg, new List<string> { fa2.IDdoc }).Single().IdRecibo);
            Assert.Equal(new[] { "RE R26/1 2 linhas", "RE R26/2 1 linhas" },
                v3.GetLiquidacoesDocumento(ref msg, new List<string> { fa2.IDdoc, fa3.IDdoc }).Select(x => x.Recibo.GetNomeDoc() + " " + x.LinhaRecibo.Count + " linhas"));
            // A receipt kept here with its lines; from a web API that has no such route, nothing is kept and its answer is thrown.
            var liquidacoes = new DocumentosLiquidacaoService();
            Assert.Equal(fa3.IDdoc, liquidacoes.GravaReciboLinhas(re2, 0, false, acesso, "ana").Linhas.Single().IdDocOrig);
            var semRota = new AcessoServico(1, acesso.Nif, "segredo", bd.Servidor.Url + "outra/", false, false);
            Assert.Equal("Not Found", Assert.Throws<Exception>(() => liquidacoes.GravaReciboLinhas(re1, 0, false, semRota, "ana")).Message);
            Assert.False(liquidacoes.ExisteDoc(re1.IDdoc));

            // The invoice-receipt's own settlement, recovered by series and number, and its type.
            var aul = docs.RecuperaAUL_FaturaRecibo(new DocumentoLiquidacao { TipoDocumento = "AUL", Serie = "2026", Numero = 1 }, out msg);
            Assert.Equal(fr.DocLiquidacao.IDdoc, aul.IDdoc);
            Assert.Equal(20, aul.TotalDocumento);
            Assert.Equal("AUL", docs.DataTipoDocumentoAUL("FR").Dados);
            Assert.False(docs.DataTipoDocumentoAUL("FA").Success);
        }

        [Fact]
        public void MapaDeRecebimentosPorModoDePagamentoEUtilizador()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000045"));
            string msg;
            var fa = docs.CriaDocumento(Doc("FA", "2026", Ana, 1, 50), bd.Cnn, "ana").Dados;
            var fr2 = Doc("FR", "2026", Rui, 2, 10);
            fr2.ModoPag = "MB";
            // Who issued each receipt, as the back office writes it in the audit log.
            Action<Documento, string> emitidoPor = (d, utilizador) => new LogsService().GravaLogDocumento(d, utilizador, "Faturacao", "ana");
            emitidoPor(docs.CriaRecibo(new List<Documento> { fa }, "NUM", "R26", "RE", out msg, "", Dia(2), "ana", ""), "7");
            emitidoPor(docs.CriaDocumento(Doc("FR", "2026", Ana, 2, 30), bd.Cnn, "ana").Dados, "7");
            emitidoPor(docs.CriaDocumento(fr2, bd.Cnn, "rui").Dados, "8");
            emitidoPor(docs.CriaDocumentoTesouraria(Doc("RAD", "R26", Ana, 2, 20), out msg), "8");
            emitidoPor(docs.CriaDocumento(Doc("FR", "2026", Ana, 3, 5), bd.Cnn, "ana").Dados, "7");
            var servico = new Services.FaturacaoService();

            // Every user, grouped by payment mode, client, day and user.
            Assert.Equal(new[] { "2 Multibanco 298765432 8 20", "2 Numerário 245879641 7 160", "2 Numerário 245879641 8 40", "3 Numerário 245879641 7 10" },
                servico.GetMapaRecebimentosModoPagamento(bd.Cnn, Dia(1), Dia(31), "0", true).Select(x => x.DataDoc.Day + " " + x.ModoPag + " " + x.Nif + " " + x.IdUtilizador + " " + x.Total));
            // One user's receipts, one by one: the advance receipt too.
            Assert.Equal(new[] { "RE R26/1 100", "FR 2026/1 60", "FR 2026/3 10" },
                servico.GetMapaRecebimentosModoPagamento(bd.Cnn, Dia(1), Dia(31), "7", false).Select(x => x.Documento + " " + x.Total));
            Assert.Equal(new[] { "FR 2026/2 20", "RAD R26/1 40" },
                servico.GetMapaRecebimentosModoPagamento(bd.Cnn, Dia(1), Dia(31), "8", false).Select(x => x.Documento + " " + x.Total));
        }

        [Fact]
        public void LancamentoDeTipoNaoConfiguradoEExtratoSemDocumentos()
        {
            var docs = BaseDados.ComSeries(bd.Acesso("509000046"));
            string msg;
            Assert.Null(docs.CriaPendente(Doc("DX", "C26", Ana, 5, 50), out msg));
            Assert.Equal("Erro ao Processar Pedido. Tipo de documento inválido", msg);

            // Nothing was posted: the client's statement is empty, not missing; also when the period is refused.
            Assert.Empty(docs.GetExtratoDocumentosContaCorrente(Ana.Nif, Dia(1), Dia(31), out msg));
            Assert.Empty(docs.GetExtratoDocumentosContaCorrente(Ana.Nif, Dia(31), Dia(1), out msg));
            Assert.Equal("A data final é anterior à data inicial", msg);
            var porNif = new Services.FaturacaoService().GetContaCorrenteGeralByNIF(bd.Cnn, Ana.Nif);
            Assert.True(porNif.Success);
            Assert.Empty(porNif.Dados);
        }
    }
}
