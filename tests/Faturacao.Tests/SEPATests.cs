/*
 * Exercises the SEPA direct-debit data kept through bd.Cnn: mandates, creditor data, SEPA file
 * records, bank account validation, and the remittance flow that turns unpaid invoices into a
 * pain.008 file. The remittance test first builds its own guardians, agendas, sales documents and
 * a receipt. RemessasBanco then picks the documents to collect, FaturacaoService builds the
 * remittance, and RemessasBanco saves it. Finally GerarSepaCobranca writes the XML file and links
 * it to the remittance. Mandates, agenda lines and documents are joined by ids and NIFs, so all
 * three must be saved before the collectable list is read. The last test checks the rule against
 * two first collections on one new mandate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Faturacao.API.V2;
using Faturacao.DBASE.Models.Agenda;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Agendas;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.Services;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class SEPATests
    {
        /// <summary>
        /// Shared fixture. Its Cnn connection is what every service in these tests is built on.
        /// </summary>
        private readonly BaseDados bd;

        public SEPATests(BaseDados bd)
        {
            this.bd = bd;
        }

        private static Mandatos Mandato(string nif, int idAluno)
        {
            // Same account, BIC and signing date (1 September 2026) every time, so only the NIF
            // and the student id differ between mandates.
            return new Mandatos(0, "PT50000201231234567890154", "CGDIPTPL", new DateTime(2026, 9, 1), idAluno, 7, false, "Propinas", nif, "Ana Silva", "RCUR");
        }

        [Fact]
        public void MandatosGuardaAtivaUmPorNIFEApaga()
        {
            var api = new MandatosCliente(bd.Cnn);
            var m1 = api.Save(Mandato("200000001", 1));
            var m2 = api.Save(Mandato("200000001", 2));
            var outro = api.Save(Mandato("200000002", 3));
            // Save returns the mandate with its new id, and ids grow in save order.
            Assert.True(m1.Id > 0 && m2.Id > m1.Id);
            Assert.Equal(2, api.GetNIF("200000001").Count);

            // Activating m2 after m1 leaves m2 as the only active mandate of that NIF.
            api.SetAtivo(m1.Id);
            api.SetAtivo(m2.Id);
            Assert.Equal(m2.Id, api.GetNIFAtivo("200000001").Id);
            Assert.Single(api.GetNIF("200000001"), x => x.AutorizacaoAtiva);
            // The other NIF's mandate was never activated, so it has no active one.
            Assert.Null(api.GetNIFAtivo("200000002"));

            // A saved mandate waits for its first collection until MudaEstadoTipoCobranca moves it
            // to RCUR. After that it leaves this list.
            Assert.Contains(api.GetAtivosPrimeiraCobranca(), x => x.Id == m2.Id);
            api.MudaEstadoTipoCobranca(new System.Collections.Generic.List<int> { m2.Id });
            Assert.Equal("RCUR", api.Get(m2.Id).EstadoEnvio);
            Assert.DoesNotContain(api.GetAtivosPrimeiraCobranca(), x => x.Id == m2.Id);

            // Delete removes the row: Get by id then gives null, while the full list still holds
            // the others.
            api.Delete(outro.Id);
            Assert.Null(api.Get(outro.Id));
            Assert.Contains(api.Get(), x => x.Id == m1.Id);
        }

        [Fact]
        public void DadosDoCredorGuardaELe()
        {
            var api = new DadosDoCredor(bd.Cnn);
            // Id 0 inserts. Saving the returned object again updates the same row, as the read
            // shows.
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
            // MsgId is built from the file date as yyyyMMddHHmmss plus the new id: 5 October 2026
            // 09:30:00 gives 20261005093000-<id>.
            var fich = api.Save(new FicheiroSEPA(0, "sepa.xml", data, "/tmp/sepa.xml"));

            Assert.True(fich.Id > 0);
            Assert.Equal("20261005093000-" + fich.Id, api.Get(fich.Id).MsgId);
            // This file has the highest id; once it is deleted the maximum falls below it.
            Assert.Equal(fich.Id, api.GetMaxId());

            api.Delete(fich.Id);
            Assert.Null(api.Get(fich.Id));
            Assert.True(api.GetMaxId() < fich.Id);
        }

        [Fact]
        public void ContasBancariasValidadasAntesDoFicheiro()
        {
            // Creditor row with id 1, written here as in the remittance test.
            new DadosDoCredor(bd.Cnn).Save(new DadosCredor(1, "Escola Básica", "PT12ZZZ123456", "PT50000201231234567890154", "CGDIPTPL"));
            var mandatos = new MandatosCliente(bd.Cnn);
            var bom = mandatos.Save(Mandato("200000011", 11));
            // Account written with spaces and a three-letter BIC; this mandate is expected to fail
            // both checks.
            var mau = mandatos.Save(new Mandatos(0, "PT50 0002 0123 1234 5678 9015 5", "CGD", new DateTime(2026, 9, 1), 12, 7, false, "Propinas", "200000012", "Rui Mau", "RCUR"));
            mandatos.SetAtivo(bom.Id);
            mandatos.SetAtivo(mau.Id);

            // The two NIFs to check. The first, with the valid account, must produce no message.
            var erros = new Faturacao.Services.FaturacaoService().ValidaContasBancarias(new System.Collections.Generic.List<string> { "200000011", "200000012" }, bd.Cnn);

            // Two messages for the bad mandate: the IBAN one names the holder and comes first,
            // then the BIC one.
            Assert.Equal(2, erros.Count);
            Assert.Contains("Rui Mau", erros[0]);
            Assert.EndsWith("Tem o IBAN inválido.", erros[0]);
            Assert.EndsWith("Tem o B.I.C inválido.", erros[1]);
        }

        [Fact]
        public void RemessaDasFaturasPorCobrarGeraOFicheiroSEPA()
        {
            // Two guardians, only Clara with a mandate; the invoices of the two students in the local mirror.
            var responsaveis = new API.V1.ResponsaveisFinanceiros(bd.Cnn);
            // The guardian ids returned by Save link agendas, documents and the mandate. Only
            // Clara, student 3601, gets a mandate.
            int clara = responsaveis.Save(new Responsavel(0, 3601, "Clara Sousa", "236000011", 100, false, "MAE", "", "", "", "", "", "Mãe", false, "", ""), "ana");
            int hugo = responsaveis.Save(new Responsavel(0, 3602, "Hugo Dias", "236000012", 100, false, "PAI", "", "", "", "", "", "Pai", false, "", ""), "ana");
            // Clara's mandate is new, so her collections must go out as first ones (FRST).
            var mandato = new MandatosCliente(bd.Cnn).Save(new Mandatos(0, "PT50003506510000003601186", "CGDIPTPL", new DateTime(2026, 9, 1), 3601, clara, true, "Propinas", "236000011", "Clara Sousa", "RCUR"));
            var vendas = new DocumentosVendaService();
            var agendas = new AgendaService();
            // Per guardian, the document numbers and amounts: Clara has 45.5, 30.25, 50 and 20 on
            // 3601 to 3604, and Hugo has 70 on 3605. Each number n gives document V.FA.n, client
            // Cn and an agenda line pointing at that document.
            foreach (var f in new[] { Tuple.Create(clara, new[] { 3601, 3602, 3603, 3604 }, new[] { 45.5, 30.25, 50, 20 }), Tuple.Create(hugo, new[] { 3605 }, new[] { 70.0 }) })
            {
                var resp = responsaveis.Get(f.Item1);
                int idAgenda = agendas.SaveAgenda(new Agenda(0, 2026, resp.IdAluno, resp.Nif), f.Item2.Select((n, i) =>
                    new LinhaAgenda() { Descricao = "Propina", Valor = f.Item3[i], IdResponsavel = f.Item1, DataFaturacaoEsperada = new DateTime(2026, 10, 1), DescricaoDocumento = "FT A/" + n, IDdoc = "V.FA." + n }).ToList(), "ana");
                // Every document is dated 1 October 2026, falls due on 12 October 2026 and carries
                // payment mode DD.
                for (int i = 0; i < f.Item2.Length; i++)
                    vendas.SaveDocumento(new DocumentoDeVenda(0, "V.FA." + f.Item2[i], "C" + f.Item2[i], resp.NomeResponsavel, resp.Nif, "FA", "FT", "A", f.Item2[i], new DateTime(2026, 10, 1), new DateTime(2026, 10, 12), f.Item3[i], false, "", "", "DD", "", null, null, idAgenda, "2026/2027", "", false), "ana");
            }
            // 3603 cancelled, 3604 already paid.
            vendas.AnulaDocumento("V.FA.3603", "ana");
            var liquidacoes = new DocumentosLiquidacaoService();
            // Receipt of 20 whose single line settles all of V.FA.3604, leaving nothing to collect
            // on it.
            var recibo = liquidacoes.SaveDocumento(new DocumentoDeLiquidacao(0, "R.RE.3604", "Clara Sousa", "C3604", "236000011", new DateTime(2026, 10, 5), "RE", "RE", "R", 3604, 20, "NUM", "", null, null, 0), "ana");
            liquidacoes.SaveLinhaDocumento(new LinhaDocumentoDeLiquidacao(0, "R.RE.3604.1", "R.RE.3604", recibo.ID, 20, 0, "FA", "A", 3604, "V.FA.3604"), "ana");

            // Two more invoices of Clara whose agenda lines read the same: series A began its numbering again.
            int agendaClara = agendas.GetAgenda(3601, 2026).ID;
            foreach (var id in new[] { "V.FA.3801", "V.FA.3802" })
            {
                // Both documents carry series A number 1, and their agenda lines read FT A/1; only
                // their ids differ.
                vendas.SaveDocumento(new DocumentoDeVenda(0, id, "C3601", "Clara Sousa", "236000011", "FA", "FT", "A", 1, new DateTime(2026, 10, 1), new DateTime(2026, 10, 12), 15, false, "", "", "DD", "", null, null, agendaClara, "2026/2027", "", false), "ana");
                agendas.SaveLinhaAgenda(new LinhaAgenda() { AgendaID = agendaClara, Descricao = "Visita", Valor = 15, IdResponsavel = clara, DataFaturacaoEsperada = new DateTime(2026, 10, 1), DescricaoDocumento = "FT A/1", IDdoc = id }, "ana");
            }

            var remessas = new RemessasBanco(bd.Cnn);
            // Only Clara's 3601 and 3602 remain: 3603 is cancelled, 3604 is settled, and Hugo's
            // 3605 is left out because Hugo has no mandate.
            var docs = remessas.GetDocumentosParaCobrancas().FindAll(x => x.IDdoc.StartsWith("V.FA.36"));
            Assert.Equal(new[] { "V.FA.3601", "V.FA.3602" }, docs.Select(x => x.IDdoc));
            // Both renumbered documents are offered, so an equal number and description do not
            // merge them.
            Assert.Equal(new[] { "V.FA.3801", "V.FA.3802" }, remessas.GetDocumentosParaCobrancas().Select(x => x.IDdoc).Where(x => x.StartsWith("V.FA.38")).OrderBy(x => x));
            Assert.All(docs, x => Assert.Equal("236000011", x.NifResponsavel));

            // The documents' due date is carried over as the collection due date.
            Assert.All(docs, x => Assert.Equal(new DateTime(2026, 10, 12), x.DataVencimento));
            var servico = new FaturacaoService();
            // The remittance adds up the offered documents: 45.5 + 30.25 = 75.75.
            var remessa = servico.CriaRemessaComBaseDocumentos(docs, 2026, bd.Cnn);
            Assert.Equal(75.75, remessa.ValorTotal, 6);
            Assert.Equal(new[] { 45.5, 30.25 }, remessa.LinhasRem.Select(x => x.TotalDocumento));
            // Each line takes the mandate reference, the IBAN and the sequence FRST, the SEPA code
            // for a first collection.
            Assert.All(remessa.LinhasRem, x => Assert.Equal(mandato.GetMandatoStr() + " FRST PT50003506510000003601186", x.Mandato + " " + x.EstadoCobranca + " " + x.IBAN));
            // Saving gives the remittance the id that later appears in PmtInfId.
            remessa = remessas.Save(remessa);

            // The creditor row with id 1 is written before the file is generated.
            new DadosDoCredor(bd.Cnn).Save(new DadosCredor(1, "Escola Básica", "PT12ZZZ123456", "PT50000201231234567890154", "CGDIPTPL"));
            // A unique temporary folder, removed in the finally block whatever the outcome.
            var pasta = Path.Combine(Path.GetTempPath(), "sepa-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The file is written under FICHEIROS_SEPA inside the folder and recorded with its
                // MsgId.
                var fich = servico.GerarSepaCobranca(ref remessa, pasta, bd.Cnn, "500000036");

                Assert.Equal(fich.Id, remessas.Get(remessa.Id).IdFicheiro);
                // Once a file is linked, the remittance can no longer be deleted.
                Assert.False(remessas.PodeApagar(remessa.Id));
                Assert.Equal(Path.Combine(pasta, "FICHEIROS_SEPA", fich.NomeFicheiro), fich.PathFile);
                var xml = new XmlDocument();
                xml.Load(fich.PathFile);
                var ns = new XmlNamespaceManager(xml.NameTable);
                // The pain.008.001.02 namespace must be bound to a prefix before the XPath queries
                // can match elements.
                ns.AddNamespace("p", "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02");
                Assert.Equal(fich.MsgId, xml.SelectSingleNode("//p:GrpHdr/p:MsgId", ns).InnerText);
                // CtrlSum is the remittance total, written with a point as decimal separator.
                Assert.Equal("75.75", xml.SelectSingleNode("//p:GrpHdr/p:CtrlSum", ns).InnerText);
                // The payment information id joins MsgId, the sequence type FRST and the
                // remittance id with hyphens.
                Assert.Equal(fich.MsgId + "-FRST-" + remessa.Id, xml.SelectSingleNode("//p:PmtInf/p:PmtInfId", ns).InnerText);
                // The requested collection date is the documents' due date, 12 October 2026.
                Assert.Equal("2026-10-12", xml.SelectSingleNode("//p:PmtInf/p:ReqdColltnDt", ns).InnerText);
                Assert.Equal(new[] { "TFASAN3601", "TFASAN3602" }, xml.SelectNodes("//p:DrctDbtTxInf/p:PmtId/p:EndToEndId", ns).Cast<XmlNode>().Select(x => x.InnerText));
                // After generation the collected documents are no longer offered for collection.
                Assert.DoesNotContain(remessas.GetDocumentosParaCobrancas(), x => x.IDdoc.StartsWith("V.FA.36"));
            }
            finally
            {
                if (Directory.Exists(pasta))
                    Directory.Delete(pasta, true);
            }
        }

        [Fact]
        public void DuasCobrancasIniciaisNoMesmoMandatoNovoDaoErro()
        {
            var mandatos = new MandatosCliente(bd.Cnn);
            // Left with the EstadoEnvio that Save gives it; unlike the next mandate, it is not set
            // to RCUR.
            var novo = mandatos.Save(new Mandatos(0, "PT50003300000000003602297", "BCOMPTPL", new DateTime(2026, 10, 1), 3701, 0, true, "Propinas", "237000011", "Marta Lima", "RCUR"));
            // EstadoEnvio is set to RCUR explicitly, so this mandate's collection counts as
            // recurrent.
            var recorrente = new Mandatos(0, "PT50000700000000003701158", "BESCPTPL", new DateTime(2025, 9, 1), 3702, 0, true, "Propinas", "237000012", "Paulo Reis", "RCUR") { EstadoEnvio = "RCUR" };
            recorrente = mandatos.Save(recorrente);
            // Collection date 5 November 2026, the date named in the error.
            var remessa = new RemessaBancaria(2026, DateTime.Today, 0, new DateTime(2026, 11, 5));
            // Two lines on the new mandate (3701 and 3702) and one on the recurrent one. Each line
            // takes its collection state from the mandate's EstadoEnvio.
            foreach (var l in new[] { Tuple.Create(novo, 3701), Tuple.Create(novo, 3702), Tuple.Create(recorrente, 3703) })
                remessa.LinhasRem.Add(new LinhasRemessasBanc(0, "V.FA." + l.Item2, "FA", "A", l.Item2, l.Item1.NIF, l.Item1.GetMandatoStr(), l.Item1.NomeCliente, l.Item1.IBAN, l.Item1.BIC, 40, l.Item1.EstadoEnvio, l.Item1.DataAssinatura, l.Item1.EstadoEnvio));

            var nifsComErro = new List<string>();
            // Errors are returned, and the NIFs at fault are added to the list passed by ref.
            var erros = new FaturacaoService().ValidaDataCobranca(remessa, bd.Cnn, ref nifsComErro);

            // Only the new mandate's NIF fails: the recurrent mandate's single line passes, but
            // two first collections on one date do not.
            Assert.Equal(new[] { "237000011" }, nifsComErro);
            // One message for the mandate, two sentences joined by CRLF, with the date as
            // dd-MM-yyyy.
            Assert.Equal("O Mandato Nº" + novo.GetMandatoStr() + ", tem mais que uma cobrança INICIAL para 05-11-2026\r\nSó pode enviar uma cobrança INICIAL nesta data para o Mandato Nº " + novo.GetMandatoStr(), Assert.Single(erros));
        }
    }
}
