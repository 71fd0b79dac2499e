/*
 * Checks the SEPA direct debit path both ways. Remessa saves a creditor, a file record and two
 * mandates in the shared database, then groups three movements into payment blocks by sequence
 * type. CEPAservice turns that into pain.008 XML, which the first test reads back by XPath and
 * passes through SEPAValidator, once as generated and then after two edits that must fail. The
 * second test builds two pain.002 status reports as strings, zips them, and checks what
 * OpenZipFileRetornoDD returns for each transaction, including the code descriptions. Both tests
 * share the one BaseDados of the "Escola" collection, and parallel test runs are off for the
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Faturacao.API.V2;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Faturacao.Tests
{
    [Collection("Escola")]
    public class CEPATests
    {
        /// <summary>
        /// The generated elements sit in this default namespace, so each XPath below must use the
        /// "p" prefix bound to it or it finds nothing.
        /// </summary>
        private const string Pain008 = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02";
        /// <summary>
        /// The same fixture instance is handed to every class in the collection, so records saved
        /// here stay in the database for the other tests.
        /// </summary>
        private readonly BaseDados bd;

        public CEPATests(BaseDados bd)
        {
            this.bd = bd;
        }

        /// <summary>
        /// Builds the file the way the back office does: creditor and file record from the
        /// database, one payment block per sequence type, one movement per mandate and amount.
        /// </summary>
        private DadosFicheiroBanco Remessa()
        {
            var credor = new DadosDoCredor(bd.Cnn).Save(new DadosCredor(0, "Escola Básica de São João", "PT12ZZZ123456", "PT50000201231234567890154", "CGDIPTPL"));
            // Save returns the record with its generated Id; reading it back makes the file use
            // the values as stored, the way the back office does.
            credor = new DadosDoCredor(bd.Cnn).Get(credor.Id);
            var data = new DateTime(2026, 10, 5, 9, 30, 0);
            // fich.MsgId becomes the message id of the file and the prefix of every payment block
            // id built below.
            var fich = new FichSEPA(bd.Cnn).Save(new FicheiroSEPA(0, "20261005093000PAIN008.xml", data, ""));

            var mandatos = new MandatosCliente(bd.Cnn);
            var m1 = mandatos.Save(new Mandatos(0, "PT50003506510000000000123", "CGDIPTPL", new DateTime(2026, 9, 1), 11, 7, true, "Propinas", "200000011", "João Conceição", "RCUR"));
            var m2 = mandatos.Save(new Mandatos(0, "PT50001000001234567890133", "BBPIPTPL", new DateTime(2025, 9, 1), 12, 8, true, "Propinas", "200000012", "Inês Gonçalves", "RCUR"));
            // Both mandates are saved with "RCUR", but only m2 goes through
            // MudaEstadoTipoCobranca. The assertions expect m1's movement in an FRST block and
            // m2's two movements in an RCUR block.
            mandatos.MudaEstadoTipoCobranca(new List<int> { m2.Id });
            // Reread so the movements are built from the stored state after that change, not from
            // the objects returned by Save.
            m1 = mandatos.Get(m1.Id);
            m2 = mandatos.Get(m2.Id);

            // One movement per (mandate, amount, reference). The reference becomes the EndToEndId,
            // and the amounts 45.5 + 30 + 12.35 give the 87.85 control sum checked in the header.
            var movimentos = new[] { Tuple.Create(m1, 45.5, "FT 2026/101"), Tuple.Create(m2, 30.0, "FT 2026/102"), Tuple.Create(m2, 12.35, "FT 2026/103") }
                .Select(x => new DadosFicheiroBanco.InformacaoPagamento.Movimentos(x.Item1.IBAN, x.Item1.BIC, x.Item2, x.Item1.GetMandatoStr(), x.Item1.DataAssinatura,
                    x.Item1.NomeCliente, x.Item3, x.Item1.TipoCobranca, x.Item1.EstadoEnvio)).ToList();
            // One block per distinct EstadoCobranca, with id MsgId + "-" + type + "-1" and
            // collection date 12 Oct 2026. FindAll puts every movement of that type in it: here
            // the FRST block gets 45.50 and the RCUR block gets 30.00 and 12.35.
            var blocos = movimentos.Select(x => x.EstadoCobranca).Distinct()
                .Select(tipo => new DadosFicheiroBanco.InformacaoPagamento(tipo, fich.MsgId + "-" + tipo + "-1", new DateTime(2026, 10, 12),
                    credor.NomeCredor, credor.IBAN, credor.BIC, credor.NumSEPA, movimentos.FindAll(x => x.EstadoCobranca == tipo))).ToList();
            return new DadosFicheiroBanco(data, fich.MsgId, credor.NomeCredor, blocos);
        }

        /// <summary>
        /// Returns the sender of the last MostraResultados event as the message. A valid file
        /// yields "" and an invalid one a text starting with "Erro: ". If the event never fires,
        /// the result stays null.
        /// </summary>
        private static string Validar(string xml)
        {
            string mensagem = null;
            var validador = new SEPAValidator();
            validador.MostraResultados += (sender, e) => mensagem = (string)sender;
            validador.ValidarSEPA_XML(xml);
            return mensagem;
        }

        [Fact]
        public void FicheiroSEPAGeradoEValido()
        {
            var dados = Remessa();
            // The second argument is the initiating party's id; it must come out in
            // InitgPty/Id/PrvtId/Othr/Id.
            var xml = new CEPAservice().GeraFicheiroSEPA_XML(dados, "500000011");

            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("p", Pain008);
            Assert.Equal(dados.MensagemIdentificacao, doc.SelectSingleNode("//p:GrpHdr/p:MsgId", ns).InnerText);
            Assert.Equal("3", doc.SelectSingleNode("//p:GrpHdr/p:NbOfTxs", ns).InnerText);
            Assert.Equal("87.85", doc.SelectSingleNode("//p:GrpHdr/p:CtrlSum", ns).InnerText);
            // The creditor was saved as "Escola Básica de São João"; the file carries it without
            // accents.
            Assert.Equal("Escola Basica de Sao Joao", doc.SelectSingleNode("//p:GrpHdr/p:InitgPty/p:Nm", ns).InnerText);
            Assert.Equal("500000011", doc.SelectSingleNode("//p:InitgPty/p:Id/p:PrvtId/p:Othr/p:Id", ns).InnerText);

            var blocos = doc.SelectNodes("//p:PmtInf", ns).Cast<XmlNode>().ToList();
            // The FRST block comes before the RCUR block. The next two lines check their counts (1
            // and 2) and their sums (45.50, and 30.00 + 12.35 = 42.35).
            Assert.Equal(new[] { "FRST", "RCUR" }, blocos.Select(b => b.SelectSingleNode("p:PmtTpInf/p:SeqTp", ns).InnerText));
            Assert.Equal(new[] { "1", "2" }, blocos.Select(b => b.SelectSingleNode("p:NbOfTxs", ns).InnerText));
            Assert.Equal(new[] { "45.50", "42.35" }, blocos.Select(b => b.SelectSingleNode("p:CtrlSum", ns).InnerText));
            Assert.Equal("PT12ZZZ123456", blocos[1].SelectSingleNode("p:CdtrSchmeId/p:Id/p:PrvtId/p:Othr/p:Id", ns).InnerText);

            // The second transaction of the RCUR block is m2's 12.35 for FT 2026/103.
            var tx = blocos[1].SelectNodes("p:DrctDbtTxInf", ns)[1];
            Assert.Equal("FT 2026/103", tx.SelectSingleNode("p:PmtId/p:EndToEndId", ns).InnerText);
            Assert.Equal("12.35", tx.SelectSingleNode("p:InstdAmt", ns).InnerText);
            Assert.Equal("EUR", tx.SelectSingleNode("p:InstdAmt/@Ccy", ns).Value);
            // MndtId is whatever GetMandatoStr gave for m2. DtOfSgntr is m2's signature date
            // 2025-09-01 written as yyyy-MM-dd.
            Assert.Equal(dados.LinhasPagamento[1].LMovimentos[1].MandatoNumAutorizacao, tx.SelectSingleNode("p:DrctDbtTx/p:MndtRltdInf/p:MndtId", ns).InnerText);
            Assert.Equal("2025-09-01", tx.SelectSingleNode("p:DrctDbtTx/p:MndtRltdInf/p:DtOfSgntr", ns).InnerText);
            Assert.Equal("PT50001000001234567890133", tx.SelectSingleNode("p:DbtrAcct/p:Id/p:IBAN", ns).InnerText);
            Assert.Equal("Ines Goncalves", tx.SelectSingleNode("p:Dbtr/p:Nm", ns).InnerText);

            Assert.Equal("", Validar(xml));
            // The file checked by its path can be written again right after.
            var caminho = Path.GetTempFileName();
            File.WriteAllText(caminho, xml);
            // Validation by path: the second WriteAllText to the same path would throw if the
            // validator still held the file open.
            new SEPAValidator().ValidarSEPA(caminho);
            File.WriteAllText(caminho, xml);
            File.Delete(caminho);

            var mndtId = tx.SelectSingleNode("p:DrctDbtTx/p:MndtRltdInf/p:MndtId", ns);
            // Removing MndtId from one transaction must make validation fail, with a message that
            // names the element.
            mndtId.ParentNode.RemoveChild(mndtId);
            var semMandato = Validar(doc.OuterXml);
            Assert.StartsWith("Erro: ", semMandato);
            Assert.Contains("MndtId", semMandato);

            // Only the 45.50 amount is changed. A third decimal must be rejected, and the message
            // quotes the bad value.
            var tresDecimais = Validar(xml.Replace(">45.50</InstdAmt>", ">45.505</InstdAmt>"));
            Assert.StartsWith("Erro: ", tresDecimais);
            Assert.Contains("45.505", tresDecimais);
        }

        /// <summary>
        /// One TxInfAndSts element. It has a fixed RCUR sequence, debtor agent BBPIPTPL, signature
        /// date 2025-09-01 and collection date 2026-10-12; only the reference, reason code, status,
        /// amount, mandate, name and IBAN vary.
        /// </summary>
        private static string Transacao(string referencia, string codigo, string sts, string valor, string mandato, string nome, string iban)
        {
            return "<TxInfAndSts><StsId>301</StsId><OrgnlEndToEndId>" + referencia + "</OrgnlEndToEndId><TxSts>" + sts + "</TxSts>"
                + "<StsRsnInf><Rsn><Cd>" + codigo + "</Cd></Rsn></StsRsnInf>"
                + "<OrgnlTxRef><Amt><InstdAmt Ccy=\"EUR\">" + valor + "</InstdAmt></Amt><ReqdColltnDt>2026-10-12</ReqdColltnDt>"
                + "<PmtTpInf><SvcLvl><Cd>SEPA</Cd></SvcLvl><LclInstrm><Cd>CORE</Cd></LclInstrm><SeqTp>RCUR</SeqTp></PmtTpInf>"
                + "<MndtRltdInf><MndtId>" + mandato + "</MndtId><DtOfSgntr>2025-09-01</DtOfSgntr></MndtRltdInf>"
                + "<Dbtr><Nm>" + nome + "</Nm></Dbtr><DbtrAcct><Id><IBAN>" + iban + "</IBAN></Id></DbtrAcct>"
                + "<DbtrAgt><FinInstnId><BIC>BBPIPTPL</BIC></FinInstnId></DbtrAgt></OrgnlTxRef></TxInfAndSts>";
        }

        /// <summary>A pain.002 payment status report as the bank returns it.</summary>
        private static string Retorno(string criadoEm, string msgIdOriginal, string codigoGrupo, string codigoLote, params string[] transacoes)
        {
            // MsgId is "RET" plus criadoEm without '-', ':' and 'T' (for example
            // "2026-10-13T08:15:00" gives "RET20261013081500"). OrgnlNbOfTxs is the number of
            // transactions passed, OrgnlCtrlSum is always 42.35, and the single block id is
            // msgIdOriginal + "-RCUR-1".
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.002.001.03\"><CstmrPmtStsRpt>"
                + "<GrpHdr><MsgId>RET" + criadoEm.Replace("-", "").Replace(":", "").Replace("T", "") + "</MsgId><CreDtTm>" + criadoEm + "</CreDtTm></GrpHdr>"
                + "<OrgnlGrpInfAndSts><OrgnlMsgId>" + msgIdOriginal + "</OrgnlMsgId><OrgnlMsgNmId>pain.008.001.02</OrgnlMsgNmId>"
                + "<OrgnlNbOfTxs>" + transacoes.Length + "</OrgnlNbOfTxs><OrgnlCtrlSum>42.35</OrgnlCtrlSum><StsRsnInf><Rsn><Prtry>" + codigoGrupo + "</Prtry></Rsn></StsRsnInf></OrgnlGrpInfAndSts>"
                + "<OrgnlPmtInfAndSts><OrgnlPmtInfId>" + msgIdOriginal + "-RCUR-1</OrgnlPmtInfId><OrgnlNbOfTxs>" + transacoes.Length + "</OrgnlNbOfTxs>"
                + "<StsRsnInf><Rsn><Prtry>" + codigoLote + "</Prtry></Rsn></StsRsnInf>"
                + string.Concat(transacoes) + "</OrgnlPmtInfAndSts></CstmrPmtStsRpt></Document>";
        }

        /// <summary>
        /// The group and lot codes are M001/L001, with one accepted transaction (ACCP, code 0000,
        /// 30.00) and one rejected transaction (RJCT, AM04, 12.35) for the two FT references of m2.
        /// </summary>
        private static readonly string RetornoParcial = Retorno("2026-10-13T08:15:00", "20261005093000-1", "M001", "L001",
            Transacao("FT 2026/102", "0000", "ACCP", "30.00", "00000000002", "Ines Goncalves", "PT50001000001234567890133"),
            Transacao("FT 2026/103", "AM04", "RJCT", "12.35", "00000000002", "Ines Goncalves", "PT50001000001234567890133"));

        [Fact]
        public void RetornoDDLidoDoZipDescreveOsCodigosPorData()
        {
            // A fresh folder per run; the finally block deletes it with everything in it, even
            // when an assertion fails.
            var pasta = Path.Combine(Path.GetTempPath(), "retornos-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            var zipPath = Path.Combine(pasta, "retornos.zip");
            // An earlier report, dated 7 Oct, whose whole group and lot were rejected (M002/LH16),
            // with one MD01 rejection.
            var anterior = Retorno("2026-10-07T18:00:00", "20260930120000-1", "M002", "LH16",
                Transacao("FT 2026/090", "MD01", "RJCT", "45.50", "00000000001", "Joao Conceicao", "PT50003506510000000000123"));
            try
            {
                // The using block closes the archive before OpenZipFileRetornoDD reads it.
                using (var zip = new ZipOutputStream(File.Create(zipPath)))
                {
                    // The later report is written as the first entry, yet the expected order below
                    // starts with FT 2026/090 from the 7 Oct report. So results do not follow
                    // entry order.
                    foreach (var ficheiro in new[] { Tuple.Create("pain002-1013.xml", RetornoParcial), Tuple.Create("pain002-1007.xml", anterior) })
                    {
                        zip.PutNextEntry(new ZipEntry(ficheiro.Item1));
                        var bytes = Encoding.UTF8.GetBytes(ficheiro.Item2);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                }

                var resultados = new CEPAservice().OpenZipFileRetornoDD(zipPath);

                Assert.Equal(new[] { "FT 2026/090", "FT 2026/102", "FT 2026/103" }, resultados.Select(r => r.ReferenciaDoc));
                var primeiro = resultados[0];
                Assert.Equal("MD01", primeiro.CodigoMotivoReversao);
                // The reason text comes from the CodigosDD.DcCodigosReversao table for the
                // transaction's code.
                Assert.Equal(CodigosDD.DcCodigosReversao["MD01"], primeiro.MensagemCodigoMotivoReversao);
                // M002 and LH16 are the codes behind these two header and lot descriptions.
                Assert.Equal("Mensagem totalmente rejeitada", primeiro.DescricaoCodigoCabecalho);
                Assert.Equal("Todas as transacções de um lote foram rejeitadas", primeiro.DescricaoCodigoLotePagamento);
                Assert.Equal("Joao Conceicao", primeiro.NomeDevedor);

                // Both transactions of the 13 Oct report carry the M001/L001 descriptions and the
                // CreDtTm of their report.
                Assert.All(resultados.Skip(1), r => Assert.Equal("Mensagem parcialmente aceite", r.DescricaoCodigoCabecalho));
                Assert.All(resultados.Skip(1), r => Assert.Equal("Parcialmente aceite", r.DescricaoCodigoLotePagamento));
                Assert.All(resultados.Skip(1), r => Assert.Equal(new DateTime(2026, 10, 13, 8, 15, 0), r.DataHoraReport));
                var aceite = resultados[1];
                Assert.Equal("0000", aceite.CodigoMotivoReversao);
                Assert.Equal("Normal; lançamento executado; relação de dados válida", aceite.MensagemCodigoMotivoReversao);
                // TotalLotePagto holds the transaction's own InstdAmt as text ("30.00"), not the
                // report's OrgnlCtrlSum of 42.35.
                Assert.Equal("30.00", aceite.TotalLotePagto);
                var rejeitada = resultados[2];
                Assert.Equal("AM04", rejeitada.CodigoMotivoReversao);
                Assert.Equal("Insuficiência de fundos", rejeitada.MensagemCodigoMotivoReversao);
                Assert.Equal("Instruções de Débito Direto", rejeitada.MensagemCodigoMensagemServico);
                Assert.Equal("12.35", rejeitada.TotalLotePagto);
                Assert.Equal("00000000002", rejeitada.Mandato);
                Assert.Equal("PT50001000001234567890133", rejeitada.IBANDev);
                // GrpMsgId is the OrgnlMsgId the report refers to.
                Assert.Equal("20261005093000-1", rejeitada.GrpMsgId);
            }
            finally
            {
                Directory.Delete(pasta, true);
            }
        }
    }
}
