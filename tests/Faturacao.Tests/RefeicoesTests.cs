/*
 * Registers canteens and dated meal records for school esc1 on the canteen endpoint, then reads
 * them through SIGEservice. The service sums a month's meals per process, canteen and fine flag.
 * The totals are mapped to products through ConfProdutoCicloService, keyed by level and canteen. A
 * sync log entry is then written and read back through LogsService, with its details kept as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Services;
using ServiceStack;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>Meals consumed in the canteen, read from the SIGE canteen stand-in, their products and the sync log.</summary>
    [Collection("Escola")]
    public class RefeicoesTests
    {
        private readonly BaseDados bd;

        public RefeicoesTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void RefeicoesDoMesSomadasPorProcessoRefeitorioEMulta()
        {
            Servers.Refeitorio.RegistarRefeitorio("esc1", 901, "Refeitório Central");
            Servers.Refeitorio.RegistarRefeitorio("esc1", 902, "Bar & Snack");
            // process, canteen, booked, eaten, fine
            Servers.Refeitorio.RegistarRefeicoes("esc1", new DateTime(2026, 3, 2), 1001, 901, 1, 1, false);
            Servers.Refeitorio.RegistarRefeicoes("esc1", new DateTime(2026, 3, 3), 1001, 901, 1, 1, false);
            // Not booked but eaten on the same day, so it adds 1 to process 1001 at 901 under fine
            // true.
            Servers.Refeitorio.RegistarRefeicoes("esc1", new DateTime(2026, 3, 3), 1001, 901, 0, 1, false);
            Servers.Refeitorio.RegistarRefeicoes("esc1", new DateTime(2026, 3, 5), 1002, 902, 2, 2, false);
            Servers.Refeitorio.RegistarRefeicoes("esc1", new DateTime(2026, 3, 12), 1002, 902, 1, 1, false);
            // Booked but not eaten, so it adds nothing.
            Servers.Refeitorio.RegistarRefeicoes("esc1", new DateTime(2026, 3, 13), 1002, 902, 1, 0, false);
            // Flagged as a fine even though it was booked and eaten, so it counts under fine true.
            Servers.Refeitorio.RegistarRefeicoes("esc1", new DateTime(2026, 3, 31), 1002, 901, 1, 1, true);
            // An April meal, outside the month read.
            Servers.Refeitorio.RegistarRefeicoes("esc1", new DateTime(2026, 4, 1), 1002, 901, 1, 1, false);
            var sige = new Services.SIGEservice(Servers.Refeitorio.Endereco(bd.Servidor, "esc1"));

            Assert.Equal(new Dictionary<long, string> { { 901, "Refeitório Central" }, { 902, "Bar & Snack" } }, sige.GetTipoRefeicoes());
            // Reads March 2026.
            var resp = sige.GetRefeicoesSIGE(2026, 3);
            Assert.True(resp.Success, resp.Message);
            // A meal eaten without booking counts as a fine; a booked meal not eaten is dropped.
            Assert.Equal(new[] { "1001#901#False=2", "1001#901#True=1", "1002#901#True=1", "1002#902#False=3" },
                resp.Dados.Select(r => r.processo + "#" + r.TipoRefeicaoID + "#" + r.ComMulta + "=" + r.consumidas).OrderBy(x => x));

            // The meal product of each total, for the students' level 7.
            var confs = new ConfProdutoCicloService();
            // Product 31 is set for canteen 901 and product 32 for canteen 902, both at level 7.
            confs.SaveConf(new ConfProdutoCiclo(0, 31, 7, 4.5, 901, true, 1.5), "ana");
            confs.SaveConf(new ConfProdutoCiclo(0, 32, 7, 2.0, 902, false, 0), "ana");
            var produtos = confs.GetDcIdNivelTipoRefeicaoProduto();
            // Three totals are at canteen 901 and one at 902, hence 31, 31, 31, 32.
            Assert.Equal(new[] { 31, 31, 31, 32 }, resp.Dados.OrderBy(r => r.TipoRefeicaoID).Select(r => produtos[ConfProdutoCiclo.GetKeyCicloTipoRefeicao(7, r.TipoRefeicaoID)].IdProduto));

            var logs = new Logs.LogsService();
            // The details text carries the number of totals, 4 here.
            logs.GravaLogSincRefeicoesConsumidas("5", "SincRefeicoes", "Março 2026: " + resp.Dados.Count + " totais", "ana");
            var log = logs.GetSincRefeicoesSIGE().Single(x => x.FromMenu == "SincRefeicoes");
            // The stored description is not the menu value passed in. DataMember holds JSON that
            // FromJson reads back into RefeicoesConsumidas.
            Assert.Equal(new[] { "5", "Sinc. Refeicoes Consumidas SIGE", "Março 2026: 4 totais" },
                new[] { log.IDUtilizador, log.ActionDetailsDescription, log.DataMember.FromJson<Logs.Models.RefeicoesConsumidas>().Detalhes });
        }
    }
}
