using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.Logs;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class AgendaTests
    {
        private readonly BaseDados bd;

        public AgendaTests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static LinhaAgenda Linha(string descricao, int idProduto, DateTime data, double valor, string idDoc = "")
        {
            return new LinhaAgenda(0, 0, 0, idProduto, "Prod" + idProduto, descricao, "REF" + idProduto, 23, data, valor, 0, data, 0, "", valor, 1,
                                   false, 0, "", new DateTime(1900, 1, 1), false, "", "", 0, false, idDoc == "" ? "" : "FT A/1", idDoc, "", Guid.NewGuid().ToString(), "", "", 0, false);
        }

        [Fact]
        public void AgendaGuardaLeEDetetaAlteracaoDeOutro()
        {
            var srv = new AgendaService();
            int id = srv.SaveAgenda(new Agenda(0, 2026, 301, "245879641"), new List<LinhaAgenda> { Linha("Propina setembro", 1, new DateTime(2026, 9, 1), 120), Linha("Seguro", 2, new DateTime(2026, 9, 1), 15.5) }, "ana");

            Assert.True(id > 0);
            Assert.Equal(id, srv.GetAgenda(301, 2026).ID);
            Assert.Null(srv.GetAgenda(301, 2025));
            Assert.Equal("ana", srv.GetAgenda(id).CreatedBy);
            var linhas = srv.GetLinhasAgendas(id);
            Assert.Equal(new[] { 15.5, 120 }, linhas.Select(x => x.Valor).OrderBy(x => x));
            Assert.All(linhas, x => Assert.Equal(id, x.AgendaID));
            Assert.Equal(id, srv.SaveAgenda(new Agenda(0, 2026, 301, "245879641"), new List<LinhaAgenda> { Linha("Outra", 3, new DateTime(2026, 10, 1), 9) }, "rui"));
            Assert.Equal(2, srv.GetLinhasAgendas(id).Count);

            var antiga = srv.GetAgenda(id);
            var doOutro = srv.GetAgenda(id);
            Assert.False(srv.VerificaSeHaAlteracoesPorOutroUtilizador(antiga));
            doOutro.NIF = "123456789";
            srv.SaveAgenda(doOutro, linhas, "rui");

            Assert.True(srv.VerificaSeHaAlteracoesPorOutroUtilizador(antiga));
            Assert.True(srv.VerificaSeHaAlteracoesPorOutroUtilizador(new List<Agenda> { antiga }));
            Assert.False(srv.VerificaSeHaAlteracoesPorOutroUtilizador(srv.GetAgenda(id)));
            Assert.False(srv.VerificaSeHaAlteracoesPorOutroUtilizador(doOutro));
            Assert.Equal("123456789", srv.GetAgenda(id).NIF);
            Assert.Equal("rui", srv.GetAgenda(id).ModifiedBy);
        }

        [Fact]
        public void GuardarSemLinhaApagaSoAsPorFaturar()
        {
            var srv = new AgendaService();
            int id = srv.SaveAgenda(new Agenda(0, 2026, 302, "245879641"), new List<LinhaAgenda>
            {
                Linha("Propina setembro", 1, new DateTime(2026, 9, 1), 120, "V.FA.31"),
                Linha("Propina outubro", 1, new DateTime(2026, 10, 1), 120),
                Linha("Seguro", 2, new DateTime(2026, 9, 1), 15.5)
            }, "ana");
            var linhas = srv.GetLinhasAgendas(id);
            var manter = linhas.Where(x => x.Descricao == "Propina outubro").ToList();

            Assert.Equal(id, srv.SaveAgenda(srv.GetAgenda(id), manter, "ana"));

            var ficou = srv.GetLinhasAgendas(id).OrderBy(x => x.ID).ToList();
            Assert.Equal(new[] { "Propina setembro", "Propina outubro" }, ficou.Select(x => x.Descricao));
            Assert.Equal("V.FA.31", ficou[0].IDdoc);
            Assert.Null(srv.GetLinhaAgenda(linhas.Single(x => x.Descricao == "Seguro").ID));
        }

        [Fact]
        public void ProdutosRepetidosComNomeDoAluno()
        {
            bd.Escalar("INSERT OR REPLACE INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME) VALUES (303, 1303, 'Beatriz Costa')");
            var srv = new AgendaService();
            var data = new DateTime(2026, 11, 1);
            int id = srv.SaveAgenda(new Agenda(0, 2026, 303, "245879641"), new List<LinhaAgenda>
            {
                Linha("Cantina", 5, data, 40), Linha("Cantina", 5, data, 40), Linha("Cantina", 5, data, 40, "V.FA.32"), Linha("Seguro", 2, data, 15.5)
            }, "ana");
            var linhas = srv.GetLinhasAgendas(id);

            var msgs = srv.ValidaProdutosRepetidos(linhas, bd.Cnn);

            Assert.Equal(new[] { "Para o Aluno Beatriz Costa existem (2) produtos iguais para a mesma data (01-11-2026) com a descrição Cantina" }, msgs);
            Assert.Empty(srv.ValidaProdutosRepetidos(linhas.Where(x => x.Descricao == "Seguro").ToList(), bd.Cnn));
        }

        [Fact]
        public void AuditoriaGravaELeComLogin()
        {
            bd.Escalar("INSERT OR REPLACE INTO utilizador (PK_Utilizador, Login) VALUES (9071, 'maria.s')");
            var logs = new LogsService();
            logs.GravaLogAplicarPlano(44, "9071", "Agendas", new List<int> { 501, 502 }, "");
            logs.GravaLogEmissaoFaturaRecibo(new Faturacao.ExternalServices.Domain.Documento() { IDdoc = "V.FR.9", Numero = 9, TipoDocumento = "FR", Serie = "A" }, "9071", "Faturas", "maria.s");

            var emitidas = logs.GetEmissaoFaturaRecibo("9071").ToList();
            Assert.Single(emitidas);
            Assert.Equal("V.FR.9", emitidas[0].IDDoc);
            Assert.Equal("9", emitidas[0].NumDoc);
            Assert.Equal("9071", emitidas[0].IDUser);
            Assert.Empty(logs.GetEmissaoFaturaRecibo("9072"));

            var todas = logs.ReadAll(DateTime.Today, DateTime.Now.AddMinutes(1), bd.Cnn).Where(x => x.Log.IDUtilizador == "9071").ToList();
            var plano = todas.Single(x => x.Log.ClassName == "AplicarPlano");
            Assert.Equal("maria.s", plano.Log.CreatedBy);
            Assert.Equal("Agendas", plano.Log.FromMenu);
            Assert.Equal("IDPlano: 44" + Environment.NewLine + "IdsAlunos: 501, 502", plano.DetalhesLog);
            Assert.Contains(todas, x => x.Log.ClassName == "EmissaoFaturaRecibo" && x.DetalhesLog.Contains("IDDoc: V.FR.9"));
        }
    }
}
