/*
 * Holds a bank account code with its description, and the parameterless constructor sets both to
 * empty strings rather than null.
 */
namespace Faturacao.ExternalServices.Domain
{	
	public class ContasBancarias
	{
		public string Conta { get; set; }
		public string Descr { get; set; }

		public ContasBancarias()
		{
			Conta = "";
			Descr = "";
		}

		public ContasBancarias(string Conta, string Descricao)
		{
			this.Conta = Conta;
			this.Descr = Descricao;
		}
	}
}
