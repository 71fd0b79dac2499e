/*
 * Saves settings records through their API classes, each built on the fixture's connection, and
 * reads them back. The records are the payment-reference configuration, general settings, fines,
 * the action log and per-document observations.
 */
using System.Linq;
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.ExternalServices.Domain;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class ConfiguracoesTests
    {
        private readonly BaseDados bd;

        public ConfiguracoesTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void IFTHENPAYGuardaEDevolveAConfiguracao()
        {
            var api = new IFTHENPAYConfigAPI(bd.Cnn);
            // Get can return null when nothing is stored yet, in which case a new configuration is
            // filled instead.
            var conf = api.Get() ?? new IFTHENPAYConfig();
            conf.Enidade = "11604";
            conf.Subentidade = "999";
            conf.Ativo = true;

            var gravada = api.Save(conf);
            Assert.Equal("11604", gravada.Enidade);
            Assert.True(api.Get().Ativo);
        }

        [Fact]
        public void ConfiguracoesGeraisDevolveOUltimoRegisto()
        {
            var api = new APIConfiguracoesGerais(bd.Cnn);
            // After two saves, Get returns the values of the later one.
            api.Save(new ConfiguracoesGerais() { ModoPagPorDefeito = "NUM" });
            api.Save(new ConfiguracoesGerais() { ModoPagPorDefeito = "MB", DecArred = 2 });

            Assert.Equal("MB", api.Get().ModoPagPorDefeito);
            Assert.Equal(2, api.Get().DecArred);
        }

        [Fact]
        public void MultasGuardaLeEApaga()
        {
            var api = new APIMultas(bd.Cnn);
            var multa = api.Save(new Multa() { DiaDe = 1, DiaAte = 10, ByMontante = true, Montante = 2.5m });

            Assert.Equal(2.5m, api.Get(multa.Id).Montante);
            Assert.Contains(api.GetAll(), x => x.Id == multa.Id);
            api.Delete(multa.Id);
            Assert.Null(api.Get(multa.Id));
        }

        [Fact]
        public void FacLogGuardaTodos()
        {
            var api = new APIFacLog(bd.Cnn);
            var log = new FacLog() { log = "emitiu FA 2026/1", FKUtilizador = 3 };
            // The same object is saved twice with a changed text; afterwards exactly one record of
            // user 3 carries the second text.
            api.Save(log);
            log.log = "anulou FA 2026/1";
            api.Save(log);

            Assert.Single(api.GetAll(), x => x.FKUtilizador == 3 && x.log == "anulou FA 2026/1");
        }

        [Fact]
        public void ObservacoesDosDocumentos()
        {
            var api = new APIDocumentoObservacoes(bd.Cnn);
            api.Save(new DocumentoObservacoes() { IdDoc = "FA.2026.1", Observacao = "pago em mão" });
            // A second observation for FA.2026.1 is saved, yet Get still returns the first, and an
            // unknown id gives null.
            api.Save(new DocumentoObservacoes() { IdDoc = "FA.2026.1", Observacao = "recibo entregue" });
            api.Save(new DocumentoObservacoes() { IdDoc = "FA.2026.2", Observacao = "" });

            Assert.Equal("pago em mão", api.Get("FA.2026.1").Observacao);
            Assert.Null(api.Get("FA.2026.9"));
            var ids = api.GetIdsDocComObservacoes();
            Assert.Contains("FA.2026.1", ids);
            // A blank observation does not count as the document having one.
            Assert.DoesNotContain("FA.2026.2", ids);
        }
    }
}
