using System;
using System.IO;
using System.Linq;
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
            API.API.ResetInitialization();
            new MandatosCliente(bd.Cnn);

            Assert.Equal(2, new VersionedHistoryRegistry("SistemaDeFaturacao").GetLastVersion().Version);
            Assert.Equal(2L, Convert.ToInt64(bd.Escalar("SELECT COUNT(*) FROM VersionedHistory WHERE Sistema = @p0", "SistemaDeFaturacao")));

            API.API.ResetInitialization();
            new DadosDoCredor(bd.Cnn);
            new FichSEPA(bd.Cnn);

            Assert.Equal(2L, Convert.ToInt64(bd.Escalar("SELECT COUNT(*) FROM VersionedHistory WHERE Sistema = @p0", "SistemaDeFaturacao")));
        }

        [Fact]
        public void MigracaoV1CriaAsTabelasQueOSchemaApiVeEAltera()
        {
            foreach (var tabela in new[] { "FATURACAO_Agenda", "FATURACAO_LinhaAgenda", "FATURACAO_DocumentoDeVenda", "FATURACAO_MBWayPedidos", "LogFat", "ReferenciaGeradaDocFat" })
                Assert.Equal(1L, Convert.ToInt64(bd.Escalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0", tabela)));
            using (var db = BaseService.DBFactory.Open())
                Assert.True(db.TableHasColumn("FATURACAO_Agenda", "IdAluno"));

            // The column is added on a database of its own, so the shared one keeps its tables.
            var ficheiro = Path.Combine(Path.GetTempPath(), "faturacao-schema-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                using (var db = new OrmLiteConnectionFactory("Data Source=" + ficheiro, SqlServerDialect.Provider).Open())
                {
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "CREATE TABLE FATURACAO_Agenda (ID INTEGER PRIMARY KEY, IdAluno INTEGER)";
                        cmd.ExecuteNonQuery();
                    }
                    Assert.False(db.ColumnExists<Agenda>("Periodicidade"));
                    var campo = ModelDefinition<Agenda>.Definition.FieldDefinitions.Single(f => f.FieldName == "Periodicidade");
                    db.AddColumnIfNotExists<Agenda>(campo);
                    db.AddColumnIfNotExists<Agenda>(campo);
                    Assert.True(db.ColumnExists<Agenda>("Periodicidade"));
                }
            }
            finally
            {
                File.Delete(ficheiro);
            }
        }
    }
}
