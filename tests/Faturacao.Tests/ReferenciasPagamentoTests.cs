/*
 * Checks how Multibanco references are generated, stored and looked up by document id and year. It
 * also checks how a student's dedicated IBAN is derived from the access record's IBAN and the
 * process number, reached through the agenda of a sales document.
 */
using System;
using System.Collections.Generic;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class ReferenciasPagamentoTests
    {
        private readonly BaseDados bd;

        public ReferenciasPagamentoTests(BaseDados bd)
        {
            this.bd = bd;
        }

        [Fact]
        public void ReferenciaMultibancoGeradaEGuardadaParaODocumento()
        {
            var config = new IFTHENPAYConfig() { Enidade = "11604", Subentidade = "999", Ativo = true };

            // V.FA.20 gets a reference with the settings active; V.FA.21 is tried with them
            // inactive.
            IFTHENHELPER.GeraReferencia(bd.Cnn, "V.FA.20", "20", 45.30m, new DateTime(2026, 10, 1), "A", "ana", config);
            IFTHENHELPER.GeraReferencia(bd.Cnn, "V.FA.21", "21", 10m, new DateTime(2026, 10, 1), "A", "ana", new IFTHENPAYConfig() { Enidade = "11604", Subentidade = "999", Ativo = false });

            var refs = new ReferenciasDocService();
            // A second save for a document that already has a reference returns ID 0, and the
            // stored reference stays, as the next assertion shows.
            Assert.Equal(0, refs.Save(new ReferenciaGeradaDocFat() { IDDoc = "V.FA.20", ReferenciaGerada = "999 999 999" }, "ana").ID);
            Assert.Equal("999 002 006", refs.DaReferenciaMBDoDocumento("V.FA.20"));
            Assert.Equal(45.30m, refs.DaInfoReferenciaMBDoDocumento("V.FA.20").ValorTotalReferenciaGerada);
            // With the settings inactive, V.FA.21 got no reference and reads as empty.
            Assert.Equal("", refs.DaReferenciaMBDoDocumento("V.FA.21"));
            // Lookups are per year: 2026 finds the document and 2025 finds nothing.
            Assert.Equal("V.FA.20", refs.GetDocumntosDasReferencias(new List<string> { "999 002 006" }, 2026)["999 002 006"]);
            Assert.Empty(refs.GetDocumntosDasReferencias(new List<string> { "999 002 006" }, 2025));
        }

        [Fact]
        public void IBANDedicadoPorNumeroDeProcessoDoAluno()
        {
            // Student 701 has process number 1234.
            bd.Escalar("INSERT INTO I_IdentAluno (PK_IdentAluno, NumeroProcesso, NOME) VALUES (@p0, @p1, @p2)", 701, 1234, "Marta Reis");
            int idAgenda = new AgendaService().SaveAgenda(new Agenda(0, 2026, 701, "255555555"), "ana").ID;
            // V.FA.30 is linked to that agenda; V.FA.404 has no row and gets no entry.
            new DocumentosVendaService().SaveDocumento(new DocumentoDeVenda(0, "V.FA.30", "C030", "Marta Reis", "255555555", "FA", "FT", "A", 30, DateTime.Today, null, 80, false, "", "", "", "", null, null, idAgenda, "2026/2027", "", false), "ana");

            var acesso = new AcessoServico() { IBANdedicado = "PT50 0002 0123 1234 5670 0008 2" };
            var dic = new FaturacaoService().GetDicIdDocumento_IBANDedicado(acesso, new List<string> { "V.FA.30", "V.FA.404" });

            // The result has its spaces removed and differs from the configured IBAN in its final
            // digits, which follow the student's process number.
            Assert.Equal("PT50000201231234567123466", Assert.Single(dic).Value);
            Assert.Equal("V.FA.30", Assert.Single(dic).Key);
        }
    }
}
