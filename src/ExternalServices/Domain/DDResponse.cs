/*
 * Mirrors, as nested property classes, the nesting of an ISO 20022 customer payment status report
 * for direct debits, so a response can be deserialized starting from RootObject. The report root
 * holds a group header, the group status and one payment-information status. That status holds a
 * list with one entry per transaction, each echoing the original transaction's amount, mandate,
 * debtor and creditor. Numbered copies such as Rsn2 or Id3 exist because one element name carries
 * different content at different depths. Every leaf is a string except InstdAmt.
 */
using System.Collections.Generic;
namespace Faturacao.ExternalServices.Domain
{
    public class DDResponse
    {
        public class GrpHdr
        {
            public string MsgId { get; set; }
            public string CreDtTm { get; set; }
        }

        public class Rsn
        {
            public string Prtry { get; set; }
        }

        public class StsRsnInf
        {
            public Rsn Rsn { get; set; }
        }

        public class OrgnlGrpInfAndSts
        {
            public string OrgnlMsgId { get; set; }
            public string OrgnlMsgNmId { get; set; }
            /// <summary>
            /// Counts and control sums arrive as text and must be parsed before any arithmetic.
            /// </summary>
            public string OrgnlNbOfTxs { get; set; }
            public string OrgnlCtrlSum { get; set; }
            public StsRsnInf StsRsnInf { get; set; }
        }

        public class Rsn2
        {
            public string Prtry { get; set; }
        }

        public class StsRsnInf2
        {
            public Rsn2 Rsn { get; set; }
        }

        /// <summary>
        /// At transaction level the reason is a code in Cd; the group and payment levels carry a
        /// proprietary value in Prtry instead.
        /// </summary>
        public class Rsn3
        {
            public string Cd { get; set; }
        }

        public class StsRsnInf3
        {
            public Rsn3 Rsn { get; set; }
        }

        public class Amt
        {
            /// <summary>
            /// Typed object, so a reader must check its runtime type before treating it as an
            /// amount.
            /// </summary>
            public object InstdAmt { get; set; }
        }

        public class Othr
        {
            public string Id { get; set; }
        }

        public class PrvtId
        {
            public Othr Othr { get; set; }
        }

        /// <summary>
        /// This Id wraps the creditor scheme's private identification; the account identifiers Id2
        /// and Id3 hold an IBAN instead.
        /// </summary>
        public class Id
        {
            public PrvtId PrvtId { get; set; }
        }

        public class CdtrSchmeId
        {
            public Id Id { get; set; }
        }

        public class PmtTpInf
        {
            public string SeqTp { get; set; }
        }

        public class MndtRltdInf
        {
            public string MndtId { get; set; }
            public string DtOfSgntr { get; set; }
        }

        public class RmtInf
        {
            public string Ustrd { get; set; }
        }

        public class Dbtr
        {
            public string Nm { get; set; }
        }

        public class Id2
        {
            public string IBAN { get; set; }
        }

        public class DbtrAcct
        {
            public Id2 Id { get; set; }
        }

        public class FinInstnId
        {
            public string BIC { get; set; }
        }

        public class DbtrAgt
        {
            public FinInstnId FinInstnId { get; set; }
        }

        public class FinInstnId2
        {
            public string BIC { get; set; }
        }

        public class CdtrAgt
        {
            public FinInstnId2 FinInstnId { get; set; }
        }

        public class Cdtr
        {
            public string Nm { get; set; }
        }

        public class Id3
        {
            public string IBAN { get; set; }
        }

        public class CdtrAcct
        {
            public Id3 Id { get; set; }
        }

        public class OrgnlTxRef
        {
            public Amt Amt { get; set; }
            /// <summary>
            /// The requested collection date, like the mandate signature date, is text with no
            /// parsing here.
            /// </summary>
            public string ReqdColltnDt { get; set; }
            public CdtrSchmeId CdtrSchmeId { get; set; }
            public PmtTpInf PmtTpInf { get; set; }
            public string PmtMtd { get; set; }
            public MndtRltdInf MndtRltdInf { get; set; }
            public RmtInf RmtInf { get; set; }
            public Dbtr Dbtr { get; set; }
            public DbtrAcct DbtrAcct { get; set; }
            public DbtrAgt DbtrAgt { get; set; }
            public CdtrAgt CdtrAgt { get; set; }
            public Cdtr Cdtr { get; set; }
            public CdtrAcct CdtrAcct { get; set; }
        }

        /// <summary>
        /// OrgnlEndToEndId ties this status back to the original collection, and StsRsnInf uses the
        /// code-based reason.
        /// </summary>
        public class TxInfAndSt
        {
            public string StsId { get; set; }
            public string OrgnlEndToEndId { get; set; }
            public StsRsnInf3 StsRsnInf { get; set; }
            public string AcctSvcrRef { get; set; }
            public OrgnlTxRef OrgnlTxRef { get; set; }
        }

        public class OrgnlPmtInfAndSts
        {
            public string OrgnlPmtInfId { get; set; }
            public string OrgnlNbOfTxs { get; set; }
            public string OrgnlCtrlSum { get; set; }
            public StsRsnInf2 StsRsnInf { get; set; }
            public List<TxInfAndSt> TxInfAndSts { get; set; }
        }

        public class CstmrPmtStsRpt
        {
            public GrpHdr GrpHdr { get; set; }
            public OrgnlGrpInfAndSts OrgnlGrpInfAndSts { get; set; }
            public OrgnlPmtInfAndSts OrgnlPmtInfAndSts { get; set; }
        }

        /// <summary>
        /// Deserialization target; every other class is reached through its CstmrPmtStsRpt
        /// property.
        /// </summary>
        public class RootObject
        {
            public CstmrPmtStsRpt CstmrPmtStsRpt { get; set; }
        }
    }
}
