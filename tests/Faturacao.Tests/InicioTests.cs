using System;
using Faturacao.API.V2;
using InovarMais.Core;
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
            Assert.Equal(2L, Convert.ToInt64(bd.Escalar("SELECT COUNT(*) FROM VersionedHistory WHERE Sistema = 'SistemaDeFaturacao'")));

            API.API.ResetInitialization();
            new DadosDoCredor(bd.Cnn);
            new FichSEPA(bd.Cnn);

            Assert.Equal(2L, Convert.ToInt64(bd.Escalar("SELECT COUNT(*) FROM VersionedHistory WHERE Sistema = 'SistemaDeFaturacao'")));
        }
    }
}
