/*
 * Runs two xUnit tests against the one NIF held in Nif. Each test gets its access from the shared
 * BaseDados fixture of the "Escola" collection and builds service clients on it. The first test
 * checks VAT codes, payment modes and current-account document types. The second saves families
 * and products, reads them back, removes one and then reads the company data. The TB prefix on
 * saved codes and descriptions keeps these rows apart from the seeded ones in later lookups.
 */
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Tables, products, families, company data and connectivity through the SIGE routes of the invoicing stand-in.</summary>
    [Collection("Escola")]
    public class SigeTabelasTests
    {
        private const string Nif = "5417187526";
        private readonly BaseDados bd;

        /// <summary>
        /// xUnit injects the fixture shared by the Escola collection, so the data it holds outlives
        /// each test instance.
        /// </summary>
        public SigeTabelasTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void TabelasDoSige()
        {
            var acesso = bd.Acesso(Nif);
            var docs = new WsFaturacaoDocumentosV2(acesso);
            string msg = "";
            // SIGE numbers the VAT codes; the rate stays the table's.
            Assert.Equal(new[] { "1 23", "2 6", "3 0", "4 0" }, docs.GetCodigosIVA(ref msg).Select(c => c.CodIva + " " + c.Taxa));

            var v3 = new WsFaturacaoDocumentosV3(acesso);
            // IdExterno is a string, so it is parsed as long before taking the maximum; if the
            // largest id is 4, the new cheque must get 5.
            long ultimo = docs.GetModosPagamento(ref msg).Max(m => long.Parse(m.IdExterno));
            var cheque = v3.GravaModoPagamento(new ModosPagamento { CodMov = "TBCHQ", Desc = "Cheque" });
            Assert.True(cheque.Success, cheque.Message);
            Assert.Equal((ultimo + 1).ToString(), cheque.Dados.IdExterno);
            // Saving the same CodMov again changes only the description and keeps the id, rather
            // than adding a second row.
            Assert.Equal(cheque.Dados.IdExterno, v3.GravaModoPagamento(new ModosPagamento { CodMov = "TBCHQ", Desc = "Cheque bancário" }).Dados.IdExterno);
            var modos = docs.GetModosPagamento(ref msg);
            // Single throws if a CodMov appears twice, so these two lookups also prove the second
            // save created no duplicate.
            Assert.Equal("1 Numerário", modos.Where(m => m.CodMov == "NUM").Select(m => m.IdExterno + " " + m.Desc).Single());
            Assert.Equal(cheque.Dados.IdExterno + " Cheque bancário", modos.Where(m => m.CodMov == "TBCHQ").Select(m => m.IdExterno + " " + m.Desc).Single());

            // Dados is keyed by the document type code, with the description as value.
            var tipos = v3.GetTiposParaDocumentosContaCorrente();
            Assert.True(tipos.Success, tipos.Message);
            Assert.Equal("Débito em conta corrente", tipos.Dados["FAC"]);
            Assert.Equal("Regularização de conta corrente", v3.GetTipoDocContaCorrente("RGC").Dados.Descricao);
            // An unknown code is reported through Message instead of throwing.
            Assert.Equal("Tipo de documento não encontrado", v3.GetTipoDocContaCorrente("TBX").Message);
        }

        [Fact]
        public void ProdutosFamiliasEEmpresaNoSige()
        {
            var acesso = bd.Acesso(Nif);
            var familias = new WsFamiliasService(acesso);
            string msg = "";
            var propinas = new Familias { Descricao = "TB Propinas" };
            var cantina = new Familias { Descricao = "TB Cantina" };
            // SaveFamilias writes the assigned code back into Familia on the passed object, which
            // is why the codes are read from propinas and cantina after the calls; consecutive
            // saves get consecutive codes.
            familias.SaveFamilias(propinas, out msg);
            familias.SaveFamilias(cantina, out msg);
            Assert.Equal(int.Parse(propinas.Familia) + 1, int.Parse(cantina.Familia));
            // A new object carrying an existing code renames that family instead of creating
            // another.
            familias.SaveFamilias(new Familias { Familia = cantina.Familia, Descricao = "TB Refeitório" }, out msg);
            var lidas = familias.GetFamilias(out msg).ToDictionary(f => f.Familia, f => f.Descricao);
            Assert.Equal(new[] { "TB Propinas", "TB Refeitório" }, new[] { lidas[propinas.Familia], lidas[cantina.Familia] });
            // A family SIGE does not have is refused: the reason is given and its code kept.
            var perdida = new Familias { Familia = "999999", Descricao = "TB Perdida" };
            familias.SaveFamilias(perdida, out msg);
            // The message and the unchanged code are joined with a space so both are checked in
            // one assertion.
            Assert.Equal("A família 999999 não existe 999999", msg + " " + perdida.Familia);

            var produtos = new WsFaturacaoProdutos(acesso);
            // The VAT code is found by its rate of 23 rather than written in, because the code
            // number comes from the table.
            string normal = new WsFaturacaoDocumentosV2(acesso).GetCodigosIVA(ref msg).First(c => c.Taxa == 23).CodIva;
            // TBALM is saved twice; the second save replaces the price, so the read-back shows
            // 5.25.
            foreach (var a in new[] { Artigo("TBPROP", "Propina", 120, propinas.Familia, normal), Artigo("TBALM", "Almoço", 4.5, cantina.Familia, normal), Artigo("TBALM", "Almoço", 5.25, cantina.Familia, normal) })
                Assert.True(produtos.GuardarProduto(a).Success);
            var errado = produtos.GuardarProduto(Artigo("TBBUS", "Autocarro", 30, "999999", normal));
            Assert.Equal("A família 999999 do produto TBBUS não existe", errado.Message);

            var almoco = produtos.GetProduto("TBALM", out msg);
            Assert.Equal(new object[] { 5.25, 23, cantina.Familia }, new object[] { almoco.Preco, almoco.Iva, almoco.Familia });
            var meus = produtos.GetProdutos(out msg).Where(a => a.Referencia == "TBPROP" || a.Referencia == "TBALM").ToList();
            // Order follows first save, and the ids below are consecutive, so saving TBALM a
            // second time kept its id.
            Assert.Equal(new[] { "TBPROP", "TBALM" }, meus.Select(a => a.Referencia));
            Assert.Equal(long.Parse(meus[0].IdExterno) + 1, long.Parse(meus[1].IdExterno));
            Assert.True(produtos.RemoveProduto("TBPROP", out msg), msg);
            // After removal GetProduto returns null rather than a product or an exception.
            Assert.Null(produtos.GetProduto("TBPROP", out msg));

            var mapas = new WsFaturacaoMapasV2(acesso);
            var empresa = mapas.GetDadosEmpresa();
            Assert.True(empresa.Success, empresa.Message);
            // CapitalSocial is compared as the decimal 5000m, because boxed values only compare
            // equal when their types match too.
            Assert.Equal(new object[] { Nif, 5000m, "1000-001" }, new object[] { empresa.Dados.Contribuinte, empresa.Dados.CapitalSocial, empresa.Dados.CodPostal });
            Assert.Equal("Escola Básica do Exemplo", mapas.GetNomeEmpresaFaturacao());
        }

        /// <summary>A product without a rate of its own: SIGE gives it the rate of its VAT code.</summary>
        private static Artigos Artigo(string referencia, string descricao, double preco, string familia, string codIva)
        {
            // Only reference, description, price, family and VAT code vary; every other argument
            // is fixed, including the unit "UN".
            return new Artigos(0, descricao, referencia, preco, 0, "", "UN", true, familia, "", false, codIva, 0);
        }
    }
}
