/*
 * Integration tests for the agenda, invoicing and log services, all run against one shared
 * database fixture. Each test uses its own student ids, seeds its rows through the services or raw
 * SQL, then asserts on what the services read back. The tests cover saving agenda lines and
 * detecting concurrent edits, pruning unbilled lines, and splitting payment plans among guardians.
 * They also cover grouping lines with credit notes, building sale documents per guardian and
 * series, and the audit and email-send logs. The two Linha helpers build lines with fixed filler
 * values; the second adds guardian and plan on top of the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.Logs;
using Faturacao.Logs.Models;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time and receive that collection's shared
    /// fixture, which is how BaseDados reaches the constructor.
    /// </summary>
    [Collection("Escola")]
    public class AgendaTests
    {
        private readonly BaseDados bd;

        public AgendaTests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>
        /// Builds a new line (id 0) whose name and reference are derived from the product id, with
        /// the same date in both date slots and the value repeated in a later slot. Each line gets
        /// a fresh Guid. With an empty idDoc both document fields stay empty, so the line counts as
        /// unbilled. Otherwise it gets the document description "FT A/1" and that id, marking it as
        /// already invoiced.
        /// </summary>
        private static LinhaAgenda Linha(string descricao, int idProduto, DateTime data, double valor, string idDoc = "")
        {
            return new LinhaAgenda(0, 0, 0, idProduto, "Prod" + idProduto, descricao, "REF" + idProduto, 23, data, valor, 0, data, 0, "", valor, 1,
                                   false, 0, "", new DateTime(1900, 1, 1), false, "", "", 0, false, idDoc == "" ? "" : "FT A/1", idDoc, "", Guid.NewGuid().ToString(), "", "", 0, false);
        }

        [Fact]
        public void AgendaGuardaLeEDetetaAlteracaoDeOutro()
        {
            var srv = new AgendaService();
            // Agenda id 0 means a new agenda for student 301, year 2026; the last argument is
            // recorded as CreatedBy.
            int id = srv.SaveAgenda(new Agenda(0, 2026, 301, "245879641"), new List<LinhaAgenda> { Linha("Propina setembro", 1, new DateTime(2026, 9, 1), 120), Linha("Seguro", 2, new DateTime(2026, 9, 1), 15.5) }, "ana");

            Assert.True(id > 0);
            Assert.Equal(id, srv.GetAgenda(301, 2026).ID);
            // Lookup by student and year: the same student in another year has no agenda, so null.
            Assert.Null(srv.GetAgenda(301, 2025));
            Assert.Equal("ana", srv.GetAgenda(id).CreatedBy);
            var linhas = srv.GetLinhasAgendas(id);
            // Values are sorted before comparing because the read order is not asserted.
            Assert.Equal(new[] { 15.5, 120 }, linhas.Select(x => x.Valor).OrderBy(x => x));
            Assert.All(linhas, x => Assert.Equal(id, x.AgendaID));
            // A second new Agenda for the same student and year returns the existing id instead of
            // a new one, and the line count stays at two.
            Assert.Equal(id, srv.SaveAgenda(new Agenda(0, 2026, 301, "245879641"), new List<LinhaAgenda> { Linha("Outra", 3, new DateTime(2026, 10, 1), 9) }, "rui"));
            Assert.Equal(2, srv.GetLinhasAgendas(id).Count);

            // Two independent reads of the same row: one stays stale while the other is edited and
            // saved.
            var antiga = srv.GetAgenda(id);
            var doOutro = srv.GetAgenda(id);
            // No save has happened since the read, so no change is reported.
            Assert.False(srv.VerificaSeHaAlteracoesPorOutroUtilizador(antiga));
            doOutro.NIF = "123456789";
            // Saving the edited copy changes the stored record, so the copy read earlier no longer
            // matches it.
            srv.SaveAgenda(doOutro, linhas, "rui");

            Assert.True(srv.VerificaSeHaAlteracoesPorOutroUtilizador(antiga));
            // The list overload flags the same stale agenda as the single-agenda check.
            Assert.True(srv.VerificaSeHaAlteracoesPorOutroUtilizador(new List<Agenda> { antiga }));
            Assert.False(srv.VerificaSeHaAlteracoesPorOutroUtilizador(srv.GetAgenda(id)));
            // The instance that was saved is not flagged either, so after SaveAgenda it matches
            // the stored state.
            Assert.False(srv.VerificaSeHaAlteracoesPorOutroUtilizador(doOutro));
            Assert.Equal("123456789", srv.GetAgenda(id).NIF);
            Assert.Equal("rui", srv.GetAgenda(id).ModifiedBy);
        }

        [Fact]
        public void GuardarSemLinhaApagaSoAsPorFaturar()
        {
            var srv = new AgendaService();
            // One September line already carries a document id; the October and insurance lines
            // are unbilled.
            int id = srv.SaveAgenda(new Agenda(0, 2026, 302, "245879641"), new List<LinhaAgenda>
            {
                Linha("Propina setembro", 1, new DateTime(2026, 9, 1), 120, "V.FA.31"),
                Linha("Propina outubro", 1, new DateTime(2026, 10, 1), 120),
                Linha("Seguro", 2, new DateTime(2026, 9, 1), 15.5)
            }, "ana");
            var linhas = srv.GetLinhasAgendas(id);
            var manter = linhas.Where(x => x.Descricao == "Propina outubro").ToList();

            // Only the October line is passed back. Saving with the existing agenda returns the
            // same id.
            Assert.Equal(id, srv.SaveAgenda(srv.GetAgenda(id), manter, "ana"));

            var ficou = srv.GetLinhasAgendas(id).OrderBy(x => x.ID).ToList();
            // The invoiced September line survives although it was not in the list, while the
            // unbilled insurance line is gone. Ordering by ID puts the September line, inserted
            // first, ahead.
            Assert.Equal(new[] { "Propina setembro", "Propina outubro" }, ficou.Select(x => x.Descricao));
            Assert.Equal("V.FA.31", ficou[0].IDdoc);
            // The removed line can no longer be fetched by id.
            Assert.Null(srv.GetLinhaAgenda(linhas.Single(x => x.Descricao == "Seguro").ID));
        }

        [Fact]
        public void ProdutosRepetidosComNomeDoAluno()
        {
            // INSERT OR REPLACE lets the seed run again without a key clash; it gives student 303
            // the name used in the message.
            bd.Escalar("INSERT OR REPLACE INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME) VALUES (@p0, @p1, @p2)", 303, 1303, "Beatriz Costa");
            var srv = new AgendaService();
            var data = new DateTime(2026, 11, 1);
            // Three identical canteen lines share product and date, but one is already invoiced;
            // the insurance line is unique.
            int id = srv.SaveAgenda(new Agenda(0, 2026, 303, "245879641"), new List<LinhaAgenda>
            {
                Linha("Cantina", 5, data, 40), Linha("Cantina", 5, data, 40), Linha("Cantina", 5, data, 40, "V.FA.32"), Linha("Seguro", 2, data, 15.5)
            }, "ana");
            var linhas = srv.GetLinhasAgendas(id);

            var msgs = srv.ValidaProdutosRepetidos(linhas, bd.Cnn);

            // The message counts 2, not 3, so the invoiced copy is left out. The date is formatted
            // dd-MM-yyyy and the student name comes from I_IdentAluno.
            Assert.Equal(new[] { "Para o Aluno Beatriz Costa existem (2) produtos iguais para a mesma data (01-11-2026) com a descrição Cantina" }, msgs);
            // A single line has nothing to repeat, so the result is empty.
            Assert.Empty(srv.ValidaProdutosRepetidos(linhas.Where(x => x.Descricao == "Seguro").ToList(), bd.Cnn));
        }

        [Fact]
        public void AuditoriaGravaELeComLogin()
        {
            // Maps user id 9071 to a login, which the log reads are expected to surface.
            bd.Escalar("INSERT OR REPLACE INTO utilizador (PK_Utilizador, Login) VALUES (@p0, @p1)", 9071, "maria.s");
            var logs = new LogsService();
            // Logs plan 44 applied to students 501 and 502; the last argument is empty.
            logs.GravaLogAplicarPlano(44, "9071", "Agendas", new List<int> { 501, 502 }, "");
            logs.GravaLogEmissaoFaturaRecibo(new Faturacao.ExternalServices.Domain.Documento() { IDdoc = "V.FR.9", Numero = 9, TipoDocumento = "FR", Serie = "A" }, "9071", "Faturas", "maria.s");

            // Reads are filtered by user id, so user 9072 gets nothing back.
            var emitidas = logs.GetEmissaoFaturaRecibo("9071").ToList();
            Assert.Single(emitidas);
            Assert.Equal("V.FR.9", emitidas[0].IDDoc);
            // NumDoc is read back as text built from the integer Numero.
            Assert.Equal("9", emitidas[0].NumDoc);
            Assert.Equal("9071", emitidas[0].IDUser);
            Assert.Empty(logs.GetEmissaoFaturaRecibo("9072"));

            // The window runs from today's midnight to a minute ahead so entries just written fall
            // inside. Filtering by user isolates them from other tests' rows.
            var todas = logs.ReadAll(DateTime.Today, DateTime.Now.AddMinutes(1), bd.Cnn).Where(x => x.Log.IDUtilizador == "9071").ToList();
            var plano = todas.Single(x => x.Log.ClassName == "AplicarPlano");
            // The plan log was written with an empty last argument, yet CreatedBy holds the login
            // seeded for user 9071.
            Assert.Equal("maria.s", plano.Log.CreatedBy);
            Assert.Equal("Agendas", plano.Log.FromMenu);
            // Details are one "Key: value" pair per line, with the student ids joined by a comma
            // and a space.
            Assert.Equal("IDPlano: 44" + Environment.NewLine + "IdsAlunos: 501, 502", plano.DetalhesLog);
            Assert.Contains(todas, x => x.Log.ClassName == "EmissaoFaturaRecibo" && x.DetalhesLog.Contains("IDDoc: V.FR.9"));

            // Each entry is named by its own action.
            logs.GravaLogEmissaoRecibo(new Faturacao.ExternalServices.Domain.Documento() { IDdoc = "V.RE.4", Numero = 4, TipoDocumento = "RE", Serie = "R" }, "9074", "Recibos", "maria.s");
            // Written under a separate user id, 9074, so the read below sees only these two
            // entries.
            logs.GravaLogAuxInserirDocumentoAgenda(new Faturacao.ExternalServices.Domain.Documento() { IDdoc = "V.FA.5", Numero = 5, TipoDocumento = "FA", Serie = "A" }, 77, "9074", "Agendas", "Fatura posta na agenda", "maria.s");
            var acoes = logs.ReadAll(DateTime.Today, DateTime.Now.AddMinutes(1), bd.Cnn).Where(x => x.Log.IDUtilizador == "9074").ToList();
            Assert.Equal("Emissão de recibo", acoes.Single(x => x.Log.ClassName == "EmissaoRecibo").Log.ActionDetailsDescription);
            Assert.Equal("Auxilio Inseriu documento na agenda", acoes.Single(x => x.Log.ClassName == "AuxInseriuDocAgenda").Log.ActionDetailsDescription);
        }

        /// <summary>
        /// Saves a guardian for the student with share perc, fixed relationship fields and an email
        /// built from the lower-cased first word of the name; returns the new guardian's id.
        /// </summary>
        private int GravaResponsavel(int idAluno, string nome, string nif, double perc, bool inativo = false)
        {
            return new ResponsaveisFinanceiros(bd.Cnn).Save(new Responsavel(0, idAluno, nome, nif, perc, false, "PAI", "", nome.Split(' ')[0].ToLower() + "@example.pt", "", "", "", "Pai", inativo, "", ""), "ana");
        }

        /// <summary>
        /// Calls whose fifth argument is an int bind here, and calls with a string fifth argument
        /// bind to the first overload. idPlano 0 means the line belongs to no plan.
        /// </summary>
        private static LinhaAgenda Linha(string descricao, int idProduto, DateTime data, double valor, int idResponsavel, int idPlano = 0, string idDoc = "")
        {
            var l = Linha(descricao, idProduto, data, valor, idDoc);
            l.IdResponsavel = idResponsavel;
            l.IdPlano = idPlano;
            return l;
        }

        [Fact]
        public void AplicarPlanoDivideLinhasPelosResponsaveisERegeneraSemAsExpiradas()
        {
            var artigos = new ArtigosServicos(bd.Cnn);
            // Articles priced 200 and 40; their ids feed the plan lines.
            int propina = artigos.Save(new Artigos(0, "Propina", "PRP7301", 200, 0, "M07", "UN", true, "", "", false, "ISE", 0));
            int seguro = artigos.Save(new Artigos(0, "Seguro", "SEG7301", 40, 0, "M07", "UN", true, "", "", false, "ISE", 0));
            int pai = GravaResponsavel(7301, "Paulo Matos", "273010011", 50);
            int mae = GravaResponsavel(7301, "Sara Matos", "273010022", 50);
            var planos = new PlanosDePagamento(bd.Cnn);
            // Tuition runs from September to June and insurance ends on 31 October 2031, which
            // matters for the regeneration below.
            var plano = new PlanoPagamento(0, "Plano 7301", 2031, new List<LinhasPlano>
            {
                new LinhasPlano(0, propina, "Propina", 200, 0, new DateTime(2031, 9, 1), new DateTime(2032, 6, 30), "Propina setembro", 0, "PRP7301", false, 0, DateTime.MinValue, false, 0, DateTime.MinValue, 0),
                new LinhasPlano(0, seguro, "Seguro", 40, 0, new DateTime(2031, 9, 1), new DateTime(2031, 10, 31), "Seguro escolar", 0, "SEG7301", false, 0, DateTime.MinValue, false, 0, DateTime.MinValue, 0)
            });
            // The first save assigns plan.Id. The lines are then tagged with it and saved again so
            // each carries its plan.
            planos.Save(plano);
            plano.LinhasPlano.ForEach(x => x.IdPlano = plano.Id);
            planos.Save(plano);
            var srv = new AgendaService();

            // Applies the plan for student 7301 from 1 September 2031 and returns the agenda it
            // wrote.
            var agenda = srv.AplicarPlano(plano.Id, 7301, 2031, new DateTime(2031, 9, 1), "273019999", false, false, bd.Cnn, "ana");

            var linhas = srv.GetLinhasAgendas(agenda.ID);
            // Two plan lines times two guardians gives 4 lines, still totalling 240 (200 + 40).
            Assert.Equal(4, linhas.Count);
            Assert.Equal(240.00, Math.Round(linhas.Sum(x => x.Valor), 2));
            // Each 50% guardian gets half of each line: 20 of the insurance and 100 of the
            // tuition.
            Assert.Equal(new[] { 20.0, 100 }, linhas.Where(x => x.IdResponsavel == pai).Select(x => x.Valor).OrderBy(x => x));
            Assert.Equal(new[] { 20.0, 100 }, linhas.Where(x => x.IdResponsavel == mae).Select(x => x.Valor).OrderBy(x => x));
            Assert.All(linhas, x => Assert.Equal(plano.Id, x.IdPlano));
            // A student whose only guardian takes no share keeps the plan's lines, at guardian 0.
            GravaResponsavel(7309, "Rita Matos", "273090011", 0);
            var semQuota = srv.GetLinhasAgendas(srv.AplicarPlano(plano.Id, 7309, 2031, new DateTime(2031, 9, 1), "273099999", false, false, bd.Cnn, "ana").ID);
            // Two lines, one per plan line, both left at guardian 0 with the full 240.
            Assert.Equal(new[] { 0, 0 }, semQuota.Select(x => x.IdResponsavel));
            Assert.Equal(240.00, Math.Round(semQuota.Sum(x => x.Valor), 2));
            // A manual line stored while the student had no guardian is split by share once he has two.
            int idManual = srv.SaveAgenda(new Agenda(0, 2031, 7310, "273109999"), new List<LinhaAgenda> { Linha("Visita", 7310, new DateTime(2031, 10, 1), 80) }, "ana");
            GravaResponsavel(7310, "Luis Matos", "273100011", 50);
            GravaResponsavel(7310, "Ana Matos", "273100022", 50);
            srv.AplicarPlano(plano.Id, 7310, 2031, new DateTime(2031, 9, 1), "273109999", false, false, bd.Cnn, "ana");
            // Lines with IdPlano 0 are the manual ones; the 80 is split 40/40 between the two 50%
            // guardians.
            Assert.Equal(new[] { 40.0, 40 }, srv.GetLinhasAgendas(idManual).Where(x => x.IdPlano == 0).Select(x => x.Valor));

            // Regenerating as of 15 November 2031 drops insurance, whose end date has passed, and
            // rebuilds the remaining tuition.
            srv.RegenerarAgendasComPlano(plano.Id, new DateTime(2031, 11, 15), "9073", "Agendas", "rui", bd.Cnn);

            linhas = srv.GetLinhasAgendas(agenda.ID);
            Assert.Equal(new[] { pai, mae }.OrderBy(x => x), linhas.Select(x => x.IdResponsavel).OrderBy(x => x));
            Assert.All(linhas, x => Assert.Equal("Propina setembro", x.Descricao));
            // Only tuition is left: 200 split into 100 per guardian.
            Assert.Equal(200.00, Math.Round(linhas.Sum(x => x.Valor), 2));
        }

        [Fact]
        public void AgendaAgrupadaComTotaisNotaDeCreditoNegativaEDescricoesDoEspelho()
        {
            var vendas = new DocumentosVendaService();
            // An invoice for 60 and a series B credit note for 15, number 12, which the grouped
            // lines refer to.
            vendas.SaveDocumento(new DocumentoDeVenda(0, "V.FA.7302", "C7302", "Rui Dias", "273020011", "FA", "FT", "A", 7302, new DateTime(2031, 9, 2), null, 60, false, "", "", "", "", null, null, 0, "2031/2032", "", false), "ana");
            vendas.SaveDocumento(new DocumentoDeVenda(0, "V.NC.7302", "C7302", "Rui Dias", "273020011", "NC", "NC", "B", 12, new DateTime(2031, 9, 15), null, 15, false, "", "", "", "", null, null, 0, "2031/2032", "", false), "ana");
            var set = new DateTime(2031, 9, 1);
            var faturada = Linha("Propina", 71, set, 60, 11, 0, "V.FA.7302");
            // With the stored description blanked, the "FT A/7302" text asserted below comes from
            // the sale document's type, series and number.
            faturada.DescricaoDocumento = "";
            faturada.NC = true;
            faturada.ValorNC = 15;
            faturada.IdDocNC = "V.NC.7302";
            faturada.DataPrevNC = new DateTime(2031, 9, 15);
            // A line built without a document description, as the back office's own lines are.
            var porFaturar = Linha("Seguro", 72, set, 25, 0);
            porFaturar.DescricaoDocumento = null;
            var agenda = new Agenda(0, 2031, 7302, "273029999");
            // Lines: invoiced tuition 60 with a 15 credit note, unbilled tuition 40 for another
            // guardian, and unbilled insurance 25.
            agenda.ID = new AgendaService().SaveAgenda(agenda, new List<LinhaAgenda> { faturada, Linha("Propina", 71, set, 40, 12), porFaturar }, "ana");

            var grupos = new FaturacaoService().DevLinhasAgendaAgrupada(agenda, bd.Cnn, false);

            // Three groups: both product-71 lines (different guardians) in one, insurance alone,
            // and the credit note separately.
            Assert.Equal(3, grupos.Count);
            var propina = grupos.Single(x => !x.SaoNotasDeCredito && x.LinhaPrincipal.IdProduto == 71);
            // Total 100 = 60 + 40, of which 60 is invoiced, leaving one line to bill.
            Assert.Equal(100, propina.DevolveTotal());
            Assert.Equal(60, propina.DevolveTotalFaturado());
            Assert.Equal(1, propina.DevQuantasFaltamFaturar());
            Assert.Equal("FT A/7302", propina.DaDescricaoFaturas(";"));
            var seguro = grupos.Single(x => x.LinhaPrincipal.IdProduto == 72);
            // A group with a single line keeps it only as LinhaPrincipal; its Linhas list is null.
            Assert.Null(seguro.Linhas);
            Assert.Equal(25, seguro.DevolveTotal());
            Assert.Equal(0, seguro.DevolveTotalFaturado());
            Assert.Equal(1, seguro.DevQuantasFaltamFaturar());
            Assert.Equal("", seguro.DaDescricaoFaturas(";"));
            var nc = grupos.Single(x => x.SaoNotasDeCredito);
            // The credit-note group totals the credit value as a negative, -15.
            Assert.Equal(-15, nc.DevolveTotal());
            Assert.Equal("V.NC.7302", nc.LinhaPrincipal.IDdoc);
            // DescrNC is built from the credit note's type, series and number.
            Assert.Equal("NC B/12", nc.LinhaPrincipal.DescrNC);
            Assert.Equal(new DateTime(2031, 9, 15), nc.LinhaPrincipal.DataFaturacaoEsperada);
        }

        [Fact]
        public void DocumentosDaAgendaPorResponsavelESerieSemAsLinhasJaFaturadas()
        {
            // Access configuration 1 is created with an FA document type only when the shared
            // database lacks it.
            var acessos = new AcessoAoServico(bd.Cnn);
            if (acessos.Get(1) == null)
            {
                var novo = new Faturacao.AcessoServico(1, "500100200", "segredo", "http://127.0.0.1:9/", false, false);
                novo.TipoDocs.Add(new ConfigTipoDoc("FA", "FT", "Fatura", "A", ModuloFaturacao.Vendas, Faturacao.ExternalServices.TipoDoc.Fatura, "D"));
                acessos.Save(novo);
            }
            var fat = new FaturacaoService();
            // The default FA series; the guardian lines that have no plan are expected to be
            // issued in it.
            string seriePadrao = fat.GetSeriePorDefeito(acessos.Get(1), false, "FA");
            var planos = new PlanosDePagamento(bd.Cnn);
            // UsarOutrasSeries with an FA entry sends documents for this plan's lines to series
            // P7303.
            var plano = new PlanoPagamento(0, "Plano 7303", 2031, new List<LinhasPlano>()) { UsarOutrasSeries = true };
            plano.LstTiposSeries.Add(new SeriesDocs() { TipoDoc = "FA", Serie = "P7303" });
            planos.Save(plano);
            var pai = new ResponsaveisFinanceiros(bd.Cnn).Get(GravaResponsavel(7303, "Nuno Faria", "273030011", 50));
            var mae = new ResponsaveisFinanceiros(bd.Cnn).Get(GravaResponsavel(7303, "Joana Faria", "273030022", 50));
            var set = new DateTime(2031, 9, 1);
            var srv = new AgendaService();
            // Tuition 100 on the plan for the father, 30 of canteen for each guardian, and an
            // August canteen line already invoiced.
            int idAgenda = srv.SaveAgenda(new Agenda(0, 2031, 7303, "273039999"), new List<LinhaAgenda>
            {
                Linha("Propina", 73, set, 100, pai.Id, plano.Id), Linha("Cantina", 74, set, 30, pai.Id), Linha("Cantina", 74, set, 30, mae.Id),
                Linha("Cantina agosto", 74, new DateTime(2031, 8, 1), 30, mae.Id, 0, "V.FA.7303")
            }, "ana");
            var linhas = srv.GetLinhasAgendas(idAgenda);
            // Articles keyed by product id, supplying the references and tax data used when the
            // documents are built.
            var produtos = new Dictionary<int, Artigos>
            {
                { 73, new Artigos(73, "Propina", "PRP7303", 100, 0, "M07", "UN", true, "", "", false, "ISE", 0) },
                { 74, new Artigos(74, "Cantina", "CNT7303", 30, 6, "", "UN", true, "", "", false, "RED", 6) }
            };
            var resps = new Dictionary<int, Responsavel> { { pai.Id, pai }, { mae.Id, mae } };
            var aluno = new DadosCliente() { Nome = "Lia Faria", Nif = "273039999" };

            var docs = fat.GeraListaDocumentosAgendaAgrupado(idAgenda, 2031, aluno, "FA", set, set.AddDays(10), produtos, resps, linhas, false, bd.Cnn, false);

            Assert.Equal(3, docs.Count);
            // Documents split by guardian NIF and series: the plan line in P7303 on its own, each
            // canteen line in the default series.
            Assert.Equal(new[] { "273030011|P7303|100", "273030011|" + seriePadrao + "|30", "273030022|" + seriePadrao + "|30" }.OrderBy(x => x),
                         docs.Select(x => x.Cliente.Nif + "|" + x.Serie + "|" + x.TotalDocumento).OrderBy(x => x));
            Assert.All(docs, x => Assert.StartsWith("Nome: Lia Faria, Processo: ", x.Obs));
            // The already invoiced August line does not reach any document.
            Assert.DoesNotContain(docs.SelectMany(x => x.LinhasDoc), x => x.RefLinhaAgenda.IDdoc == "V.FA.7303");
            // The stored unbilled line now carries the article's reference instead of the
            // helper's, so generation writes back to the agenda.
            Assert.Equal("CNT7303", srv.GetLinhaAgenda(linhas.First(x => x.IdProduto == 74 && x.IDdoc == "").ID).Referencia);

            var individuais = fat.GeraListaDocumentosAgendaIndividual(idAgenda, 2031, aluno, "FA", set, set.AddDays(10), produtos, resps, linhas, false, bd.Cnn, false);

            // Individual mode gives one document per unbilled line: 30, 30 and 100, two of them
            // for the father.
            Assert.Equal(new[] { 30.0, 30, 100 }, individuais.Select(x => x.TotalDocumento).OrderBy(x => x));
            Assert.All(individuais, x => Assert.Single(x.LinhasDoc));
            Assert.Equal(2, individuais.Count(x => x.NifResponsavel == "273030011"));
        }

        [Fact]
        public void NotaDePagamentoQualquerQueSejaAOrdemDasLinhas()
        {
            bd.Acesso("509000076");
            var pai = new ResponsaveisFinanceiros(bd.Cnn).Get(GravaResponsavel(7306, "Rui Lobo", "273060011", 100));
            var set = new DateTime(2031, 9, 1);
            // Tuition 100 and insurance 40 with a credit of 10, both for one guardian with the
            // full share.
            LinhaAgenda propina = Linha("Propina", 77, set, 100, pai.Id), seguro = Linha("Seguro", 78, set, 40, pai.Id);
            seguro.NC = true;
            seguro.ValorNC = 10;
            // Both lines get an empty LinhaGuid.
            propina.LinhaGuid = seguro.LinhaGuid = "";
            var produtos = new[] { 77, 78 }.ToDictionary(id => id, id => new Artigos(id, "Artigo", "REF" + id, 0, 0, "M07", "UN", true, "", "", false, "ISE", 0));

            // The same two lines are run in both orders and must give the same document.
            foreach (var linhas in new[] { new List<LinhaAgenda> { seguro, propina }, new List<LinhaAgenda> { propina, seguro } })
            {
                var doc = new FaturacaoService().GeraListaDocumentosAgendaAgrupado(0, 2031, new DadosCliente(), "FA", set, set, produtos,
                    new Dictionary<int, Responsavel> { { pai.Id, pai } }, linhas, false, bd.Cnn, false).Single();
                // The payment note is set and the amount is 130, that is 100 plus 40 less the 10
                // of credit.
                Assert.Equal("True 130", doc.NotaPagamento + " " + doc.ValorPagar);
            }
        }

        [Fact]
        public void EmailDosDocumentosParaOResponsavelEEnviosContados()
        {
            int pai = GravaResponsavel(7304, "Carlos Neves", "273040011", 100);
            // An inactive guardian with no share, owner of the line invoiced in V.FA.7305.
            int antigo = GravaResponsavel(7304, "Luis Neves", "273040022", 0, true);
            var set = new DateTime(2031, 9, 1);
            var comNC = Linha("Propina", 75, set, 80, pai, 0, "V.FA.7304");
            comNC.IdDocNC = "V.NC.7304";
            new AgendaService().SaveAgenda(new Agenda(0, 2031, 7304, "273049999"), new List<LinhaAgenda> { comNC, Linha("Seguro", 76, set, 20, antigo, 0, "V.FA.7305") }, "ana");
            var liq = new DocumentosLiquidacaoService();
            // Receipt for 80 whose line points back at V.FA.7304 through IdDocOrig.
            var recibo = liq.SaveDocumento(new DocumentoDeLiquidacao(0, "V.RE.7304", "Carlos Neves", "C7304", "273040011", set, "RE", "RE", "A", 7304, 80, "NUM", "", null, null, 0), "ana");
            liq.SaveLinhaDocumento(new LinhaDocumentoDeLiquidacao() { DocumentoDeLiquidacaoID = recibo.ID, ExternalIDRecibo = "V.RE.7304", IdDocOrig = "V.FA.7304", ValorRecebido = 80 }, "ana");

            var dc = new AgendaService().GetDicIdDocResponsaveisParaEnvioEmail(new List<string> { "V.FA.7304", "V.RE.7304", "V.NC.7304", "V.FA.7305" });

            // The invoice, its credit note (via IdDocNC) and the receipt (via its line) map to a
            // guardian; the inactive guardian's invoice does not appear.
            Assert.Equal(new[] { "V.FA.7304", "V.NC.7304", "V.RE.7304" }, dc.Keys.OrderBy(x => x));
            Assert.All(dc.Values, x => Assert.Equal("carlos@example.pt", x.Email));

            var logs = new LogsService();
            var docs = new List<EnvioDeEmail.DocsEmail> { new EnvioDeEmail.DocsEmail() { IDDoc = "V.FA.7304", NumDoc = "FT A/7304" }, new EnvioDeEmail.DocsEmail() { IDDoc = "V.RE.7304", NumDoc = "RE A/7304" } };
            // First, successful send of two documents; the stored document order is kept.
            logs.GravaLogEnvioDocumentoEmail(docs, "carlos@example.pt", LogsService.EMAIL_ENVIADO, "273040011", "Carlos Neves", "", "9073", "Email", "ana");
            var envio = logs.ReadAllEnvioDeEmail().Single(x => x.IDUser == "9073");
            Assert.Equal(LogsService.EMAIL_ENVIADO, envio.Estado);
            Assert.Equal(new[] { "V.FA.7304", "V.RE.7304" }, envio.Documentos.Select(x => x.IDDoc));
            // Second, failed attempt for the invoice only, carrying an error text.
            logs.GravaLogEnvioDocumentoEmail(docs.Take(1).ToList(), "carlos@example.pt", LogsService.EMAIL_NAO_ENVIADO, "273040011", "Carlos Neves", "Caixa cheia", "9073", "Email", "ana");

            var detalhes = new FaturacaoService().GetDicIdDocDetalhesEnvioEmail();

            // NumEnvios counts both attempts for the invoice, and Erros keeps only the failed
            // attempt's text.
            Assert.Equal(2, detalhes["V.FA.7304"].NumEnvios);
            Assert.Equal(new[] { "Caixa cheia" }, detalhes["V.FA.7304"].Erros);
            Assert.Equal(1, detalhes["V.RE.7304"].NumEnvios);
            Assert.Empty(detalhes["V.RE.7304"].Erros);
        }
    }
}
