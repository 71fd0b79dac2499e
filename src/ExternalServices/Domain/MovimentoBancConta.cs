/*
 * Pairs a movement code with a bank account; the parameterless constructor leaves both null.
 */
namespace Faturacao.ExternalServices.Domain{
	public class MovimentoBancConta
	{
		public string CodMov { get; set; }
		public string ContaBanc { get; set; }
	
		public MovimentoBancConta()
		{
			
		}

		public MovimentoBancConta(string codMov, string contabanco)
		{
			CodMov = codMov;
			ContaBanc = contabanco;

		}

	}

    
}
