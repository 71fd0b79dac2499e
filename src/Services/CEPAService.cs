/*
 * Builds SEPA direct-debit initiation XML in the ISO 20022 pain.008.001.02 shape from
 * DadosFicheiroBanco, and turns bank status reports back into flat ResultadosDD rows. Generation
 * runs from GeraFicheiroSEPA or GeraFicheiroSEPA_XML into PreencheCabecalho for the group header,
 * then PreencheInfoPagamento for each payment batch and PreencheTransacaoDD for each debit inside
 * it. Every step appends elements in the order they appear in the output, using the CreateNode
 * helpers. Reading starts from a zip (OpenZipFileRetornoDD), a file path (GetRetornoDD) or a
 * string (GetRetornoDDxml). Json.NET converts the XML to JSON and deserializes it into
 * DDResponseXml.RootObject. Each transaction status then becomes one ResultadosDD, with code
 * descriptions looked up in CodigosDD.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Faturacao.Services
{
    public class CEPAservice
    {
        /// <summary>
        /// Builds the same tree as GeraFicheiroSEPA_XML but writes it to FileName with
        /// XmlDocument.Save instead of returning it as text.
        /// </summary>
        public void GeraFicheiroSEPA(Faturacao.ExternalServices.Domain.DadosFicheiroBanco Dados, string FileName, string nifEscola)
        {
            XmlDocument xmlDoc = new XmlDocument();

            var document = xmlDoc.CreateElement("Document");
            xmlDoc.AppendChild(document);
            // The namespace declarations are set as plain attributes on the root. The child
            // elements are created with CreateElement(name) and carry no namespace URI of their
            // own.
            xmlDoc.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            xmlDoc.DocumentElement.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02");

            // Single wrapper under Document. The group header goes in first and the payment
            // batches follow, because output order is append order.
            var cstmrDrctDbtInitn = CreateNode(xmlDoc, "CstmrDrctDbtInitn");
            document.AppendChild(cstmrDrctDbtInitn);

            // Must run before the batch loop so GrpHdr precedes every PmtInf element.
            PreencheCabecalho(xmlDoc, cstmrDrctDbtInitn, Dados, nifEscola);

            foreach (var DadosCobranca in Dados.LinhasPagamento)
            {
                // Per-batch NbOfTxs and CtrlSum come from this batch's movement count and
                // GetTotal(). The header's totals come separately from Dados.NumTransacoes and
                // Dados.MontanteTotal and are not recomputed from the batches.
                PreencheInfoPagamento(xmlDoc, cstmrDrctDbtInitn, DadosCobranca.LMovimentos.Count, DadosCobranca.GetTotal(), DadosCobranca);
            }

            xmlDoc.Save(FileName);
        }

        /// <summary>
        /// Same construction as GeraFicheiroSEPA; the result is the document's OuterXml string and
        /// nothing is written to disk.
        /// </summary>
        public string GeraFicheiroSEPA_XML(Faturacao.ExternalServices.Domain.DadosFicheiroBanco Dados, string nifEscola)
        {
            XmlDocument xmlDoc = new XmlDocument();

            var document = xmlDoc.CreateElement("Document");
            xmlDoc.AppendChild(document);
            xmlDoc.DocumentElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            xmlDoc.DocumentElement.SetAttribute("xmlns", "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02");

            var cstmrDrctDbtInitn = CreateNode(xmlDoc, "CstmrDrctDbtInitn");
            document.AppendChild(cstmrDrctDbtInitn);

            PreencheCabecalho(xmlDoc, cstmrDrctDbtInitn, Dados, nifEscola);

            foreach (var DadosCobranca in Dados.LinhasPagamento)
            {
                PreencheInfoPagamento(xmlDoc, cstmrDrctDbtInitn, DadosCobranca.LMovimentos.Count, DadosCobranca.GetTotal(), DadosCobranca);
            }


            return xmlDoc.OuterXml;



        }

        /// <summary>
        /// Writes GrpHdr under rootNode: message id, creation time, transaction count, control sum,
        /// and the initiating party's name and private Id.
        /// </summary>
        private void PreencheCabecalho(XmlDocument xmlDoc, XmlNode rootNode, Faturacao.ExternalServices.Domain.DadosFicheiroBanco Dados, string nifEscola)
        {
            var grpHdr = CreateNode(xmlDoc, "GrpHdr");
            rootNode.AppendChild(grpHdr);

            var item = CreateNode(xmlDoc, "MsgId", Dados.MensagemIdentificacao);
            grpHdr.AppendChild(item);

            // Local time with a literal T between date and time, no fractional seconds and no
            // offset.
            item = CreateNode(xmlDoc, "CreDtTm", Dados.DataHoraCriacao.ToString("yyyy-MM-ddTHH:mm:ss"));
            grpHdr.AppendChild(item);

            item = CreateNode(xmlDoc, "NbOfTxs", Dados.NumTransacoes.ToString());
            grpHdr.AppendChild(item);

            // "0.00" always gives two decimals and no grouping. The current culture may use a
            // comma separator, so it is replaced with a dot: 1234.5 formatted under a
            // comma-decimal culture gives "1234,50", which becomes "1234.50".
            item = CreateNode(xmlDoc, "CtrlSum", Dados.MontanteTotal.ToString("0.00").Replace(",", "."));
            grpHdr.AppendChild(item);

            var InitgPty = CreateNode(xmlDoc, "InitgPty");
            grpHdr.AppendChild(InitgPty);

            item = CreateNode(xmlDoc, "Nm", Dados.Nome.RemoveDiacritics());
            InitgPty.AppendChild(item);

            var Id = CreateNode(xmlDoc, "Id");
            InitgPty.AppendChild(Id);

            var PrvtId = CreateNode(xmlDoc, "PrvtId");
            Id.AppendChild(PrvtId);

            var Othr = CreateNode(xmlDoc, "Othr");
            PrvtId.AppendChild(Othr);

            // A null or empty NIF is replaced by the literal NOTPROVIDED, so the Othr/Id element
            // is never left empty.
            if (string.IsNullOrEmpty(nifEscola))
                nifEscola = "NOTPROVIDED";

            item = CreateNode(xmlDoc, "Id", nifEscola);
            Othr.AppendChild(item);
        }

        /// <summary>
        /// Appends one PmtInf block for a collection batch. The caller supplies the count and
        /// total, and the movements of DadosCobranca become the DrctDbtTxInf children at the end.
        /// </summary>
        private void PreencheInfoPagamento(XmlDocument xmlDoc, XmlNode rootNode, int NumTransacoes, double MontanteTotal, Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento DadosCobranca)
        {
            var PmtInf = CreateNode(xmlDoc, "PmtInf");
            rootNode.AppendChild(PmtInf);

            var item = CreateNode(xmlDoc, "PmtInfId", DadosCobranca.PagId);
            PmtInf.AppendChild(item);

            // Payment method, service level and local instrument are fixed (DD, SEPA, CORE); only
            // the sequence type comes from the data.
            item = CreateNode(xmlDoc, "PmtMtd", "DD");
            PmtInf.AppendChild(item);

            item = CreateNode(xmlDoc, "NbOfTxs", NumTransacoes.ToString());
            PmtInf.AppendChild(item);

            item = CreateNode(xmlDoc, "CtrlSum", MontanteTotal.ToString("0.00").Replace(",", "."));
            PmtInf.AppendChild(item);

            var PmtTpInf = CreateNode(xmlDoc, "PmtTpInf");
            PmtInf.AppendChild(PmtTpInf);

            var SvcLvl = CreateNode(xmlDoc, "SvcLvl");
            PmtTpInf.AppendChild(SvcLvl);

            var C1 = CreateNode(xmlDoc, "Cd", "SEPA");
            SvcLvl.AppendChild(C1);

            var LclInstr = CreateNode(xmlDoc, "LclInstrm");
            PmtTpInf.AppendChild(LclInstr);

            var C2 = CreateNode(xmlDoc, "Cd", "CORE");
            LclInstr.AppendChild(C2);

            // TipoCobranca is written exactly as stored, with no mapping or validation.
            item = CreateNode(xmlDoc, "SeqTp", DadosCobranca.TipoCobranca);
            PmtTpInf.AppendChild(item);

            // Requested collection date only, with no time part.
            item = CreateNode(xmlDoc, "ReqdColltnDt", DadosCobranca.DataCobranca.ToString("yyyy-MM-dd"));
            PmtInf.AppendChild(item);

            var cdtr = CreateNode(xmlDoc, "Cdtr");
            PmtInf.AppendChild(cdtr);

            item = CreateNode(xmlDoc, "Nm", DadosCobranca.NomeCredor.RemoveDiacritics());
            cdtr.AppendChild(item);

            var pstlAdr = CreateNode(xmlDoc, "PstlAdr");
            cdtr.AppendChild(pstlAdr);

            // Creditor postal address holds only a fixed country, PT.
            item = CreateNode(xmlDoc, "Ctry", "PT");
            pstlAdr.AppendChild(item);

            var cdtrAcc = CreateNode(xmlDoc, "CdtrAcct");
            PmtInf.AppendChild(cdtrAcc);

            var id = CreateNode(xmlDoc, "Id");
            cdtrAcc.AppendChild(id);

            item = CreateNode(xmlDoc, "IBAN", DadosCobranca.IBANCredor);
            id.AppendChild(item);

            var cdtrAgt = CreateNode(xmlDoc, "CdtrAgt");
            PmtInf.AppendChild(cdtrAgt);

            // Creditor bank, written as FinInstnId with a single BIC child.
            var finInsId = CreateNodeChildNode(xmlDoc, "FinInstnId", "BIC", DadosCobranca.BICBancoCred);
            cdtrAgt.AppendChild(finInsId);

            var cdtrSchmeId = CreateNode(xmlDoc, "CdtrSchmeId");
            PmtInf.AppendChild(cdtrSchmeId);

            // The id variable is reused for the nested creditor scheme identification path
            // CdtrSchmeId/Id/PrvtId/Othr/Id, whose last element holds NumCredorCEPA.
            id = CreateNode(xmlDoc, "Id");
            cdtrSchmeId.AppendChild(id);

            var prvtId = CreateNode(xmlDoc, "PrvtId");
            id.AppendChild(prvtId);

            var othr = CreateNode(xmlDoc, "Othr");
            prvtId.AppendChild(othr);

            id = CreateNode(xmlDoc, "Id", DadosCobranca.NumCredorCEPA);
            othr.AppendChild(id);

            // Transactions are appended after the creditor scheme block, so they close the PmtInf
            // element in list order.
            foreach (var DadosMovimento in DadosCobranca.LMovimentos)
            {
                PreencheTransacaoDD(xmlDoc, PmtInf, DadosMovimento);
            }

        }

        /// <summary>
        /// Appends one DrctDbtTxInf for a single debit: end-to-end reference, amount in EUR,
        /// mandate data, debtor bank, debtor name and debtor IBAN.
        /// </summary>
        private void PreencheTransacaoDD(XmlDocument xmlDoc, XmlNode rootNode, Faturacao.ExternalServices.Domain.DadosFicheiroBanco.InformacaoPagamento.Movimentos Dados)
        {
            var DrctDbtTxInf = CreateNode(xmlDoc, "DrctDbtTxInf");
            rootNode.AppendChild(DrctDbtTxInf);

            var PmtId = CreateNodeChildNode(xmlDoc, "PmtId", "EndToEndId", Dados.Referencia);
            DrctDbtTxInf.AppendChild(PmtId);

            // Uses the attribute overload, which produces an element like InstdAmt Ccy="EUR"
            // holding the amount. The amount uses the same dot-decimal formatting as the control
            // sums.
            var InstdAmt = CreateNode(xmlDoc, "InstdAmt", Dados.ValorCobranca.ToString("0.00").Replace(",", "."), "Ccy", "EUR");
            DrctDbtTxInf.AppendChild(InstdAmt);

            var DrctDbtTx = CreateNode(xmlDoc, "DrctDbtTx");
            DrctDbtTxInf.AppendChild(DrctDbtTx);

            var MndtRltdInf = CreateNode(xmlDoc, "MndtRltdInf");
            DrctDbtTx.AppendChild(MndtRltdInf);

            var MndtId = CreateNode(xmlDoc, "MndtId", Dados.MandatoNumAutorizacao);
            MndtRltdInf.AppendChild(MndtId);

            var DtOfSgntr = CreateNode(xmlDoc, "DtOfSgntr", Dados.DataAssinaturaAutorizacao.ToString("yyyy-MM-dd"));
            MndtRltdInf.AppendChild(DtOfSgntr);

            // The amendment indicator is always written as false.
            var AmdmntInd = CreateNode(xmlDoc, "AmdmntInd", "false");
            MndtRltdInf.AppendChild(AmdmntInd);

            var DbtrAgt = CreateNode(xmlDoc, "DbtrAgt");
            DrctDbtTxInf.AppendChild(DbtrAgt);

            var FinInstnId = CreateNodeChildNode(xmlDoc, "FinInstnId", "BIC", Dados.SwiftBic);
            DbtrAgt.AppendChild(FinInstnId);

            var Dbtr = CreateNode(xmlDoc, "Dbtr");
            DrctDbtTxInf.AppendChild(Dbtr);

            var Nm = CreateNode(xmlDoc, "Nm", Dados.NomeDevedor.RemoveDiacritics());
            Dbtr.AppendChild(Nm);

            var DbtrAcct = CreateNode(xmlDoc, "DbtrAcct");
            DrctDbtTxInf.AppendChild(DbtrAcct);

            var ID = CreateNodeChildNode(xmlDoc, "Id", "IBAN", Dados.IBAN);
            DbtrAcct.AppendChild(ID);
        }

        /// <summary>
        /// Plain element with no text, used for container elements.
        /// </summary>
        private XmlNode CreateNode(XmlDocument xmlDoc, string Name)
        {
            XmlNode node = xmlDoc.CreateElement(Name);

            return node;
        }

        /// <summary>
        /// InnerText stores the value as text, so characters such as &amp; or &lt; are escaped when
        /// the XML is written.
        /// </summary>
        private XmlNode CreateNode(XmlDocument xmlDoc, string Name, string Valor)
        {
            XmlNode node = xmlDoc.CreateElement(Name);
            node.InnerText = Valor;

            return node;
        }

        /// <summary>
        /// Element with text and one attribute, created without a namespace; the attribute is
        /// appended before the text is set.
        /// </summary>
        private XmlNode CreateNode(XmlDocument xmlDoc, string Name, string Valor, string NomeAtributo, string ValorAtributo)
        {
            XmlNode node = xmlDoc.CreateElement(Name);
            XmlAttribute attr = xmlDoc.CreateAttribute(NomeAtributo);
            attr.Value = ValorAtributo;
            node.Attributes.Append(attr);
            node.InnerText = Valor;

            return node;
        }

        /// <summary>
        /// Wraps a single text child in a parent element, for pairs such as FinInstnId/BIC or
        /// PmtId/EndToEndId.
        /// </summary>
        private XmlNode CreateNodeChildNode(XmlDocument xmlDoc, string NodeName, string ChildName, string Valor)
        {
            XmlNode node = CreateNode(xmlDoc, NodeName);

            XmlNode child = CreateNode(xmlDoc, ChildName, Valor);
            node.AppendChild(child);

            return node;
        }

        /// <summary>
        /// Loads a status report from disk and returns one ResultadosDD per TxInfAndSts. The group
        /// and batch header fields are copied onto every row. Loading runs outside the try, so
        /// malformed XML raises the XmlException from Load.
        /// </summary>
        public List<ResultadosDD> GetRetornoDD(string FilePath)
        {
            var Resultados = new List<ResultadosDD>();

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(FilePath);
            // Json.NET turns a lone repeated element into a JSON object instead of an array, and
            // that would not deserialize into the TxInfAndSts list. An empty sibling is added so
            // two elements exist and an array is produced.
            bool umaSoTransacao = xmlDoc.GetElementsByTagName("TxInfAndSts").Count == 1;

            if (umaSoTransacao)
            {
                XmlNodeList xmlItemNode = xmlDoc.GetElementsByTagName("TxInfAndSts");
                xmlItemNode[0].ParentNode.AppendChild(xmlDoc.CreateNode("element", "TxInfAndSts", ""));
            }

            // SerializeXmlNode maps attributes to "@" keys and element text to values or "#text",
            // which RootObject's shape has to match.
            var json = JsonConvert.SerializeXmlNode(xmlDoc);

            // Loads the CodigosDD dictionaries read below; a code missing from a dictionary leaves
            // its description as an empty string.
            CodigosDD.Iniciar();
           
            try
            {
                var Objects = JsonConvert.DeserializeObject<Faturacao.ExternalServices.Domain.DDResponseXml.RootObject>(json);

                if (umaSoTransacao)
                {
                    // Removes the placeholder added before serialization, at index 1, so only the
                    // real transaction remains.
                    Objects.Document.CstmrPmtStsRpt.OrgnlPmtInfAndSts.TxInfAndSts.RemoveAt(1);
                }

                var dh = DateTime.Now;
                foreach (var Linha in Objects.Document.CstmrPmtStsRpt.OrgnlPmtInfAndSts.TxInfAndSts)
                {
                    var Entidade = new ResultadosDD();

                    Entidade.CreDtTm = Objects.Document.CstmrPmtStsRpt.GrpHdr.CreDtTm;
                    // If CreDtTm does not parse, TryParse sets dh to DateTime.MinValue, and that
                    // value is stored as DataHoraReport.
                    DateTime.TryParse(Entidade.CreDtTm, out dh);
                    Entidade.DataHoraReport = dh;
                    Entidade.GrpMsgId = Objects.Document.CstmrPmtStsRpt.OrgnlGrpInfAndSts.OrgnlMsgId;
                    Entidade.GrpNumeroTansacoes = Objects.Document.CstmrPmtStsRpt.OrgnlGrpInfAndSts.OrgnlNbOfTxs;
                    Entidade.GrpTotal = Objects.Document.CstmrPmtStsRpt.OrgnlGrpInfAndSts.OrgnlCtrlSum;
                    // Header-level and batch-level reason codes are read from the Prtry field; the
                    // per-transaction reversal reason below comes from Cd.
                    Entidade.CodigoCabecalho = Objects.Document.CstmrPmtStsRpt.OrgnlGrpInfAndSts.StsRsnInf.Rsn.Prtry;
                    Entidade.DescricaoCodigoCabecalho = "";
                    if (CodigosDD.DcRetornoCabecalho.ContainsKey(Entidade.CodigoCabecalho))
                    {
                        Entidade.DescricaoCodigoCabecalho = CodigosDD.DcRetornoCabecalho[Entidade.CodigoCabecalho];
                    }
                    Entidade.CodigoLotePagamento = Objects.Document.CstmrPmtStsRpt.OrgnlPmtInfAndSts.StsRsnInf.Rsn.Prtry;
                    Entidade.DescricaoCodigoLotePagamento = "";
                    if (CodigosDD.DcRetornoLotePagamento.ContainsKey(Entidade.CodigoLotePagamento))
                    {
                        Entidade.DescricaoCodigoLotePagamento = CodigosDD.DcRetornoLotePagamento[Entidade.CodigoLotePagamento];
                    }
                    Entidade.ReferenciaDoc = Linha.OrgnlEndToEndId;
                    Entidade.CodigoMensagemServico = Linha.StsId;
                    Entidade.MensagemCodigoMensagemServico = "";
                    if (CodigosDD.DcCodigosServicos.ContainsKey(Entidade.CodigoMensagemServico))
                    {
                        Entidade.MensagemCodigoMensagemServico = CodigosDD.DcCodigosServicos[Entidade.CodigoMensagemServico];
                    }
                    Entidade.CodigoMotivoReversao = Linha.StsRsnInf.Rsn.Cd;
                    Entidade.MensagemCodigoMotivoReversao = "";
                    if (CodigosDD.DcCodigosReversao.ContainsKey(Entidade.CodigoMotivoReversao))
                    {
                        Entidade.MensagemCodigoMotivoReversao = CodigosDD.DcCodigosReversao[Entidade.CodigoMotivoReversao];
                    }
                    // Splits on every run of characters other than digits and dots and keeps the
                    // first non-empty piece. A text of "EUR 12.50" splits into "" and "12.50" and
                    // gives "12.50". With no digits at all, the result is an empty string.
                    var Valor = System.Text.RegularExpressions.Regex.Split(Linha.OrgnlTxRef.Amt.InstdAmt.ToString(), @"[^0-9\.]+")
                                            .Where(c => !string.IsNullOrEmpty(c));
                    var TotalDivida = Valor.FirstOrDefault();                                        
                    Entidade.TotalLotePagto = TotalDivida == null ? "" : TotalDivida;
                    Entidade.DataCobranca = Linha.OrgnlTxRef.ReqdColltnDt;
                    Entidade.TipoCobranca = Linha.OrgnlTxRef.PmtTpInf.SeqTp;
                    Entidade.Mandato = Linha.OrgnlTxRef.MndtRltdInf.MndtId;
                    Entidade.NomeDevedor = Linha.OrgnlTxRef.Dbtr.Nm;
                    Entidade.IBANDev = Linha.OrgnlTxRef.DbtrAcct.Id.IBAN;
                    Entidade.BICDev = Linha.OrgnlTxRef.DbtrAgt.FinInstnId.BIC;

                    Resultados.Add(Entidade);
                }

                
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return Resultados;
        }

        /// <summary>
        /// Same mapping as GetRetornoDD, but the report comes from an XML string.
        /// OpenZipFileRetornoDD uses it for each zip entry.
        /// </summary>
        public List<ResultadosDD> GetRetornoDDxml(string Xml)
        {
            var Resultados = new List<ResultadosDD>();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // LoadXml parses the string directly, with the same external-resolution setting as the
            // file variant.
            xmlDoc.LoadXml(Xml);
            bool umaSoTransacao = xmlDoc.GetElementsByTagName("TxInfAndSts").Count == 1;

            if (umaSoTransacao)
            {
                XmlNodeList xmlItemNode = xmlDoc.GetElementsByTagName("TxInfAndSts");
                xmlItemNode[0].ParentNode.AppendChild(xmlDoc.CreateNode("element", "TxInfAndSts", ""));
            }

            var json = JsonConvert.SerializeXmlNode(xmlDoc);

            CodigosDD.Iniciar();

            try
            {
                var Objects = JsonConvert.DeserializeObject<Faturacao.ExternalServices.Domain.DDResponseXml.RootObject>(json);

                if (umaSoTransacao)
                {
                    // Drops the placeholder sibling added when the report held a single
                    // transaction.
                    Objects.Document.CstmrPmtStsRpt.OrgnlPmtInfAndSts.TxInfAndSts.RemoveAt(1);
                }

                var dh = DateTime.Now;
                foreach (var Linha in Objects.Document.CstmrPmtStsRpt.OrgnlPmtInfAndSts.TxInfAndSts)
                {
                    var Entidade = new ResultadosDD();

                    Entidade.CreDtTm = Objects.Document.CstmrPmtStsRpt.GrpHdr.CreDtTm;
                    DateTime.TryParse(Entidade.CreDtTm, out dh);
                    Entidade.DataHoraReport = dh;
                    Entidade.GrpMsgId = Objects.Document.CstmrPmtStsRpt.OrgnlGrpInfAndSts.OrgnlMsgId;
                    Entidade.GrpNumeroTansacoes = Objects.Document.CstmrPmtStsRpt.OrgnlGrpInfAndSts.OrgnlNbOfTxs;
                    Entidade.GrpTotal = Objects.Document.CstmrPmtStsRpt.OrgnlGrpInfAndSts.OrgnlCtrlSum;
                    Entidade.CodigoCabecalho = Objects.Document.CstmrPmtStsRpt.OrgnlGrpInfAndSts.StsRsnInf.Rsn.Prtry;
                    Entidade.DescricaoCodigoCabecalho = "";
                    if (CodigosDD.DcRetornoCabecalho.ContainsKey(Entidade.CodigoCabecalho))
                    {
                        Entidade.DescricaoCodigoCabecalho = CodigosDD.DcRetornoCabecalho[Entidade.CodigoCabecalho];
                    }
                    Entidade.CodigoLotePagamento = Objects.Document.CstmrPmtStsRpt.OrgnlPmtInfAndSts.StsRsnInf.Rsn.Prtry;
                    Entidade.DescricaoCodigoLotePagamento = "";
                    if (CodigosDD.DcRetornoLotePagamento.ContainsKey(Entidade.CodigoLotePagamento))
                    {
                        Entidade.DescricaoCodigoLotePagamento = CodigosDD.DcRetornoLotePagamento[Entidade.CodigoLotePagamento];
                    }
                    Entidade.ReferenciaDoc = Linha.OrgnlEndToEndId;
                    Entidade.CodigoMensagemServico = Linha.StsId;
                    Entidade.MensagemCodigoMensagemServico = "";
                    if (CodigosDD.DcCodigosServicos.ContainsKey(Entidade.CodigoMensagemServico))
                    {
                        Entidade.MensagemCodigoMensagemServico = CodigosDD.DcCodigosServicos[Entidade.CodigoMensagemServico];
                    }
                    Entidade.CodigoMotivoReversao = Linha.StsRsnInf.Rsn.Cd;
                    Entidade.MensagemCodigoMotivoReversao = "";
                    if (CodigosDD.DcCodigosReversao.ContainsKey(Entidade.CodigoMotivoReversao))
                    {
                        Entidade.MensagemCodigoMotivoReversao = CodigosDD.DcCodigosReversao[Entidade.CodigoMotivoReversao];
                    }
                    var Valor = System.Text.RegularExpressions.Regex.Split(Linha.OrgnlTxRef.Amt.InstdAmt.ToString(), @"[^0-9\.]+")
                                            .Where(c => !string.IsNullOrEmpty(c));
                    var TotalDivida = Valor.FirstOrDefault();
                    Entidade.TotalLotePagto = TotalDivida == null ? "" : TotalDivida;
                    Entidade.DataCobranca = Linha.OrgnlTxRef.ReqdColltnDt;
                    Entidade.TipoCobranca = Linha.OrgnlTxRef.PmtTpInf.SeqTp;
                    Entidade.Mandato = Linha.OrgnlTxRef.MndtRltdInf.MndtId;
                    Entidade.NomeDevedor = Linha.OrgnlTxRef.Dbtr.Nm;
                    Entidade.IBANDev = Linha.OrgnlTxRef.DbtrAcct.Id.IBAN;
                    Entidade.BICDev = Linha.OrgnlTxRef.DbtrAgt.FinInstnId.BIC;

                    Resultados.Add(Entidade);
                }


            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return Resultados;
        }


        /// <summary>
        /// Reads every file entry in a zip as one status report and merges all rows. The merged
        /// rows are then sorted by report time across files.
        /// </summary>
        public List<ResultadosDD> OpenZipFileRetornoDD(string zipfile)
        {
            var Resultados = new List<ResultadosDD>();

            using (FileStream zipToOpen = new FileStream(zipfile, FileMode.Open, FileAccess.Read))
            {
                using (ZipFile zip = new ZipFile(zipToOpen))
                {
                    foreach (ZipEntry entry in zip)
                    {
                        // Directory entries carry no content and are skipped.
                        if (entry.IsDirectory)
                            continue;

                        using (Stream input = zip.GetInputStream(entry))
                        {
                            // Scratch buffer for StreamUtils.Copy, sized to the entry's recorded
                            // length; the MemoryStream grows as needed.
                            byte[] data = new byte[entry.Size];

                            using (MemoryStream output = new MemoryStream())
                            {
                                // Copies the whole decompressed entry into memory, then rewinds so
                                // the reader starts at the beginning.
                                StreamUtils.Copy(input, output, data);
                                output.Position = 0;
                                // StreamReader detects a byte-order mark and otherwise reads the
                                // bytes as UTF-8.
                                using (StreamReader reader = new StreamReader(output))
                                {
                                    var XmlString = reader.ReadToEnd();
                                    // Every non-directory entry is parsed as XML; a malformed
                                    // entry throws and stops the whole zip read.
                                    Resultados.AddRange(GetRetornoDDxml(XmlString));
                                }
                            }
                        }
                    }
                }
            }
            // OrderBy is stable, so rows with equal DataHoraReport keep their entry and
            // transaction order.
            Resultados = Resultados.OrderBy(x => x.DataHoraReport).ToList();
            return Resultados;
        }
    }


    
}
