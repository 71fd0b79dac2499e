/*
 * Checks the schema migrations that the API facades run on first use. After ResetInitialization,
 * the first facade built runs them up to version 2, and later facades, even after another reset,
 * add no history rows. It also checks that the version 1 migration created the expected tables
 * with an ID column.
 */
using System;
using Faturacao.API.V2;
using Faturacao.DBASE;
using Faturacao.DBASE.Models.Agenda;
using InovarMais.Core;
using ServiceStack.OrmLite;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class InicioTests
    {
        private readonly BaseDados bd;

        public InicioTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void PrimeiraFachadaCorreAsMigracoesUmaVez()
        {
            // Resetting makes the next facade constructor run initialization again.
            API.API.ResetInitialization();
            new MandatosCliente(bd.Cnn);

            Assert.Equal(2, new VersionedHistoryRegistry("SistemaDeFaturacao").GetLastVersion().Version);
            Assert.Equal(2L, Convert.ToInt64(bd.Escalar("SELECT COUNT(*) FROM VersionedHistory WHERE Sistema = @p0", "SistemaDeFaturacao")));

            API.API.ResetInitialization();
            new DadosDoCredor(bd.Cnn);
            new FichSEPA(bd.Cnn);

            // Still 2 rows: the second reset reran initialization, but the versions already
            // applied were not repeated.
            Assert.Equal(2L, Convert.ToInt64(bd.Escalar("SELECT COUNT(*) FROM VersionedHistory WHERE Sistema = @p0", "SistemaDeFaturacao")));
        }

        [Fact]
        public void MigracaoV1CriaAsTabelasQueOSchemaApiVe()
        {
            using (var db = BaseService.DBFactory.Open())
            {
                foreach (var tabela in new[] { "FATURACAO_Agenda", "FATURACAO_LinhaAgenda", "FATURACAO_DocumentoDeVenda", "FATURACAO_MBWayPedidos", "LogFat", "ReferenciaGeradaDocFat" })
                    Assert.True(db.TableHasColumn(tabela, "ID"), tabela);
                Assert.True(db.ColumnExists<Agenda>("Periodicidade"));
                // The column check is case-sensitive here, so the lowercase name must not match
                // the ID column.
                Assert.False(db.TableHasColumn("FATURACAO_Agenda", "id"));
            }
        }
    }
}
