using System;
using System.Linq;
using Faturacao.API.V2;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class SEPATests
    {
        private readonly BaseDados bd;

        public SEPATests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static Mandatos Mandato(string nif, int idAluno)
        {
            return new Mandatos(0, "PT50000201231234567890154", "CGDIPTPL", new DateTime(2026, 9, 1), idAluno, 7, false, "Propinas", nif, "Ana Silva", "RCUR");
        }

        [Fact]
        public void MandatosGuardaAtivaUmPorNIFEApaga()
        {
            var api = new MandatosCliente(bd.Cnn);
            var m1 = api.Save(Mandato("200000001", 1));
            var m2 = api.Save(Mandato("200000001", 2));
            var outro = api.Save(Mandato("200000002", 3));
            Assert.True(m1.Id > 0 && m2.Id > m1.Id);
            Assert.Equal(2, api.GetNIF("200000001").Count);

            api.SetAtivo(m1.Id);
            api.SetAtivo(m2.Id);
            Assert.Equal(m2.Id, api.GetNIFAtivo("200000001").Id);
            Assert.Single(api.GetNIF("200000001"), x => x.AutorizacaoAtiva);
            Assert.Null(api.GetNIFAtivo("200000002"));

            Assert.Contains(api.GetAtivosPrimeiraCobranca(), x => x.Id == m2.Id);
            api.MudaEstadoTipoCobranca(new System.Collections.Generic.List<int> { m2.Id });
            Assert.Equal("RCUR", api.Get(m2.Id).EstadoEnvio);
            Assert.DoesNotContain(api.GetAtivosPrimeiraCobranca(), x => x.Id == m2.Id);

            api.Delete(outro.Id);
            Assert.Null(api.Get(outro.Id));
            Assert.Contains(api.Get(), x => x.Id == m1.Id);
        }

        [Fact]
        public void DadosDoCredorGuardaELe()
        {
            var api = new DadosDoCredor(bd.Cnn);
            var credor = api.Save(new DadosCredor(0, "Escola Básica", "PT12ZZZ123456", "PT50000201231234567890154", "CGDIPTPL"));
            credor.NomeCredor = "Escola Básica de Teste";
            api.Save(credor);

            var lido = api.Get(credor.Id);
            Assert.Equal("Escola Básica de Teste", lido.NomeCredor);
            Assert.Equal("PT12ZZZ123456", lido.NumSEPA);
        }

        [Fact]
        public void FicheiroSEPARecebeIdEMsgId()
        {
            var api = new FichSEPA(bd.Cnn);
            var data = new DateTime(2026, 10, 5, 9, 30, 0);
            var fich = api.Save(new FicheiroSEPA(0, "sepa.xml", data, "/tmp/sepa.xml"));

            Assert.True(fich.Id > 0);
            Assert.Equal("20261005093000-" + fich.Id, api.Get(fich.Id).MsgId);
            Assert.Equal(fich.Id, api.GetMaxId());

            api.Delete(fich.Id);
            Assert.Null(api.Get(fich.Id));
            Assert.True(api.GetMaxId() < fich.Id);
        }

        [Fact]
        public void ContasBancariasValidadasAntesDoFicheiro()
        {
            new DadosDoCredor(bd.Cnn).Save(new DadosCredor(1, "Escola Básica", "PT12ZZZ123456", "PT50000201231234567890154", "CGDIPTPL"));
            var mandatos = new MandatosCliente(bd.Cnn);
            var bom = mandatos.Save(Mandato("200000011", 11));
            var mau = mandatos.Save(new Mandatos(0, "PT50 0002 0123 1234 5678 9015 5", "CGD", new DateTime(2026, 9, 1), 12, 7, false, "Propinas", "200000012", "Rui Mau", "RCUR"));
            mandatos.SetAtivo(bom.Id);
            mandatos.SetAtivo(mau.Id);

            var erros = new Faturacao.Services.FaturacaoService().ValidaContasBancarias(new System.Collections.Generic.List<string> { "200000011", "200000012" }, bd.Cnn);

            Assert.Equal(2, erros.Count);
            Assert.Contains("Rui Mau", erros[0]);
            Assert.EndsWith("Tem o IBAN inválido.", erros[0]);
            Assert.EndsWith("Tem o B.I.C inválido.", erros[1]);
        }
    }
}
