/*
 * Two document-type enumerations with different numbering. TipoDoc starts with Indefinido as 0.
 * TipoDocumento has no undefined member and starts with Fatura as 0. Casting an integer between
 * them changes meaning: 3 is NotaCredito in TipoDoc but NotaDeDebito in TipoDocumento.
 */
namespace Faturacao.ExternalServices{
	public enum TipoDoc
	{
		Indefinido = 0,
		Fatura = 1,
		FaturaRecibo = 2,
		NotaCredito = 3,
		NotaDebito = 4,
		Proforma = 5,
		Recibo = 6,
		ValorExcesso = 7,
		DocInterno = 8,
		Adiantamento = 9,
		PagamentoCliente = 10,
		FaturaAdiantamento = 11,
		AutoLiquidacao = 12,
		RegularizacaoContaCorrente = 13,
		RegularizacaoAdiantamento = 14
	}

	public enum TipoDocumento
	{
		/// <summary>
		/// Each Description holds the short code for its type. Because Fatura is 0,
		/// default(TipoDocumento) is Fatura rather than an undefined value.
		/// </summary>
		[System.ComponentModel.Description("FA")]
		Fatura = 0,
		[System.ComponentModel.Description("FR")]
		FaturaRecibo = 1,
		[System.ComponentModel.Description("NC")]
		NotaDeCredito = 2,
		[System.ComponentModel.Description("ND")]
		NotaDeDebito = 3,
		[System.ComponentModel.Description("FP")]
		FaturaProForma = 4,
		[System.ComponentModel.Description("RE")]
		Recibo = 5,
		[System.ComponentModel.Description("AUL")]
		AutoLiquidacao = 6,
		[System.ComponentModel.Description("FAC")]
		MovDebitoContaCorrenteFac = 7,
		[System.ComponentModel.Description("RGC")]
		MovCreditoContaCorrenteRGC = 8,
		[System.ComponentModel.Description("DV")]
		DevolucaoDinheiro = 9,
		[System.ComponentModel.Description("NPC")]
		PagamentoAClientes = 10,
		[System.ComponentModel.Description("REC")]
		RecebimentoClientes2 = 11,
		[System.ComponentModel.Description("RGA")]
		RegularizacaoDeAdiantamentos = 12,
		[System.ComponentModel.Description("RAD")]
		ReciboDeAdiantamentos = 13,
		[System.ComponentModel.Description("VEC")]
		ReciboValorExcesso = 14,
		[System.ComponentModel.Description("RGCC")]
		RegularizacaoContaCorrente = 15
	}
}
