/*
 * Holds one row of revenue statistics, split into seven numeric columns plus a grand total, and
 * can turn a list of rows into a totals row by summing each column.
 */
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
	public class EstatReceitasTipoEnsino
	{
		public string Referencia { get; set; }

		public string Descricao { get; set; }

		public decimal TotalGeral { get; set; }

		public decimal Infantis { get; set; }

		public decimal Ciclo1 { get; set; }

		public decimal Ciclo2 { get; set; }

		public decimal Ciclo3 { get; set; }

		public decimal Secundario { get; set; }

		public decimal Recorrente { get; set; }

		public decimal Outros { get; set; }

		public bool LinhaPagPorConta { get; set; }

		public decimal ValorPendente { get; set; }

		/// <summary>
		/// Numeric columns start at zero and LinhaPagPorConta at false, so only the two strings
		/// need values here.
		/// </summary>
		public EstatReceitasTipoEnsino()
		{
			Referencia = "";
			Descricao = "";
		}

		/// <summary>
		/// TotalGeral is stored as passed and is not checked against the columns;
		/// AtualizaTotalGeral recomputes it.
		/// </summary>
		public EstatReceitasTipoEnsino(string Referencia, string Descr, decimal TotalGeral, decimal Infantis, decimal Ciclo1, decimal Ciclo2, decimal Ciclo3, decimal Secund, decimal Recorrente, decimal Outros, bool LinhaPagPorConta, decimal ValorPendente)
		{
			this.Referencia = Referencia;
			Descricao = Descr;
			this.TotalGeral = TotalGeral;
			this.Infantis = Infantis;
			this.Ciclo1 = Ciclo1;
			this.Ciclo2 = Ciclo2;
			this.Ciclo3 = Ciclo3;
			Secundario = Secund;
			this.Recorrente = Recorrente;
			this.Outros = Outros;
			this.LinhaPagPorConta = LinhaPagPorConta;
		    this.ValorPendente = ValorPendente;
		}

		public void AtualizaTotalGeral()
		{
			// For example, Infantis 10 and Ciclo1 5 with the rest zero give 15. ValorPendente and
			// LinhaPagPorConta never enter the total.
			TotalGeral = Infantis + Ciclo1 + Ciclo2 + Ciclo3 + Secundario + Recorrente + Outros;
		}

		/// <summary>
		/// Overwrites Reg's seven columns with the list's sums and then recomputes its total. An
		/// empty list gives zeros, and Reg's Referencia, Descricao and other fields keep their
		/// values.
		/// </summary>
		public static void SomaColunasEstatisticasReceitas(ref EstatReceitasTipoEnsino Reg, List<EstatReceitasTipoEnsino> Lista)
		{
			Reg.Infantis = Lista.Sum((EstatReceitasTipoEnsino x) => x.Infantis);
			Reg.Ciclo1 = Lista.Sum((EstatReceitasTipoEnsino x) => x.Ciclo1);
			Reg.Ciclo2 = Lista.Sum((EstatReceitasTipoEnsino x) => x.Ciclo2);
			Reg.Ciclo3 = Lista.Sum((EstatReceitasTipoEnsino x) => x.Ciclo3);
			Reg.Secundario = Lista.Sum((EstatReceitasTipoEnsino x) => x.Secundario);
			Reg.Recorrente = Lista.Sum((EstatReceitasTipoEnsino x) => x.Recorrente);
			Reg.Outros = Lista.Sum((EstatReceitasTipoEnsino x) => x.Outros);
			Reg.AtualizaTotalGeral();
		}
	}
}
