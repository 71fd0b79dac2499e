/*
 * Checks catalogue pieces kept in the local database: families and subfamilies through
 * APIFamilias, the meal product per level and meal type through ConfProdutoCicloService, and staff
 * permissions through APIPermissoes. ConfProdutoCicloService takes no connection string and works
 * on the connection the fixture's constructor set up.
 */
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V2;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Services;
using Faturacao.ExternalServices.Domain;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class CatalogoTests
    {
        private readonly BaseDados bd;

        public CatalogoTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void FamiliasESubfamilias()
        {
            var api = new APIFamilias(bd.Cnn);
            var propinas = api.SaveFamilia(new Familias() { Familia = "PRP", Descricao = "Propinas" });
            var cantina = api.SaveFamilia(new Familias() { Familia = "CNT", Descricao = "Cantina" });
            api.SaveSubFamilia(new SubFamilias() { Familia = "PRP", SubFamilia = "MEN", Descricao = "Mensalidades" });
            api.SaveSubFamilia(new SubFamilias() { Familia = "CNT", SubFamilia = "ALM", Descricao = "Almoços" });

            Assert.Equal(new[] { "MEN" }, api.GetSubFamilias("PRP").Select(x => x.SubFamilia));
            // Locally, a family is deleted even though subfamily ALM was saved under it.
            api.ApagaFamilia(cantina);
            Assert.DoesNotContain(api.GetFamilias(), x => x.Id == cantina.Id);
            Assert.Contains(api.GetFamilias(), x => x.Id == propinas.Id && x.Descricao == "Propinas");
        }

        [Fact]
        public void ProdutoDeRefeicaoPorNivelETipo()
        {
            var srv = new ConfProdutoCicloService();
            var antiga = srv.SaveConf(new ConfProdutoCiclo(0, 10, 2, 3.5, 1, false, 0), "ana");
            // Products 10 and 11 are both configured for key (2, 1); the dictionary maps that key
            // to 11, the one saved later.
            var nova = srv.SaveConf(new ConfProdutoCiclo(0, 11, 2, 4.0, 1, true, 0.5), "ana");
            srv.SaveConf(new ConfProdutoCiclo(0, 12, 3, 4.0, 1, false, 0), "ana");

            var dc = srv.GetDcIdNivelTipoRefeicaoProduto();
            Assert.Equal(11, dc[ConfProdutoCiclo.GetKeyCicloTipoRefeicao(2, 1)].IdProduto);
            Assert.Equal(12, dc[ConfProdutoCiclo.GetKeyCicloTipoRefeicao(3, 1)].IdProduto);
            // The sixth argument, true for this configuration, is read back as ComMulta.
            Assert.True(srv.GetId(nova.ID).ComMulta);

            srv.Remove(antiga.ID);
            Assert.Null(srv.GetId(antiga.ID));
        }

        [Fact]
        public void PermissoesDoPessoal()
        {
            var api = new APIPermissoes(bd.Cnn);
            // The permissions table is shared across tests, so it is emptied first and the
            // "nothing saved" check starts from zero.
            api.DeleteAll();
            Assert.False(api.HaConfiguracoesGuardadas());

            api.SaveAll(new List<PermissaoFuncionario>
            {
                new PermissaoFuncionario(0, 5, TipoFuncionalidade.CriarFA, true),
                new PermissaoFuncionario(0, 5, TipoFuncionalidade.CriarNC, false),
                new PermissaoFuncionario(0, 6, TipoFuncionalidade.CriarFA, true)
            });

            Assert.True(api.HaConfiguracoesGuardadas());
            // Get(5) returns only employee 5's two rows, not employee 6's.
            var doFuncionario = api.Get(5);
            Assert.Equal(2, doFuncionario.Count);
            Assert.False(doFuncionario.Single(x => x.Funcionalidade == TipoFuncionalidade.CriarNC).Permite);
            api.DeleteAll();
            Assert.Empty(api.Get());
        }
    }
}
