/*
 * Drives the remote catalogue clients (products, families and subfamilies) against the invoicing
 * routes of the test server, plus the push of the local article table through ProdutosService.
 * Each test calls bd.Acesso with its own company nif, and the assertions on whole lists, such as
 * exactly three products, rely on that nif holding only what the test saved. One test issues an FA
 * document so that a product counts as used in a certified document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Products, the local catalogue, families and sub-families through the Primavera routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class CatalogoRemotoTests
    {
        private readonly BaseDados bd;

        public CatalogoRemotoTests(BaseDados bd)
        {
            this.bd = bd;
        }

        // Codes whose base64 in the path holds a '/' ("UFI/MjAyNg==") and a '+' ("Q04+MDE=").
        private const string Propina = "PR?2026";
        private const string Cantina = "CN>01";

        /// <summary>
        /// With zero VAT the article gets the exemption code "M07" and the class "ISE"; otherwise
        /// both are empty and "NOR". The rate is passed twice.
        /// </summary>
        private static Artigos Artigo(string referencia, string descricao, double preco, int iva)
        {
            return new Artigos(0, descricao, referencia, preco, iva, iva == 0 ? "M07" : "", "UN", true, "PRP", "MEN", false, iva == 0 ? "ISE" : "NOR", iva);
        }

        [Fact]
        public void ProdutosGuardadosLidosERemovidos()
        {
            var produtos = new WsFaturacaoProdutos(bd.Acesso("509000071"));
            // Each save must succeed and return the article's reference as IdExterno.
            foreach (var a in new[] { Artigo(Propina, "Propina", 120, 0), Artigo(Cantina, "Cantina", 4.5, 13), Artigo("SEG01", "Seguro", 15, 23) })
            {
                var r = produtos.GuardarProduto(a);
                Assert.True(r.Success, r.Message);
                Assert.Equal(a.Referencia, r.Dados.IdExterno);
            }
            // Saving an existing reference again updates it. Cantina's price becomes 5.25 and the
            // list still holds three products.
            Assert.True(produtos.GuardarProduto(Artigo(Cantina, "Cantina", 5.25, 13)).Success);

            string msg;
            var propina = produtos.GetProduto(Propina, out msg);
            Assert.Equal(new object[] { "Propina", 120.0, "ISE" }, new object[] { propina.Descricao, propina.Preco, propina.CodIva });
            Assert.Equal(5.25, produtos.GetProduto(Cantina, out msg).Preco);
            // GetProdutos returns the products in the order they were first saved.
            Assert.Equal(new[] { Propina, Cantina, "SEG01" }, produtos.GetProdutos(out msg).Select(a => a.Referencia));
            Assert.Equal(new[] { 120.0, 5.25, 15 }, produtos.GetLstProdutos(out msg).Select(a => a.Preco));
            // Unknown references such as "XPTO" are skipped. The result follows catalogue order
            // (Cantina, SEG01), not the order requested.
            Assert.Equal(new[] { Cantina, "SEG01" }, produtos.GetProdutosListaIds(new List<string> { "SEG01", Cantina, "XPTO" }, out msg).Select(a => a.Referencia));

            // After removal, GetProduto returns null and sets the message; a second removal
            // returns false.
            Assert.True(produtos.RemoveProduto(Cantina, out msg), msg);
            Assert.Null(produtos.GetProduto(Cantina, out msg));
            Assert.Equal("O artigo " + Cantina + " não existe", msg);
            Assert.False(produtos.RemoveProduto(Cantina, out msg));
        }

        [Fact]
        public void ProdutoDeUmDocumentoEmitidoEmUso()
        {
            var acesso = bd.Acesso("509000072");
            var produtos = new WsFaturacaoProdutos(acesso);
            produtos.GuardarProduto(Artigo(Propina, "Propina", 120, 0));
            produtos.GuardarProduto(Artigo(Cantina, "Cantina", 4.5, 13));
            // Before any document is issued, no product is in use.
            Assert.False(produtos.ExistemDocumentosCertificadosArtigo(Propina).Dados);

            var docs = new WsFaturacaoDocumentosV2(acesso);
            string msg;
            // The FA series must exist before Emitir, which asserts that issuing succeeded.
            docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs("FA", "FA", "FA", "2026", new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), "Série 2026", ""));
            bd.Emitir(docs, new Documento
            {
                TipoDocumento = "FA", Serie = "2026", DataDoc = new DateTime(2026, 10, 1), Cliente = new DadosCliente { Nif = "218000071", Nome = "Rui Costa", CodEntidade = "C071" },
                LinhasDoc = new List<LinhasDocumento> { new LinhasDocumento(Propina, "Propina", 120, 0, 0, 1, true, 120) }
            });

            var existe = produtos.ExistemDocumentosCertificadosArtigo(Propina);
            Assert.True(existe.Success && existe.Dados, existe.Message);
            Assert.False(produtos.ExistemDocumentosCertificadosArtigo(Cantina).Dados);
            // EmUso follows catalogue order: Propina, which is on the issued document, is true and
            // Cantina is false.
            Assert.Equal(new[] { true, false }, produtos.GetLstProdutos(out msg).Select(a => a.EmUso));
        }

        [Fact]
        public void ArtigoSemCodigoNaoSeConsulta()
        {
            // An empty article code fails with BadRequest and a fixed message.
            var resposta = new WsFaturacaoProdutos(bd.Acesso("509000073")).ExistemDocumentosCertificadosArtigo("");
            Assert.False(resposta.Success);
            Assert.Equal("Código do artigo não definido", resposta.Message);
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, resposta.StatusCode);
        }

        [Fact]
        public void CatalogoLocalEnviadoParaOFaturador()
        {
            var acesso = bd.Acesso("509000074");
            var artigos = new API.V1.ArtigosServicos(bd.Cnn);
            artigos.Save(Artigo("VIS074", "Visita de estudo", 32.5, 23));
            artigos.Save(Artigo("MAT074", "Material escolar", 18, 6));
            // An article without a reference is stored locally; Save returns its id, used to
            // delete it at the end.
            int semReferencia = artigos.Save(Artigo("", "Cacifo 074", 10, 23));

            // CriaProdutosNoPrimavera returns the refusal messages; an article with no reference
            // is named by its description.
            var recusados = new Services.ProdutosService(bd.Cnn).CriaProdutosNoPrimavera();
            Assert.Contains("O artigo Cacifo 074 não tem referência", recusados);
            string msg;
            var noFaturador = new WsFaturacaoProdutos(acesso).GetProdutosListaIds(new List<string> { "VIS074", "MAT074" }, out msg);
            // Sorted before comparing, and formatted with the invariant culture so 32.5 prints
            // with a dot.
            Assert.Equal(new[] { "Material escolar 18 6", "Visita de estudo 32.5 23" },
                noFaturador.Select(a => a.Descricao + " " + a.Preco.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + a.Iva).OrderBy(x => x));
            // The local table lives in the shared database, so this compares the remote catalogue
            // with every distinct non-empty reference stored there, not only the two saved above.
            Assert.Equal(artigos.Get(false).Select(a => a.Referencia).Where(r => r != "").Distinct().OrderBy(r => r),
                new WsFaturacaoProdutos(acesso).GetProdutos(out msg).Select(a => a.Referencia).OrderBy(r => r));

            artigos.Delete(semReferencia);
            // Once the unreferenced article is deleted, its refusal no longer appears.
            Assert.DoesNotContain("O artigo Cacifo 074 não tem referência", new Services.ProdutosService(bd.Cnn).CriaProdutosNoPrimavera());
        }

        [Fact]
        public void FamiliasESubfamiliasNoFaturador()
        {
            var familias = new WsFamiliasService(bd.Acesso("509000075"));
            string msg;
            familias.SaveFamilias(new Familias { Familia = "PRP", Descricao = "Propinas" }, out msg);
            Assert.Equal("Família PRP gravada", msg);
            familias.SaveFamilias(new Familias { Familia = "CNT", Descricao = "Cantina" }, out msg);
            // Saving CNT a second time changes its description; the list below shows it keeps Id
            // 2.
            familias.SaveFamilias(new Familias { Familia = "CNT", Descricao = "Refeitório" }, out msg);
            familias.SaveSubFamilias(new SubFamilias { Familia = "PRP", SubFamilia = "MEN", Descricao = "Mensalidades" }, out msg);
            familias.SaveSubFamilias(new SubFamilias { Familia = "CNT", SubFamilia = "ALM", Descricao = "Almoços" }, out msg);
            // A subfamily under a family that does not exist is refused.
            familias.SaveSubFamilias(new SubFamilias { Familia = "TRP", SubFamilia = "BUS", Descricao = "Autocarro" }, out msg);
            Assert.Equal("A família TRP não existe", msg);

            Assert.Equal(new[] { "1 PRP Propinas", "2 CNT Refeitório" }, familias.GetFamilias(out msg).Select(f => f.Id + " " + f.Familia + " " + f.Descricao));
            Assert.Equal(new[] { "PRP/MEN", "CNT/ALM" }, familias.GetSubFamilias(out msg).Select(s => s.Familia + "/" + s.SubFamilia));

            // ApagarFamilias returns the message. A family that still has subfamilies stays, until
            // ALM is removed.
            Assert.Equal("A família CNT tem subfamílias e não pode ser apagada", familias.ApagarFamilias(new Familias { Familia = "CNT" }, out msg));
            Assert.Equal("Subfamília CNT/ALM apagada", familias.ApagarSubFamilias(new SubFamilias { Familia = "CNT", SubFamilia = "ALM" }, out msg));
            Assert.Equal("A subfamília CNT/ALM não existe", familias.ApagarSubFamilias(new SubFamilias { Familia = "CNT", SubFamilia = "ALM" }, out msg));
            Assert.Equal("Família CNT apagada", familias.ApagarFamilias(new Familias { Familia = "CNT" }, out msg));
            Assert.Equal(new[] { "PRP" }, familias.GetFamilias(out msg).Select(f => f.Familia));
            Assert.Equal(new[] { "PRP/MEN" }, familias.GetSubFamilias(out msg).Select(s => s.Familia + "/" + s.SubFamilia));
        }
    }
}
