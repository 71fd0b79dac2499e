using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class GestaoTests
    {
        private readonly BaseDados bd;

        public GestaoTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void AcessoAoServicoCompletaERepõeOsTiposDeDocumento()
        {
            var api = new AcessoAoServico(bd.Cnn);
            var acesso = new AcessoServico(1, "500100200", "segredo", "http://127.0.0.1:9/", false, false);
            acesso.TipoDocs.Add(new ConfigTipoDoc("FA", "FT", "Fatura", "A", ModuloFaturacao.Indefenido, TipoDoc.Indefinido, ""));
            api.Save(acesso);

            var lido = new AcessoAoServico(bd.Cnn).Get(1);
            Assert.Equal(14, lido.TipoDocs.Count);
            var fatura = lido.TipoDocs.Single(x => x.CodTipoDoc == "FA");
            Assert.Equal(TipoDoc.Fatura, fatura.TipoIdent);
            Assert.Equal("D", fatura.Natureza);
            Assert.Equal("FT", api.GetTipoDocumentoPeloCodigo("FA"));
            Assert.Equal("", api.GetTipoDocumentoPeloCodigo("XYZ"));
            Assert.Equal(TipoDocumento.Fatura, api.GetTipoDocumentoPeloTipo("FT"));
            Assert.Equal("Documentos de venda", lido.AssuntoDocsVenda);
        }

        [Fact]
        public void ArtigoNaoSeApagaEnquantoUmPlanoOUsa()
        {
            var artigos = new ArtigosServicos(bd.Cnn);
            int propina = artigos.Save(new Artigos(0, "Propina", "PRP01", 120, 0, "M07", "UN", true, "PRP", "MEN", false, "ISE", 0));
            int livro = artigos.Save(new Artigos(0, "Livro", "LIV01", 15, 6, "", "UN", true, "", "", false, "RED", 6));
            Assert.True(artigos.ExisteArtigoReferencia(livro, "PRP01"));
            Assert.False(artigos.ExisteArtigoReferencia(propina, "PRP01"));

            var linha = new LinhasPlano(0, propina, "Propina", 120, 0, new DateTime(2026, 9, 1), new DateTime(2027, 6, 30), "Propina setembro", 0, "PRP01", false, 0, DateTime.MinValue, false, 0, DateTime.MinValue, 0);
            new PlanosDePagamento(bd.Cnn).Save(new PlanoPagamento(0, "Plano propinas", 2026, new List<LinhasPlano> { linha }));

            Assert.False(artigos.PodeApagar(propina));
            Assert.True(artigos.PodeApagar(livro));
            Assert.False(new ArtigosExternosServicos(bd.Cnn).PodeApagar(propina));
        }

        [Fact]
        public void PlanoCopiadoParaOutroAnoLetivo()
        {
            var api = new PlanosDePagamento(bd.Cnn);
            var linha = new LinhasPlano(0, 3, "Cantina", 40, 6, new DateTime(2025, 10, 8), new DateTime(2026, 6, 30), "Cantina outubro", 0, "CNT01", true, 5, new DateTime(2025, 10, 8), false, 0, DateTime.MinValue, 0);
            var plano = new PlanoPagamento(0, "Cantina 5º ano", 20252026, new List<LinhasPlano> { linha });
            api.Save(plano);
            Assert.True(api.ExisteNomePlano(0, "Cantina 5º ano", 20252026));
            Assert.False(api.ExisteNomePlano(plano.Id, "Cantina 5º ano", 20252026));

            var copia = api.CopiarPlano(plano, 20262027);

            Assert.NotEqual(plano.Id, copia.Id);
            var lida = api.GetAnoLetivo(20262027).Single(x => x.Id == copia.Id);
            Assert.Equal(new DateTime(2026, 10, 8), lida.LinhasPlano[0].DataFaturacaoEsperada);
            Assert.Equal(new DateTime(2026, 10, 8), lida.LinhasPlano[0].DataPrevNC);
            Assert.Equal(copia.Id, lida.LinhasPlano[0].IdPlano);
            Assert.Equal(new DateTime(2025, 10, 8), api.Get(plano.Id).LinhasPlano[0].DataFaturacaoEsperada);

            api.Delete(copia.Id);
            Assert.Null(api.Get(copia.Id));
        }

        [Fact]
        public void ResponsaveisDoAlunoEContribuicoes()
        {
            var api = new ResponsaveisFinanceiros(bd.Cnn);
            api.Save(new Responsavel(0, 501, "Rui Costa", "211111111", 60, false, "PAI", "", "rui@example.pt", "", "", "", "Pai", false, "", ""), "ana");
            int mae = api.Save(new Responsavel(0, 501, "Eva Costa", "222222222", 30, false, "MAE", "", "", "", "", "", "Mãe", false, "", ""), "ana");
            api.Save(new Responsavel(0, 502, "Rui Costa", "211111111", 100, false, "PAI", "", "", "", "", "", "Pai", false, "", ""), "ana");

            Assert.Equal(2, api.GetResponsaveisAluno(501).Count);
            Assert.True(api.ExisteResponsavelAluno(0, "211111111", 501));
            double diferenca = 0;
            Assert.False(api.TotalContribuicaoResponsaveisValido(501, ref diferenca));
            Assert.Equal(10, diferenca, 6);

            var r = api.Get(mae);
            r.ContribuicaoPerc = 40;
            api.Save(r, "rui");
            Assert.True(api.TotalContribuicaoResponsaveisValido(501, ref diferenca));
            Assert.Equal("rui", api.Get(mae).ModifiedBy);
            Assert.Equal(new[] { 501, 502 }, api.GetDcIdAlunoResponsaveis(new List<int> { 501, 502, 503 }).Keys.OrderBy(x => x));
            Assert.True(api.PodeApagar(mae));
        }

        [Fact]
        public void EmailsDosResponsaveisVemDaFichaDoAluno()
        {
            bd.Escalar("INSERT INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME, NFiscalPAI, Email_Pai, NFiscalMAE, Email_Mae) VALUES (601, 1601, 'Tiago Lopes', '233333333', 'pai@example.pt', '0', '')");
            bd.Escalar("INSERT INTO d_EncarregadoEducacao (nif, email) VALUES ('244444444', 'ee@example.pt')");
            var api = new ResponsaveisFinanceiros(bd.Cnn);
            int pai = api.Save(new Responsavel(0, 601, "Hugo Lopes", "233333333", 50, false, "PAI", "", "antigo@example.pt", "", "", "", "Pai", false, "", ""), "ana");
            int ee = api.Save(new Responsavel(0, 601, "Inês Lopes", "244444444", 50, false, "EE", "", "", "", "", "", "EE", false, "", ""), "ana");

            api.GravaEmailResponsaveis(601, "ana", 7);

            Assert.Equal("pai@example.pt", api.Get(pai).Email);
            Assert.Equal("ee@example.pt", api.Get(ee).Email);
        }
    }
}
