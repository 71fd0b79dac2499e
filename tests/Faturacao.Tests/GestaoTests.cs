/*
 * Covers the management facades over the shared school database: service access settings and
 * document types, articles and external articles, payment plans with their series and students,
 * financial guardians and their emails, client codes and institutional emails, current-account
 * NIFs and staff permissions. Tests that need student or staff rows insert them straight into the
 * school tables with bd.Escalar and then read them through the facades. GuardaDefinicoesComSeries
 * rewrites settings record 1 with FA, NC and FR series. Tests that depend on those series call it
 * first, because other tests save the same record with different type lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.API.V1;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Cliente;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Cliente;
using Faturacao.ExternalServices;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class GestaoTests
    {
        private readonly BaseDados bd;

        public GestaoTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void AcessoAoServicoCompletaERepõeOsTiposDeDocumento()
        {
            var api = new AcessoAoServico(bd.Cnn);
            var acesso = new AcessoServico(1, "500100200", "segredo", "http://127.0.0.1:9/", false, false);
            acesso.TipoDocs.Add(new ConfigTipoDoc("FA", "FT", "Fatura", "A", ModuloFaturacao.Indefenido, TipoDoc.Indefinido, ""));
            // Only one incomplete FA entry is saved, yet the list reads back with 14 types. FA
            // comes back with the Fatura kind and nature D, even though it was saved as undefined
            // with an empty nature.
            api.Save(acesso);

            var lido = new AcessoAoServico(bd.Cnn).Get(1);
            Assert.Equal(14, lido.TipoDocs.Count);
            var fatura = lido.TipoDocs.Single(x => x.CodTipoDoc == "FA");
            Assert.Equal(TipoDoc.Fatura, fatura.TipoIdent);
            Assert.Equal("D", fatura.Natureza);
            Assert.Equal("FT", api.GetTipoDocumentoPeloCodigo("FA"));
            // An unknown code returns an empty string rather than failing.
            Assert.Equal("", api.GetTipoDocumentoPeloCodigo("XYZ"));
            Assert.Equal(TipoDocumento.Fatura, api.GetTipoDocumentoPeloTipo("FT"));
            Assert.Equal("Documentos de venda", lido.AssuntoDocsVenda);
        }

        [Fact]
        public void ArtigoNaoSeApagaEnquantoUmPlanoOUsa()
        {
            var artigos = new ArtigosServicos(bd.Cnn);
            int propina = artigos.Save(new Artigos(0, "Propina", "PRP01", 120, 0, "M07", "UN", true, "PRP", "MEN", false, "ISE", 0));
            int livro = artigos.Save(new Artigos(0, "Livro", "LIV01", 15, 6, "", "UN", true, "", "", false, "RED", 6));
            // ExisteArtigoReferencia reports whether a different article already holds the
            // reference. It is true when asked for the book and false for the tuition article that
            // owns PRP01.
            Assert.True(artigos.ExisteArtigoReferencia(livro, "PRP01"));
            Assert.False(artigos.ExisteArtigoReferencia(propina, "PRP01"));

            var linha = new LinhasPlano(0, propina, "Propina", 120, 0, new DateTime(2026, 9, 1), new DateTime(2027, 6, 30), "Propina setembro", 0, "PRP01", false, 0, DateTime.MinValue, false, 0, DateTime.MinValue, 0);
            new PlanosDePagamento(bd.Cnn).Save(new PlanoPagamento(0, "Plano propinas", 2026, new List<LinhasPlano> { linha }));

            // The tuition article is now used by a plan line, so it cannot be deleted, while the
            // unused book can. The external-article service also refuses to delete the same ID.
            Assert.False(artigos.PodeApagar(propina));
            Assert.True(artigos.PodeApagar(livro));
            Assert.False(new ArtigosExternosServicos(bd.Cnn).PodeApagar(propina));
        }

        [Fact]
        public void PlanoCopiadoParaOutroAnoLetivo()
        {
            var api = new PlanosDePagamento(bd.Cnn);
            var linha = new LinhasPlano(0, 3, "Cantina", 40, 6, new DateTime(2025, 10, 8), new DateTime(2026, 6, 30), "Cantina outubro", 0, "CNT01", true, 5, new DateTime(2025, 10, 8), false, 0, DateTime.MinValue, 0);
            // School years are written as two years joined together, and the copy targets the next
            // one.
            var plano = new PlanoPagamento(0, "Cantina 5º ano", 20252026, new List<LinhasPlano> { linha });
            plano.UsarOutrasSeries = true;
            plano.LstTiposSeries.Add(new SeriesDocs { TipoDoc = "FA", Serie = "CNT" });
            api.Save(plano);
            // With ID 0, any plan of that name and year counts as existing. Passing the plan's own
            // ID leaves that plan out, so the name stays free for itself.
            Assert.True(api.ExisteNomePlano(0, "Cantina 5º ano", 20252026));
            Assert.False(api.ExisteNomePlano(plano.Id, "Cantina 5º ano", 20252026));

            // The copy gets a new ID, its lines point at the copy, every line date moves forward
            // one year and the custom series are kept. The original plan's dates stay as they
            // were.
            var copia = api.CopiarPlano(plano, 20262027);

            Assert.NotEqual(plano.Id, copia.Id);
            var lida = api.GetAnoLetivo(20262027).Single(x => x.Id == copia.Id);
            Assert.Equal(new DateTime(2026, 10, 8), lida.LinhasPlano[0].DataFaturacaoEsperada);
            Assert.Equal(new DateTime(2026, 10, 8), lida.LinhasPlano[0].DataPrevNC);
            Assert.Equal(copia.Id, lida.LinhasPlano[0].IdPlano);
            // The copy keeps the plan's own series, so EscolheSeriePlano picks CNT for FA.
            Assert.Equal("CNT", lida.EscolheSeriePlano("FA", "2026"));
            Assert.Equal(new DateTime(2025, 10, 8), api.Get(plano.Id).LinhasPlano[0].DataFaturacaoEsperada);

            // After Delete, Get returns null rather than throwing.
            api.Delete(copia.Id);
            Assert.Null(api.Get(copia.Id));
        }

        [Fact]
        public void ResponsaveisDoAlunoEContribuicoes()
        {
            var api = new ResponsaveisFinanceiros(bd.Cnn);
            // Student 501's guardians contribute 60 and 30 percent. The same NIF is also the sole
            // guardian of student 502.
            api.Save(new Responsavel(0, 501, "Rui Costa", "211111111", 60, false, "PAI", "", "rui@example.pt", "", "", "", "Pai", false, "", ""), "ana");
            int mae = api.Save(new Responsavel(0, 501, "Eva Costa", "222222222", 30, false, "MAE", "", "", "", "", "", "Mãe", false, "", ""), "ana");
            api.Save(new Responsavel(0, 502, "Rui Costa", "211111111", 100, false, "PAI", "", "", "", "", "", "Pai", false, "", ""), "ana");

            Assert.Equal(2, api.GetResponsaveisAluno(501).Count);
            Assert.True(api.ExisteResponsavelAluno(0, "211111111", 501));
            double diferenca = 0;
            // The shares add up to 90, so the check fails and the difference is set to 100 - 90 =
            // 10. Raising the second share to 40 brings the sum to 100, and the check passes.
            Assert.False(api.TotalContribuicaoResponsaveisValido(501, ref diferenca));
            Assert.Equal(10, diferenca, 6);

            var r = api.Get(mae);
            r.ContribuicaoPerc = 40;
            // Saving an existing guardian under another user updates ModifiedBy.
            api.Save(r, "rui");
            Assert.True(api.TotalContribuicaoResponsaveisValido(501, ref diferenca));
            Assert.Equal("rui", api.Get(mae).ModifiedBy);
            // Only students with guardians appear as keys. 503 has none, so it is left out.
            Assert.Equal(new[] { 501, 502 }, api.GetDcIdAlunoResponsaveis(new List<int> { 501, 502, 503 }).Keys.OrderBy(x => x));
            Assert.True(api.PodeApagar(mae));

            // A guardian stored with no NIF is left out of the map by NIF; the others are still there.
            api.Save(new Responsavel(0, 504, "Lia Costa", null, 100, false, "MAE", "", "", "", "", "", "Mãe", false, "", ""), "ana");
            Assert.Equal("Eva Costa", api.GetDcNifResp()["222222222"].NomeResponsavel);
        }

        [Fact]
        public void EmailsDosResponsaveisVemDaFichaDoAluno()
        {
            // The student row holds the father's NIF and email, with the mother's NIF set to 0 and
            // her email empty. The second row links another NIF to an email.
            bd.Escalar("INSERT INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME, NFiscalPAI, Email_Pai, NFiscalMAE, Email_Mae) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", 601, 1601, "Tiago Lopes", "233333333", "pai@example.pt", "0", "");
            bd.Escalar("INSERT INTO d_EncarregadoEducacao (nif, email) VALUES (@p0, @p1)", "244444444", "ee@example.pt");
            var api = new ResponsaveisFinanceiros(bd.Cnn);
            int pai = api.Save(new Responsavel(0, 601, "Hugo Lopes", "233333333", 50, false, "PAI", "", "antigo@example.pt", "", "", "", "Pai", false, "", ""), "ana");
            int ee = api.Save(new Responsavel(0, 601, "Inês Lopes", "244444444", 50, false, "EE", "", "", "", "", "", "EE", false, "", ""), "ana");

            // Each guardian's email is replaced by the one found for its NIF. The father's comes
            // from the student row and overwrites the old address, and the other guardian's comes
            // from the d_EncarregadoEducacao table.
            api.GravaEmailResponsaveis(601, "ana", 7);

            Assert.Equal("pai@example.pt", api.Get(pai).Email);
            Assert.Equal("ee@example.pt", api.Get(ee).Email);
        }

        /// <summary>The school's settings record (Id 1) with default FA, NC and FR series.</summary>
        private void GuardaDefinicoesComSeries()
        {
            // Saving with ID 1 overwrites the record other tests saved, so the series read
            // afterwards are F31, N31 and R31.
            var acesso = new AcessoServico(1, "500100200", "segredo", "http://127.0.0.1:9/", false, false);
            acesso.TipoDocs.Add(new ConfigTipoDoc("FA", "FT", "Fatura", "F31", ModuloFaturacao.Vendas, TipoDoc.Fatura, "D"));
            acesso.TipoDocs.Add(new ConfigTipoDoc("NC", "NC", "Nota de crédito", "N31", ModuloFaturacao.Vendas, TipoDoc.NotaCredito, "C"));
            acesso.TipoDocs.Add(new ConfigTipoDoc("FR", "FR", "Fatura/Recibo", "R31", ModuloFaturacao.Vendas, TipoDoc.FaturaRecibo, "D"));
            new AcessoAoServico(bd.Cnn).Save(acesso);
        }

        [Fact]
        public void ArtigosExternosGuardamSeEReferenciaRepetida()
        {
            var api = new ArtigosExternosServicos(bd.Cnn);
            // Save returns a new ID when given ID 0, and the same ID when saving an existing
            // article.
            int visita = api.Save(new ArtigoExterno(0, "Visita de estudo", "VIS31", 12.5, 23, "", "UN", true, false, "ATV", "VIS", false, "NOR", 23));
            int bata = api.Save(new ArtigoExterno(0, "Bata", "BAT31", 18, 23, "", "UN", true, false, "", "", false, "NOR", 23));
            Assert.NotEqual(visita, bata);

            var lido = api.Get(visita);
            lido.Preco = 14;
            Assert.Equal(visita, api.Save(lido));
            Assert.Equal(14, api.Get(visita).Preco);
            // The VAT rate also reads back as text, here "23".
            Assert.Equal("23", api.Get(visita).IvaTexto);
            Assert.Equal(new[] { "BAT31", "VIS31" }, api.Get().Where(x => x.Id == visita || x.Id == bata).Select(x => x.Referencia).OrderBy(x => x));

            // The article's own reference is no clash for its own ID. It is a clash when asked
            // with another article's ID or with 0.
            Assert.False(api.ExisteArtigoReferencia(visita, "VIS31"));
            Assert.True(api.ExisteArtigoReferencia(bata, "VIS31"));
            Assert.True(api.ExisteArtigoReferencia(0, "BAT31"));
        }

        [Fact]
        public void SeriesDosPlanosVemDasDefinicoes()
        {
            GuardaDefinicoesComSeries();
            var api = new PlanosDePagamento(bd.Cnn);
            int semSeries = api.Save(new PlanoPagamento(0, "Plano sem séries", 2031, new List<LinhasPlano>()));
            var comSerie = new PlanoPagamento(0, "Plano com série", 2031, new List<LinhasPlano>());
            comSerie.LstTiposSeries.Add(new SeriesDocs() { TipoDoc = "FA", Serie = "ESP" });
            api.Save(comSerie);

            // Only plans with no series get series from the settings: FA, NC and FR with the
            // settings' codes, an end date at the end of the current year, and the NC description
            // set by the service. The plan with ESP keeps its series.
            api.AplicarSeriesPlanosSemSeries();

            var aplicadas = api.Get(semSeries).LstTiposSeries;
            Assert.Equal(new[] { "FA:F31", "FR:R31", "NC:N31" }, aplicadas.Select(x => x.TipoDoc + ":" + x.Serie).OrderBy(x => x));
            Assert.All(aplicadas, x => Assert.Equal(new DateTime(DateTime.Today.Year, 12, 31), x.DataFinal));
            Assert.Equal("Nota crédito", aplicadas.Single(x => x.TipoDoc == "NC").Descricao);
            Assert.Equal("ESP", api.Get(comSerie.Id).LstTiposSeries.Single().Serie);

            // Recalculating then rewrites every plan's series from the settings, so the ESP plan
            // ends with three entries and F31 for FA.
            api.RecalcularSeriesPlanos();

            Assert.Equal("F31", api.Get(comSerie.Id).LstTiposSeries.Single(x => x.TipoDoc == "FA").Serie);
            Assert.Equal(3, api.Get(comSerie.Id).LstTiposSeries.Count);
        }

        [Fact]
        public void AlunosAssociadosACadaPlano()
        {
            var api = new PlanosDePagamento(bd.Cnn);
            int propinas = api.Save(new PlanoPagamento(0, "Propinas 2032", 2032, new List<LinhasPlano>()));
            int cantina = api.Save(new PlanoPagamento(0, "Cantina 2032", 2032, new List<LinhasPlano>()));
            var agendas = new AgendaService();
            // Builds one agenda line for a plan. A non-empty document label marks the line as
            // invoiced and gives it an IDdoc, and removido sets PlanoRemovido.
            Func<int, string, bool, LinhaAgenda> linha = (plano, doc, removido) => new LinhaAgenda() { IdPlano = plano, IdProduto = 1, Descricao = "Mensalidade", DataFaturacaoEsperada = new DateTime(2032, 9, 1), Valor = 100, DataPrevNC = new DateTime(1900, 1, 1), DescricaoDocumento = doc, IDdoc = doc == "" ? "" : "V.FA.831", PlanoRemovido = removido };
            // Student 831 has the tuition plan in two years' agendas, and 832 has it once plus the
            // canteen plan. Counts are by distinct student, so tuition gives 2 and canteen gives
            // 1.
            agendas.SaveAgenda(new Agenda(0, 2032, 831, "266666661"), new List<LinhaAgenda> { linha(propinas, "FT A/831", false), linha(propinas, "", false) }, "ana");
            agendas.SaveAgenda(new Agenda(0, 2033, 831, "266666661"), new List<LinhaAgenda> { linha(propinas, "", false) }, "ana");
            agendas.SaveAgenda(new Agenda(0, 2032, 832, "266666662"), new List<LinhaAgenda> { linha(propinas, "FT A/832", true), linha(cantina, "", false) }, "ana");

            Assert.Equal(2, api.GetNumAlunosAssociados(propinas));
            Assert.Equal(1, api.GetNumAlunosAssociados(cantina));

            var dc = api.GetDcIdsAlunosAssociados();
            // PlanoNaAgendaSoComFatura is True for 832, whose only tuition line is invoiced. It is
            // False for 831, which still has an uninvoiced line, and for 832's uninvoiced canteen
            // line.
            Assert.Equal(new[] { "831:False", "832:True" }, dc[propinas].Select(x => x.IdAluno + ":" + x.PlanoNaAgendaSoComFatura).OrderBy(x => x));
            Assert.Equal(new[] { "832:False" }, dc[cantina].Select(x => x.IdAluno + ":" + x.PlanoNaAgendaSoComFatura));
        }

        [Fact]
        public void CodigoClienteEEmailInstitucionalDoAluno()
        {
            bd.Escalar("INSERT INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME, EmailInstitucional) VALUES (@p0, @p1, @p2, @p3)", 811, 1811, "Sofia Neves", "sofia.neves@escola.pt");
            bd.Escalar("INSERT INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME, EmailInstitucional) VALUES (@p0, @p1, @p2, @p3)", 812, 1812, "Bruno Alves", "bruno.alves@escola.pt");
            var srv = new ClienteService();
            srv.SaveClienteAluno(new AlunoCliente(0, 811, "C811"), "ana");
            srv.SaveClienteAluno(new AlunoCliente(0, 812, "C812"), "ana");
            // Updating the code also records the updating user as modifier.
            srv.AtualizaCodigoClienteAluno(812, "C812B", "rui");

            // 813 has no client record, so it is missing from the dictionary.
            var clientes = srv.GetDicIdAlunoCliente(new List<int> { 811, 812, 813 });
            Assert.Equal(new[] { "811:C811", "812:C812B" }, clientes.Select(x => x.Key + ":" + x.Value.Codigo).OrderBy(x => x));
            Assert.Equal("rui", clientes[812].ModifiedBy);

            var primeiro = srv.SaveAlunoEmailInstitucional(new AlunoEmailInstitucional(0, 811, false, 0, "", ""), "ana");
            // A second save for the same student updates the first record, keeping its ID and
            // setting EnvAmbos.
            srv.SaveAlunoEmailInstitucional(new AlunoEmailInstitucional(0, 811, true, 0, "", ""), "rui");
            srv.SaveAlunoEmailInstitucional(new AlunoEmailInstitucional(0, 812, false, 0, "", ""), "ana");

            var emails = srv.GetDicIdAlunosEmailInstitucional(new List<int> { 811, 812 });
            Assert.Equal(primeiro.ID, emails[811].ID);
            Assert.True(emails[811].EnvAmbos);
            // The email, process number and name match the student row inserted above.
            Assert.Equal("sofia.neves@escola.pt", emails[811].EmailInstitucional);
            Assert.Equal(1812, emails[812].NumProcesso);
            Assert.Equal("Bruno Alves", emails[812].NomeAluno);
            Assert.Single(srv.GetAlunosEmailInstitucional(), x => x.IdAluno == 811);
        }

        [Fact]
        public void NumeroProcessoENifsParaContaCorrente()
        {
            GuardaDefinicoesComSeries();
            // Student 822 has NIF 0 and no guardians.
            bd.Escalar("INSERT INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME, NFiscal) VALUES (@p0, @p1, @p2, @p3)", 821, 1821, "Lara Pinto", "277777771");
            bd.Escalar("INSERT INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME, NFiscal) VALUES (@p0, @p1, @p2, @p3)", 822, 1822, "Gil Pinto", "0");
            var resps = new ResponsaveisFinanceiros(bd.Cnn);
            resps.Save(new Responsavel(0, 821, "Nuno Pinto", "277777772", 50, true, "PAI", "", "", "", "", "", "Pai", false, "", ""), "ana");
            resps.Save(new Responsavel(0, 821, "Joana Pinto", "277777773", 50, false, "MAE", "", "", "", "", "", "Mãe", false, "", ""), "ana");
            resps.Save(new Responsavel(0, 821, "Avó", "", 0, false, "AVO", "", "", "", "", "", "Avó", false, "", ""), "ana");
            var srv = new FaturacaoService();

            Assert.Equal("1821", srv.GetNumeroProcessoAluno(821));
            Assert.Equal("", srv.GetNumeroProcessoAluno(829));
            // Nuno bills in the student's name, so only Joana's NIF joins the student's.
            Assert.Equal(new[] { "277777771", "277777773" }, srv.GetCodigosClientesParaContaCorrente(bd.Cnn, 821));
            // A NIF of 0 with no guardians gives nothing, and so does an unknown student.
            Assert.Empty(srv.GetCodigosClientesParaContaCorrente(bd.Cnn, 822));
            Assert.Empty(srv.GetCodigosClientesParaContaCorrente(bd.Cnn, 829));
        }

        [Fact]
        public void PermissoesDoPessoalNaoDocente()
        {
            // INSERT OR IGNORE stops this from failing when application 3 already exists from
            // another test.
            bd.Escalar("INSERT OR IGNORE INTO Aplicacao (PK_Aplicacao) VALUES (@p0)", 3);
            bd.Escalar("INSERT INTO PerfilDaAplicacao (PK_PerfilDaAplicacao, FK_Aplicacao, Nome) VALUES (@p0, 3, @p1)", 9401, "Secretaria");
            bd.Escalar("INSERT INTO PerfilDaAplicacao (PK_PerfilDaAplicacao, FK_Aplicacao, Nome) VALUES (@p0, 3, @p1)", 9402, "Docente");
            bd.Escalar("INSERT INTO PerfilDaAplicacao (PK_PerfilDaAplicacao, FK_Aplicacao, Nome) VALUES (@p0, 3, @p1)", 9403, "Pessoal Administrativo");
            // Each tuple holds the user ID, name and profile ID.
            var pessoas = new[] { Tuple.Create(9411, "Carla Sousa", 9401), Tuple.Create(9412, "Duarte Reis", 9402), Tuple.Create(9413, "Elsa Prof", 9401), Tuple.Create(9414, "Abel Prof", 9403) };
            foreach (var p in pessoas)
            {
                bd.Escalar("INSERT INTO utilizador (PK_Utilizador, Login) VALUES (@p0, @p1)", p.Item1, p.Item2.ToLower());
                bd.Escalar("INSERT INTO NomesUtilizadores (FK_Utilizador, Nome) VALUES (@p0, @p1)", p.Item1, p.Item2);
                bd.Escalar("INSERT INTO UtilizadorNoPerfil (FK_Utilizador, FK_PerfilDaAplicacao) VALUES (@p0, @p1)", p.Item1, p.Item3);
            }
            // Elsa and Abel are teachers; Abel also has the administrative staff profile.
            bd.Escalar("INSERT INTO D_Professor (PK_Professor) VALUES (@p0), (@p1)", 9413, 9414);
            // Links the two teacher users to the teacher rows with the same IDs.
            bd.Escalar("INSERT INTO D_LigacaoUtilizadorProfessor (FK_Utilizador, FK_Professor) VALUES (@p0, @p0), (@p1, @p1)", 9413, 9414);
            var srv = new PermissoesService(bd.Cnn, bd.Cnn);
            // Clearing stored permissions first makes the not-configured check hold whatever
            // earlier tests saved.
            srv.DeleteAll();
            Assert.False(srv.TemPermisssoesConfiguradas());

            // The ID range keeps only this test's users out of the shared database. Listed, in
            // name order, are the secretary and the teacher who also has the administrative
            // profile. The teaching-profile user and the teacher with the secretary profile are
            // left out.
            var pessoal = srv.GetAllPessoalConfiguracoes().Where(x => x.FK_Funcionario > 9400 && x.FK_Funcionario < 9500).ToList();
            Assert.Equal(new[] { "Abel Prof", "Carla Sousa" }, pessoal.Select(x => x.Nome));
            // Each listed person starts with 7 permissions, all denied.
            Assert.All(pessoal, f => Assert.Equal(7, f.Permissoes.Count(x => !x.Permite && x.FK_Func == f.FK_Funcionario)));

            // Index 1 is the secretary, who comes after the administrative-profile teacher in name
            // order.
            var carla = pessoal[1];
            carla.Permissoes.Where(x => x.Funcionalidade == TipoFuncionalidade.CriarFA || x.Funcionalidade == TipoFuncionalidade.AnularFA).ToList().ForEach(x => x.Permite = true);
            srv.SetFuncionariosConfiguracoes(new List<FuncionarioPermissoes> { carla });

            Assert.True(srv.TemPermisssoesConfiguradas());
            var lida = srv.GetFuncionarioConfiguracoes(9411);
            Assert.Equal("Carla Sousa", lida.Nome);
            Assert.Equal(new List<TipoFuncionalidade> { TipoFuncionalidade.CriarFA, TipoFuncionalidade.AnularFA }, lida.Permissoes.Where(x => x.Permite).Select(x => x.Funcionalidade).ToList());
            // After saving, every permission row has a stored ID.
            Assert.All(lida.Permissoes, x => Assert.True(x.Id > 0));
            var desconhecido = srv.GetFuncionarioConfiguracoes(9499);
            // An unknown user comes back with ID 0 and the 7 default permissions, all denied.
            Assert.Equal(0, desconhecido.FK_Funcionario);
            Assert.Equal(7, desconhecido.Permissoes.Count(x => !x.Permite));
        }
    }
}
