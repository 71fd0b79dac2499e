/*
 * Maps a payment status report into plain property bags with no logic of their own. RootObject
 * leads through Document to CstmrPmtStsRpt, which carries a group header, a group-level status and
 * a payment-level status. The payment-level status holds a list of per-transaction statuses, and
 * each of those carries the original transaction details: amount, mandate, debtor, creditor, their
 * accounts and their agents. Every leaf value is a string except InstdAmt, so callers parse any
 * dates, counts and sums themselves.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
	/// <summary>
	/// Types nested here are referenced as DDResponseXml.RootObject and so on. They mirror a customer
	/// payment status report, one property per element name, so a JSON deserializer can bind them
	/// by name.
	/// </summary>
	public class DDResponseXml
	{		
		/// <summary>
		/// Has no members, so nothing under the xml key is bound to properties.
		/// </summary>
		public class Xml
		{
		}
	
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
	
	/// <summary>
	/// Counts and the control sum stay as strings, so callers convert them to numbers themselves.
	/// </summary>
	public class NbOfTxsPerSts
	{
		public string DtldNbOfTxs { get; set; }
		public string DtldSts { get; set; }
		public string DtldCtrlSum { get; set; }
	}

		public class OrgnlGrpInfAndSts
		{
			public string OrgnlMsgId { get; set; }
			public string OrgnlMsgNmId { get; set; }
			public string OrgnlCreDtTm { get; set; }
			public string OrgnlNbOfTxs { get; set; }
			public string OrgnlCtrlSum { get; set; }
			public StsRsnInf StsRsnInf { get; set; }
			public NbOfTxsPerSts NbOfTxsPerSts { get; set; }
		}	
	
	/// <summary>
	/// Rsn2, StsRsnInf2 and NbOfTxsPerSts2 match Rsn, StsRsnInf and NbOfTxsPerSts in shape but
	/// serve OrgnlPmtInfAndSts, which keeps the group-level and payment-level types separate.
	/// </summary>
	public class Rsn2
	{
		public string Prtry { get; set; }
	}
	
	public class StsRsnInf2
	{
		public Rsn2 Rsn { get; set; }
	}
	
	public class NbOfTxsPerSts2
	{
		public string DtldNbOfTxs { get; set; }
		public string DtldSts { get; set; }
		public string DtldCtrlSum { get; set; }
	}

	/// <summary>
	/// Unlike Rsn and Rsn2, this carries Cd instead of Prtry and is used only for the reason
	/// attached to a single transaction.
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
		/// Typed as object, so the amount is not converted to any numeric type and callers must
		/// check its runtime type before use.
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
	/// This Id wraps PrvtId for the creditor scheme, while Id2 and Id3 each hold only an IBAN, for
	/// the debtor and creditor accounts.
	/// </summary>
	public class Id
	{
		public PrvtId PrvtId { get; set; }
	}

	public class CdtrSchmeId
	{
		public Id Id { get; set; }
	}

	public class SvcLvl
	{
		public string Cd { get; set; }
	}

	public class LclInstrm
	{
		public string Cd { get; set; }
	}

	public class PmtTpInf
	{
		public SvcLvl SvcLvl { get; set; }
		public LclInstrm LclInstrm { get; set; }
		public string SeqTp { get; set; }
	}

	public class MndtRltdInf
	{
		public string MndtId { get; set; }
		public string DtOfSgntr { get; set; }
		public string AmdmntInd { get; set; }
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

	/// <summary>
	/// Same shape as FinInstnId, used only under CdtrAgt.
	/// </summary>
	public class FinInstnId2
	{
		public string BIC { get; set; }
	}

	public class CdtrAgt
	{
		public FinInstnId2 FinInstnId { get; set; }
	}

	public class PstlAdr
	{
		public string Ctry { get; set; }
	}

	public class Cdtr
	{
		public string Nm { get; set; }
		public PstlAdr PstlAdr { get; set; }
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
		public string ReqdColltnDt { get; set; }
		public CdtrSchmeId CdtrSchmeId { get; set; }
		public PmtTpInf PmtTpInf { get; set; }
		public string PmtMtd { get; set; }
		public MndtRltdInf MndtRltdInf { get; set; }
		public Dbtr Dbtr { get; set; }
		public DbtrAcct DbtrAcct { get; set; }
		public DbtrAgt DbtrAgt { get; set; }
		public CdtrAgt CdtrAgt { get; set; }
		public Cdtr Cdtr { get; set; }
		public CdtrAcct CdtrAcct { get; set; }
	}

	/// <summary>
	/// Status of a single transaction, which pairs StsId and its reason with the original
	/// transaction details in OrgnlTxRef.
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
		public NbOfTxsPerSts2 NbOfTxsPerSts { get; set; }
		/// <summary>
		/// The only collection in the model, holding one entry per reported transaction.
		/// </summary>
		public List<TxInfAndSt> TxInfAndSts { get; set; }
	}

	public class CstmrPmtStsRpt
	{
		public GrpHdr GrpHdr { get; set; }
		public OrgnlGrpInfAndSts OrgnlGrpInfAndSts { get; set; }
		public OrgnlPmtInfAndSts OrgnlPmtInfAndSts { get; set; }
	}

	public class Document
	{
		public CstmrPmtStsRpt CstmrPmtStsRpt { get; set; }
	}

	/// <summary>
	/// Deserialize into this type, and reach the transactions through
	/// Document.CstmrPmtStsRpt.OrgnlPmtInfAndSts.TxInfAndSts.
	/// </summary>
	public class RootObject
	{
		/// <summary>
		/// The lowercase property name matches the xml key exactly.
		/// </summary>
		public Xml xml { get; set; }
		public Document Document { get; set; }
	}			
	}
}
