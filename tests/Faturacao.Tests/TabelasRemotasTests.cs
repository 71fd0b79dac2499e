/*
 * Six xUnit tests share the Escola collection fixture, and most work under a NIF of their own so
 * that their saved rows do not meet. Two private builders make a series covering one calendar year
 * and a one-line invoice to post. The tests cover saving and listing series with the latest
 * document date per series, the order of payment modes set in the general configuration, payment
 * modes and current-account types saved per company, VAT rates and exemption reasons, the
 * connection test and access checks, and the failure path when the access has no service address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Series, configuration tables, connection and licence check through the Primavera routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class TabelasRemotasTests
    {
        private readonly BaseDados bd;

        public TabelasRemotasTests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static SeriesDocs Serie(string tipo, string serie, int ano)
        {
            // The type fills three constructor positions, and the series runs from the first to
            // the last day of ano.
            return new SeriesDocs(tipo, tipo, tipo, serie, new DateTime(ano, 1, 1), new DateTime(ano, 12, 31), "Série " + serie, "85200");
        }

        private static Documento Fatura(string serie, DateTime data, double valor)
        {
            // valor is passed twice to the line constructor, so the line's amount equals the value
            // given.
            return new Documento
            {
                TipoDocumento = "FA", Serie = serie, DataDoc = data, Cliente = new DadosCliente { Nif = "218000011", Nome = "Ana Silva", CodEntidade = "C001" },
                LinhasDoc = new List<LinhasDocumento> { new LinhasDocumento("P1", "Propina", valor, 23, 0, 1, true, valor) }
            };
        }

        [Fact]
        public void SeriesGravadasListadasEDataDoUltimoDocumento()
        {
            var docs = new WsFaturacaoDocumentosV2(bd.Acesso("509000031"));
            string msg;
            foreach (var serie in new[] { Serie("FA", "A26", 2026), Serie("NC", "A26", 2026), Serie("FA", "B27", 2027) })
                Assert.Equal("Vendas", docs.GravaSerieDocumentoVenda(out msg, serie).Modulo);
            Assert.Equal("Recibos", docs.GravaSerieDocumentoRecibo(out msg, Serie("RE", "R26", 2026)).Modulo);
            Assert.Equal("Pendentes", docs.GravaSerieDocumentoPendente(out msg, Serie("FAC", "P26", 2026)).Modulo);
            // Saving FA A26 again with a new description updates it in place, so the sales list
            // still holds three series.
            var mudada = Serie("FA", "A26", 2026);
            mudada.DescricaoSerie = "Faturas 2026";
            docs.GravaSerieDocumentoVenda(out msg, mudada);

            var vendas = docs.GetSeriesTipoDOC(out msg);
            // The list is not in save order: the updated series comes last.
            Assert.Equal(new[] { "NC A26", "FA B27", "FA A26" }, vendas.Select(s => s.TipoDoc + " " + s.Serie));
            Assert.Equal("Faturas 2026", vendas.Last().DescricaoSerie);
            Assert.Equal(new[] { "RE R26" }, docs.GetSeriesTipoDOCRE(out msg).Select(s => s.TipoDoc + " " + s.Serie));
            // The same series are read back through the connection directly; the year filter
            // leaves out the B27 series.
            var acesso = new API.V1.AcessoAoServico(bd.Cnn);
            Assert.Equal(3, acesso.GetListaSeries().Count);
            Assert.Equal(new[] { "NC", "FA" }, acesso.GetListaSeries(2026, 2026).Select(s => s.TipoDoc));
            Assert.Equal("R26", acesso.GetListaSeriesRecibos().Single().Serie);

            // The later-dated invoice is posted first, so the expected date must come from the
            // document date, not from the order of posting.
            Assert.True(docs.CriaDocumento(Fatura("A26", new DateTime(2026, 10, 15), 50), bd.Cnn, "ana").Success);
            Assert.True(docs.CriaDocumento(Fatura("A26", new DateTime(2026, 9, 1), 30), bd.Cnn, "ana").Success);
            var series = new List<DocSerie> { new DocSerie { TipoDoc = "FA", Serie = "A26" }, new DocSerie { TipoDoc = "FA", Serie = "B27" } };
            // A series with no documents still gets an entry, with an empty date.
            Assert.Equal(new[] { "FA A26 2026-10-15", "FA B27 " }, docs.DaUltimaDataDocumento(out msg, series, TipoDocumento.Fatura).Select(d => d.TipoDoc + " " + d.Serie + " " + d.Data));
            // Without a suffix each series is looked up by the type posted with it.
            series = new List<DocSerie> { new DocSerie { TipoDoc = "FA", Serie = "A26" }, new DocSerie { TipoDoc = "NC", Serie = "A26" } };
            Assert.Equal(new[] { "2026-10-15", "" }, docs.DaUltimaDataDocumento(out msg, series, TipoDocumento.NotaDeDebito).Select(d => d.Data));
        }

        [Fact]
        public void ModosDePagamentoNaOrdemDasConfiguracoes()
        {
            var configuracoes = new ConfiguracoesGeraisService(bd.Cnn);
            var geral = configuracoes.GetConfiguracoesGerais();
            // Only MBWAY and TRF are ordered here; the remaining modes follow after them.
            geral.OrdModoPag = new List<string> { "MBWAY", "TRF" };
            configuracoes.SaveConfiguracoesGerais(geral);
            string msg = "";

            Assert.Equal(new[] { "MBWAY", "TRF", "NUM", "MB" }, new WsFaturacaoDocumentosV2(bd.Acesso("509000032")).GetModosPagamento(ref msg).Select(m => m.CodMov));
        }

        [Fact]
        public void ModoPagamentoETipoDocContaCorrenteGravadosNoSistemaDaEmpresa()
        {
            var acesso = bd.Acesso("509000033");
            var v3 = new WsFaturacaoDocumentosV3(acesso);
            var cheque = v3.GravaModoPagamento(new ModosPagamento { CodMov = "CHQ", Desc = "Cheque" });
            Assert.True(cheque.Success, cheque.Message);
            // The company already holds four modes, so the cheque becomes 5.
            Assert.Equal("5", cheque.Dados.IdExterno);
            // Saving MB again changes its description and keeps id 2.
            Assert.True(v3.GravaModoPagamento(new ModosPagamento { CodMov = "MB", Desc = "Multibanco (ATM)" }).Success);
            string msg = "";
            Assert.Equal(new[] { "1 NUM Numerário", "2 MB Multibanco (ATM)", "3 TRF Transferência bancária", "4 MBWAY MB WAY", "5 CHQ Cheque" },
                new WsFaturacaoDocumentosV2(acesso).GetModosPagamento(ref msg).OrderBy(m => m.IdExterno).Select(m => m.IdExterno + " " + m.CodMov + " " + m.Desc));

            Assert.True(v3.GravaTipoDocContaCorrente(new TipoDocNatureza("NDC", "Débito de transporte", "D")).Success);
            // RGC is already listed; saving it rewrites description and nature in place, while the
            // new NDC is added at the end.
            Assert.True(v3.GravaTipoDocContaCorrente(new TipoDocNatureza("RGC", "Crédito em conta corrente", "C")).Success);
            Assert.Equal(new[] { "FAC Débito em conta corrente", "RGC Crédito em conta corrente", "NDC Débito de transporte" },
                v3.GetTiposParaDocumentosContaCorrente().Dados.Select(t => t.Key + " " + t.Value));
            Assert.Equal("D", v3.GetTipoDocContaCorrente("NDC").Dados.Natureza);
            var naturezas = new WsFaturacaoDocumentosV2(acesso).GetNaturezaDocs(out msg);
            // The saved types join the nature lists after the fixed document types: NDC as a
            // debit, RGC as a credit.
            Assert.Equal(new[] { "FA", "FR", "ND", "FAC", "NDC" }, naturezas.Where(n => n.Natureza == "D").Select(n => n.Documento));
            Assert.Equal(new[] { "NC", "RE", "AUL", "RAD", "RGC" }, naturezas.Where(n => n.Natureza == "C").Select(n => n.Documento));
        }

        [Fact]
        public void TaxasEMotivosDeIsencaoDoIva()
        {
            // The returned access is not used; the VAT calls below take the connection directly.
            bd.Acesso("509000035");
            var iva = new IvaService();
            var taxas = iva.GetListaTaxaIva(bd.Cnn);
            Assert.Equal(new[] { "23", "6", "ISE", "ISE53" }, taxas.Select(t => t.CodIva));
            // Reasons are taken from the rate list just read, and only the two exempt codes give
            // one.
            Assert.Equal(new[] { "M07 » Isento Artigo 9.º do CIVA", "M10 » Regime de isenção do artigo 53.º do CIVA" }, iva.GetListaMotivosIsencaoIva(taxas).Select(m => m.Descricao));
            // One row per rate: the two exemptions share 0.
            Assert.Equal(new[] { "23 - NOR", "6 - RED", "0 - ISE" }, iva.GetDTTaxasIva(bd.Cnn).Rows.Cast<DataRow>().Select(r => (string)r["Descricao"]));
        }

        [Fact]
        public void LigacaoTestadaEAcessoSempreRecusado()
        {
            var gerais = new WsGerais(bd.Acesso("509000036"));
            string msg;
            Assert.True(gerais.TesteLigacao(out msg), msg);
            Assert.Equal("Serviço disponível", msg);
            // TemAcesso is false even for the NIF whose connection test just passed.
            Assert.False(gerais.TemAcesso("509000036"));
            Assert.False(gerais.NifTemAcessoMenuFaturacao("509000036"));
            // A GeraisBase built with no access also refuses.
            Assert.False(new GeraisBase().TemAcesso("509000031"));
            // The school that invoices through SIGE.
            gerais = new WsGerais(bd.Acesso("5417187526"));
            Assert.True(gerais.TesteLigacao(out msg), msg);
            Assert.False(gerais.TemAcesso("5417187526"));
            Assert.False(gerais.NifTemAcessoMenuFaturacao("5417187526"));
        }

        [Fact]
        public void SemEnderecoDoServicoNaoHaDadosDeAcesso()
        {
            // The fourth argument is empty, and with it each call below stops and reports the same
            // message.
            var acesso = new AcessoServico(1, "509000037", "segredo", "", false, false);
            string msg;
            Assert.False(new WsGerais(acesso).TesteLigacao(out msg));
            Assert.Equal("Sem dados de acesso", msg);
            Assert.Null(new WsFaturacaoDocumentosV2(acesso).GetSeriesTipoDOC(out msg));
            Assert.Equal("Sem dados de acesso", msg);
            // Calls that return data give null, while CriaCampoUtilizador returns a result
            // instead.
            Assert.Null(new WsFaturacaoMapasV2(acesso).GetEstatisticaReceitas(2026, 10, ref msg));
            Assert.Equal("Sem dados de acesso", msg);
            var campos = new List<CamposUtilizador> { new CamposUtilizador("CDU_Turma", "Clientes", "Texto", "Turma", null) };
            var criados = new WsGerais(acesso).CriaCampoUtilizador(campos);
            Assert.Equal("Sem dados de acesso", criados.Message);
            // The status is Unauthorized even though no request was made.
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, criados.StatusCode);
            // Assert.Same checks identity: the list passed in is handed back, not a copy.
            Assert.Same(campos, criados.Dados);
        }
    }
}
