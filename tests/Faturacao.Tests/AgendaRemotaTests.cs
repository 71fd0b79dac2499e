/*
 * Tests agenda jobs that read documents from the invoicing web service: each test saves an access
 * record for a school NIF, creates that year's series with ComSeries, and issues documents with
 * bd.Emitir. It then runs a FaturacaoService or AgendaService step and checks the agenda lines,
 * the mirrored sales documents and the settlement documents. All tests share the database fixture
 * of the "Escola" collection, so they use distinct NIFs, years and student ids. Doc and Linha
 * build the requests, and GravaNoEspelho records issued documents locally. LevaParaAAgenda holds
 * the import steps that two tests share.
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
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    /// <summary>The agenda jobs that read the invoicing stand-in: credit notes, recovery of requests sent, and its invoices brought into agendas.</summary>
    [Collection("Escola")]
    public class AgendaRemotaTests
    {
        private readonly BaseDados bd;

        public AgendaRemotaTests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>The sales series of the year (by default FA, FR and NC), and the receipts series R of the year.</summary>
        private static WsFaturacaoDocumentosV2 ComSeries(AcessoServico acesso, int ano, string fa = "FA", string fr = "FR", string re = "RE")
        {
            var docs = new WsFaturacaoDocumentosV2(acesso);
            string msg;
            DateTime inicio = new DateTime(ano, 1, 1), fim = new DateTime(ano, 12, 31);
            foreach (var tipo in new[] { fa, fr, "NC" })
                docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs(tipo, tipo, tipo, ano.ToString(), inicio, fim, "Série " + ano, ""));
            docs.GravaSerieDocumentoRecibo(out msg, new SeriesDocs(re, re, "Recibo", "R" + ano, inicio, fim, "Recibos " + ano, ""));
            return docs;
        }

        /// <summary>
        /// Only the description, reference, date and value vary between calls. The value and the
        /// date each fill two positions, and every call draws a new GUID string, so no two lines
        /// share one.
        /// </summary>
        private static LinhaAgenda Linha(string descricao, string referencia, DateTime data, double valor)
        {
            return new LinhaAgenda(0, 0, 0, 0, descricao, descricao, referencia, 23, data, valor, 0, data, 0, "", valor, 1,
                                   false, 0, "", new DateTime(1900, 1, 1), false, "", "", 0, false, "", "", "", Guid.NewGuid().ToString(), "", "", 0, false);
        }

        /// <summary>A document of the agenda with one line per agenda line, as the agenda sends it: price with VAT included, quantity 1.</summary>
        private static Documento Doc(string tipo, string serie, DadosCliente cliente, Agenda agenda, params LinhaAgenda[] linhas)
        {
            // The document date comes from linhas[0], so at least one line is required. Each
            // document line keeps the agenda line it was made from in RefLinhaAgenda.
            return new Documento
            {
                TipoDocumento = tipo, Serie = serie, DataDoc = linhas[0].DataFaturacaoEsperada, Cliente = cliente, RefIdAgenda = agenda.ID, AnoEconomico = agenda.AnoLetivo.ToString(),
                LinhasDoc = linhas.Select(l => { var ld = l.ConvertLinhaDocumento(l.Referencia); ld.RefLinhaAgenda = l; return ld; }).ToList()
            };
        }


        /// <summary>
        /// Records an issued document as a local sales document of the agenda, with its type,
        /// series, number, total and school year, so that the agenda already knows it.
        /// </summary>
        private static void GravaNoEspelho(Documento doc, Agenda agenda)
        {
            new DocumentosVendaService().SaveDocumento(new DocumentoDeVenda(0, doc.IDdoc, doc.Cliente.CodEntidade, doc.Cliente.Nome, doc.Cliente.Nif, doc.TipoDocumento, doc.TipoDocumento,
                doc.Serie, doc.Numero, doc.DataDoc, doc.DataVencimento, doc.TotalDocumento, false, "", "", "", "", null, null, agenda.ID, agenda.AnoLetivo.ToString(), "", false), "ana");
        }

        [Fact]
        public void NotasDeCreditoSoDasFaturasPorPagarNemAnuladasNaSerieDoPlanoDeCadaLinha()
        {
            var acesso = bd.Acesso("509000061");
            // The default NC series of the access becomes 2061 before it is saved, so a line with
            // no plan gets its credit note in series 2061.
            acesso.TipoDocs.Find(x => x.CodTipoDoc == "NC").SeriePorDefeito = "2061";
            new AcessoAoServico(bd.Cnn).Save(acesso);
            var docs = ComSeries(acesso, 2061);
            string msg;
            docs.GravaSerieDocumentoVenda(out msg, new SeriesDocs("NC", "NC", "NC", "P2061", new DateTime(2061, 1, 1), new DateTime(2061, 12, 31), "Série do plano", ""));
            // The plan lists a second NC series of the same year, P2061. Only lines linked to this
            // plan should use it.
            var plano = new PlanoPagamento(0, "Plano 10061", 2061, new List<LinhasPlano>()) { UsarOutrasSeries = true };
            plano.LstTiposSeries.Add(new SeriesDocs() { TipoDoc = "NC", Serie = "P2061" });
            new PlanosDePagamento(bd.Cnn).Save(plano);
            var cliente = new DadosCliente { Nif = "261000611", Nome = "Marta Lobo", CodEntidade = "C10061" };
            var set = new DateTime(2061, 9, 1);
            var srv = new AgendaService();
            var agenda = srv.GetAgenda(srv.SaveAgenda(new Agenda(0, 2061, 10061, cliente.Nif), new List<LinhaAgenda>(), "ana"));
            LinhaAgenda propina = Linha("Propina", "PRP10061", set, 100), cantina = Linha("Cantina", "CNT10061", set, 40), transporte = Linha("Transporte", "TRA10061", set, 20);
            LinhaAgenda seguro = Linha("Seguro", "SEG10061", set, 25), material = Linha("Material", "MAT10061", set, 60);
            // Only the tuition line is linked to the plan. Of the three FA lines, it alone goes to
            // series P2061.
            propina.IdPlano = plano.Id;
            // Three invoices: the one left unpaid holds tuition 100, canteen 40 and transport 20
            // (160 in all), the seguro one of 25 is paid by the receipt below, and the material
            // one of 60 is cancelled.
            var porPagar = bd.Emitir(docs, Doc("FA", "2061", cliente, agenda, propina, cantina, transporte));
            var paga = bd.Emitir(docs, Doc("FA", "2061", cliente, agenda, seguro));
            var anulada = bd.Emitir(docs, Doc("FA", "2061", cliente, agenda, material));
            foreach (var d in new[] { porPagar, paga, anulada })
                GravaNoEspelho(d, agenda);
            Assert.NotNull(docs.CriaRecibo(new List<Documento> { paga }, "NUM", "R2061", "RE", out msg, "", set, "ana", ""));
            Assert.True(docs.AnulaDoc(anulada.IDdoc, out msg), msg);
            // Credit asked on every line; the transport's is above its value.
            var credito = new Dictionary<LinhaAgenda, double> { { propina, 30 }, { cantina, 12 }, { transporte, 25 }, { seguro, 5 }, { material, 18 } };
            // Single finds the one invoice that holds a line with this description. The line is
            // then marked for a credit note of the asked amount and saved against that invoice.
            foreach (var l in credito.Keys)
            {
                var fatura = new[] { porPagar, paga, anulada }.Single(d => d.LinhasDoc.Any(x => x.Descricao == l.Descricao));
                l.AgendaID = agenda.ID;
                l.IDdoc = fatura.IDdoc;
                l.DescricaoDocumento = fatura.DescricaoDoc;
                l.NC = true;
                l.ValorNC = credito[l];
                srv.SaveLinhaAgenda(l, "ana");
            }
            var fat = new FaturacaoService();
            var data = new DateTime(2061, 10, 1);

            // The same call with false as its last argument gives no notes at all.
            Assert.Empty(fat.GeraListaNotasDeCredito(data, new List<Agenda> { agenda }, bd.Cnn, false));
            var notas = fat.GeraListaNotasDeCredito(data, new List<Agenda> { agenda }, bd.Cnn, true);

            // One note per series of the unpaid invoice: the plan's for the tuition, the default for the canteen.
            Assert.Equal(new[] { "P2061: Propina 30, REF.Doc. FA 2061/1 0", "2061: Cantina 12, REF.Doc. FA 2061/1 0" },
                notas.Select(n => n.Serie + ": " + string.Join(", ", n.LinhasDoc.Select(x => x.Descricao + " " + x.Valor))).ToArray());
            // The generated notes carry the entity code C10061 in Cliente.Nif, not the NIF. That
            // is why the next line puts the full client back before the notes are issued.
            Assert.All(notas, n => Assert.Equal("NC C10061 " + porPagar.IDdoc + " " + data, n.TipoDocumento + " " + n.Cliente.Nif + " " + n.NumDocOriginal + " " + n.DataDoc));
            notas.ForEach(n => n.Cliente = cliente);
            Assert.Equal(new[] { 30.0, 12 }, notas.Select(n => bd.Emitir(docs, n).TotalDocumento).ToArray());
        }

        [Fact]
        public void PedidosJaEnviadosLigadosAsLinhasEGuardadosNoEspelho()
        {
            var acesso = bd.Acesso("509000062");
            var docs = ComSeries(acesso, 2062);
            var cliente = new DadosCliente { Nif = "262000621", Nome = "Hugo Reis", CodEntidade = "C10062" };
            var set = new DateTime(2062, 9, 1);
            var srv = new AgendaService();
            var agenda = srv.GetAgenda(srv.SaveAgenda(new Agenda(0, 2062, 10062, cliente.Nif), new List<LinhaAgenda>(), "ana"));
            LinhaAgenda propina = Linha("Propina", "PRP10062", set, 100), cantina = Linha("Cantina", "CNT10062", set, 40);
            LinhaAgenda seguro = Linha("Seguro", "SEG10062", set, 25), material = Linha("Material", "MAT10062", set, 60);
            // Three requests: an FA of 140 (100 + 40), an FR of 25 and an FA of 60 that is never
            // issued.
            var fa = Doc("FA", "2062", cliente, agenda, propina, cantina);
            var fr = Doc("FR", "2062", cliente, agenda, seguro);
            var perdido = Doc("FA", "2062", cliente, agenda, material);
            // The GUIDs of the requests are kept on the agenda lines before sending; the last request never arrived.
            new FaturacaoService().AtribuirGuidsDocumentosLinhaAgenda(new List<Documento> { fa, perdido, fr });
            foreach (var l in new[] { propina, cantina, seguro, material })
            {
                l.AgendaID = agenda.ID;
                srv.SaveLinhaAgenda(l, "ana");
            }
            var faEmitida = bd.Emitir(docs, fa);
            var frEmitida = bd.Emitir(docs, fr);
            string msg;
            // The receipt settles 90 of the 140 of the FA, which leaves 50 pending in the check
            // below.
            faEmitida.ValorPagar = 90;
            var recibo = docs.CriaRecibo(new List<Documento> { faEmitida }, "NUM", "R2062", "RE", out msg, "", new DateTime(2062, 9, 10), "ana", "");
            Assert.True(recibo != null, msg);

            // The results hold one entry per recovered agenda line. The two-line FA appears twice,
            // and the request that never arrived adds none.
            var resultados = srv.VerificaRecuperaDocumentos(new List<Agenda> { agenda }, bd.Cnn, acesso, false, "ana");

            Assert.Equal(new[] { "FA 2062/1", "FA 2062/1", "FR 2062/1" }, resultados.Select(x => x.Documento).ToArray());
            Assert.All(resultados, x => Assert.True(x.Sucesso));
            var linhas = srv.GetLinhasAgendas(agenda.ID).OrderBy(x => x.ID).ToList();
            Assert.Equal(new[] { "Propina FA 2062/1", "Cantina FA 2062/1", "Seguro FR 2062/1", "Material " },
                linhas.Select(x => x.Descricao + " " + x.DescricaoDocumento).ToArray());
            // The lost material line gets no document id, and its GUID is cleared, while the
            // tuition line keeps the GUID of its request.
            Assert.Equal(new[] { faEmitida.IDdoc, faEmitida.IDdoc, frEmitida.IDdoc, "" }, linhas.Select(x => x.IDdoc).ToArray());
            Assert.Equal("", linhas[3].LinhaGuid);
            Assert.Equal(fa.DocGuid, linhas[0].LinhaGuid);

            // The mirror: both documents of the agenda with their totals, and the receipt of the invoice with what it settled.
            Assert.Equal(new[] { "FA 140", "FR 25" }, new DocumentosVendaService().GetDocumentosAgenda(agenda.ID).Select(x => x.TipoDoc + " " + x.ValorTotal).OrderBy(x => x).ToArray());
            var liq = new DocumentosLiquidacaoService();
            var reciboLocal = Assert.Single(liq.GetDocumentosAgenda(agenda.ID));
            Assert.Equal("RE R2062 1 90 " + recibo.IDdoc, reciboLocal.TipoDoc + " " + reciboLocal.Serie + " " + reciboLocal.NumDoc + " " + reciboLocal.Valor + " " + reciboLocal.ExternalIDRecibo);
            var liquidou = Assert.Single(liq.GetLinhasDocumento(recibo.IDdoc));
            // Traced: 140 invoiced, 90 received, 140 - 90 = 50 pending on the FA.
            Assert.Equal(faEmitida.IDdoc + " 90 50", liquidou.IdDocOrig + " " + liquidou.ValorRecebido + " " + liquidou.ValorPendente);
            Assert.Equal(reciboLocal.ID, liquidou.DocumentoDeLiquidacaoID);

            // A school whose invoices are "FT" in its invoicing system: the request of such an invoice is not recovered here, and stays sent.
            var acessoFT = bd.Acesso("509000065");
            acessoFT.TipoDocs.Find(x => x.CodTipoDoc == "FA").Tipo = "FT";
            new AcessoAoServico(bd.Cnn).Save(acessoFT);
            acessoFT = new AcessoAoServico(bd.Cnn).Get(1);
            var agendaFT = srv.GetAgenda(srv.SaveAgenda(new Agenda(0, 2065, 10066, cliente.Nif), new List<LinhaAgenda>(), "ana"));
            var visita = Linha("Visita", "VIS10066", new DateTime(2065, 9, 1), 30);
            var ft = Doc("FA", "2065", cliente, agendaFT, visita);
            new FaturacaoService().AtribuirGuidsDocumentosLinhaAgenda(new List<Documento> { ft });
            visita.AgendaID = agendaFT.ID;
            srv.SaveLinhaAgenda(visita, "ana");
            // The series are created with FT as the invoice type, so the request is issued as an
            // FT.
            bd.Emitir(ComSeries(acessoFT, 2065, "FT"), ft);

            srv.VerificaRecuperaDocumentos(new List<Agenda> { agendaFT }, bd.Cnn, acessoFT, false, "ana");
            Assert.Equal(ft.DocGuid, srv.GetLinhasAgendas(agendaFT.ID).Single().LinhaGuid);
        }

        /// <summary>
        /// Invoices of the year issued from the agenda elsewhere in the series (FA of 100 + 40, FR of 25, with a receipt of 70 of the FA),
        /// and one FA of 60 already brought into another agenda here; then what the back office does: it lists those not in an agenda
        /// and brings each one into the agenda, with its lines and receipts. Answers the documents listed.
        /// </summary>
        private List<DocumentosHistorico> LevaParaAAgenda(AcessoServico acesso, WsFaturacaoDocumentosV2 docs, string serie, string tipoRecibo, string serieRecibo, Agenda agenda)
        {
            // For student 10063 the client NIF is "2610063" and the entity code is "C10063".
            var cliente = new DadosCliente { Nif = "26" + agenda.IdAluno, Nome = "Rita Moura", CodEntidade = "C" + agenda.IdAluno };
            var set = new DateTime(agenda.AnoLetivo, 9, 1);
            var srv = new AgendaService();
            // The other agenda belongs to the next student id of the same year, and the FA of 60
            // is recorded there.
            var outra = srv.GetAgenda(srv.SaveAgenda(new Agenda(0, agenda.AnoLetivo, agenda.IdAluno + 1, cliente.Nif), new List<LinhaAgenda>(), "ana"));
            var fa = bd.Emitir(docs, Doc("FA", serie, cliente, agenda, Linha("Propina", "PRP" + agenda.IdAluno, set, 100), Linha("Cantina", "CNT" + agenda.IdAluno, set, 40)));
            bd.Emitir(docs, Doc("FR", serie, cliente, agenda, Linha("Seguro", "SEG" + agenda.IdAluno, set, 25)));
            var jaNaOutra = bd.Emitir(docs, Doc("FA", serie, cliente, outra, Linha("Material", "MAT" + agenda.IdAluno, set, 60)));
            string msg;
            fa.ValorPagar = 70;
            Assert.NotNull(docs.CriaRecibo(new List<Documento> { fa }, "NUM", serieRecibo, tipoRecibo, out msg, "", set.AddDays(9), "ana", ""));
            var fat = new FaturacaoService();
            // Recording the FA of 60 in the other agenda first keeps it out of the list read
            // below, which then holds only the FA and the FR.
            fat.GravaDocumentoVendaNaAgenda(docs.GetDocumentosHistorico(ref msg, new DadosFiltro(new List<string> { jaNaOutra.IDdoc })).Single(), outra.ID, acesso, bd.Cnn, "ana", outra.IdAluno, "", "", false);

            // Lists the school's documents of the school year that no agenda holds. The document
            // lines for all of them are then fetched in one call by their ids.
            var fora = fat.GetDocsPrimaveraNaoPresentesAgenda(bd.Cnn, agenda.AnoLetivo, acesso.Nif);
            var dcLinhas = fat.GetDcIdDocLinhasDocumento(acesso, fora.Select(x => x.Iddoc).ToList());
            foreach (var doc in fora)
            {
                // The lines are created before the document is recorded in the agenda.
                // CriaLinhasDocumento throws for a document that agendas already hold, as the last
                // check of the next test shows.
                foreach (var l in srv.CriaLinhasDocumento(doc, bd.Cnn, dcLinhas, agenda))
                    srv.SaveLinhaAgenda(l, "ana");
                // Records the document with school year "5" and class "A", which the tests read
                // back from the mirrored documents.
                fat.GravaDocumentoVendaNaAgenda(doc, agenda.ID, acesso, bd.Cnn, "ana", agenda.IdAluno, "5", "A", false);
            }
            return fora;
        }

        [Fact]
        public void FaturasDoFaturadorLevadasParaAAgenda()
        {
            var acesso = bd.Acesso("509000063");
            var srv = new AgendaService();
            var agenda = srv.GetAgenda(srv.SaveAgenda(new Agenda(0, 2063, 10063, "26310063"), new List<LinhaAgenda>(), "ana"));
            int idPropina = new ArtigosServicos(bd.Cnn).Save(new Artigos(0, "Propina", "PRP10063", 100, 0, "M07", "UN", true, "", "", false, "ISE", 0));

            var fora = LevaParaAAgenda(acesso, ComSeries(acesso, 2063), "2063", "RE", "R2063", agenda);

            Assert.Equal(new[] { "FA 2063/1", "FR 2063/1" }, fora.Select(x => x.GetNomeDoc()).ToArray());
            var linhas = srv.GetLinhasAgendas(agenda.ID).OrderBy(x => x.ID).ToList();
            Assert.Equal(new[] { "Propina 100 FA 2063/1", "Cantina 40 FA 2063/1", "Seguro 25 FR 2063/1" }, linhas.Select(x => x.Descricao + " " + x.Valor + " " + x.DescricaoDocumento).ToArray());
            Assert.Equal(new[] { idPropina, 0, 0 }, linhas.Select(x => x.IdProduto).ToArray());
            Assert.Equal(new[] { fora[0].Iddoc, fora[0].Iddoc, fora[1].Iddoc }, linhas.Select(x => x.IDdoc).ToArray());
            // The FA total is 100 + 40 = 140 and the FR total is 25, both stored with the year and
            // class given on import.
            Assert.Equal(new[] { "FA 140 5 A", "FR 25 5 A" }, new DocumentosVendaService().GetDocumentosAgenda(agenda.ID).Select(x => x.TipoDoc + " " + x.ValorTotal + " " + x.AnoEscolar + " " + x.Turma).OrderBy(x => x).ToArray());
            var reciboLocal = Assert.Single(new DocumentosLiquidacaoService().GetDocumentosAgenda(agenda.ID));
            Assert.Equal("RE R2063 70", reciboLocal.TipoDoc + " " + reciboLocal.Serie + " " + reciboLocal.Valor);
            // Now in the agenda: none left outside, and the same invoice cannot go in twice.
            Assert.Empty(new FaturacaoService().GetDocsPrimaveraNaoPresentesAgenda(bd.Cnn, 2063, acesso.Nif));
            // Once the FA is in the agenda, a second import of it throws, and the message names
            // the document.
            var repetida = Assert.Throws<Exception>(() => srv.CriaLinhasDocumento(fora[0], bd.Cnn, null, agenda));
            Assert.Equal("Este documento FA 2063/1 já existe em agendas", repetida.Message);
        }

        [Fact]
        public void FaturasDeMocambiqueLevadasParaAAgenda()
        {
            // The school's invoicing system names invoices FAC, invoice-receipts FAR and receipts REC.
            var acesso = bd.Acesso("600063500");
            acesso.TipoDocs.Find(x => x.CodTipoDoc == "FA").Tipo = "FAC";
            acesso.TipoDocs.Find(x => x.CodTipoDoc == "FR").Tipo = "FAR";
            new AcessoAoServico(bd.Cnn).Save(acesso);
            acesso = new AcessoAoServico(bd.Cnn).Get(1);
            // The receipt series gets type REC, so the receipt of 70 made in LevaParaAAgenda is a
            // REC.
            var docs = ComSeries(acesso, 2064, "FAC", "FAR", "REC");
            var srv = new AgendaService();
            var agenda = srv.GetAgenda(srv.SaveAgenda(new Agenda(0, 2064, 10065, "26410065"), new List<LinhaAgenda>(), "ana"));
            var nifEscola = typeof(Helpers.TipoDocumentosHelper).GetField("NIFEscola", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The school's NIF is read once per process: this test stands for a process of this school.
            nifEscola.SetValue(null, null);
            try
            {
                var fora = LevaParaAAgenda(acesso, docs, "2064", "REC", "R2064", agenda);

                Assert.Equal(new[] { "FAC 2064/1", "FAR 2064/1" }, fora.Select(x => x.GetNomeDoc()).ToArray());
                Assert.Equal(new[] { 100.0, 40, 25 }, srv.GetLinhasAgendas(agenda.ID).OrderBy(x => x.ID).Select(x => x.Valor).ToArray());
                Assert.Empty(new FaturacaoService().GetDocsPrimaveraNaoPresentesAgenda(bd.Cnn, 2064, acesso.Nif));
                var recibo = Assert.Single(new DocumentosLiquidacaoService().GetDocumentosAgenda(agenda.ID));
                // The local receipt is stored with type RE, and the school's own type REC is kept
                // as its external type.
                Assert.Equal("RE REC", recibo.TipoDoc + " " + recibo.TipoDocExternal);
            }
            finally
            {
                // The field is cleared again in finally, so a later test in the same process reads
                // its own school's NIF afresh, even when this test fails.
                nifEscola.SetValue(null, null);
            }
        }
    }
}
