/*
 * Enumerations for billing module, period filter and feature permissions. ModuloFaturacao and
 * Periodicidade use 0 for undefined or all. TipoFuncionalidade starts at 1, so 0 is not a member,
 * and it carries Description labels.
 */
namespace Faturacao.ExternalServices.Domain{
	public enum ModuloFaturacao
	{
		Indefenido = 0,
		Vendas = 1,
		ContaCorrente = 2
	}

	public enum Periodicidade
	{
		Todos = 0,
		Mensal = 1,
		Trimestral = 2
	}

	public enum TipoFuncionalidade
	{
		[System.ComponentModel.Description("Criar notas de crédito")]
		CriarNC = 1,
		[System.ComponentModel.Description("Criar faturas")]
		CriarFA = 2,
		[System.ComponentModel.Description("Criar recibos")]
		CriarRE = 3,
		[System.ComponentModel.Description("Anular notas de crédito")]
		AnularNC = 4,
		[System.ComponentModel.Description("Anular FAC")]
		AnularFAC = 5,
		[System.ComponentModel.Description("Anular faturas")]
		AnularFA = 6,
		[System.ComponentModel.Description("Anular recibos")]
		AnularRE = 7
	}
}
