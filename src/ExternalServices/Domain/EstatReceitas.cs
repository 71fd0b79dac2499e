/*
 * A revenue statistics row for one reference: original, received and pending amounts, with the
 * entity code and tax number.
 */
namespace Faturacao.ExternalServices.Domain{
	public class EstatReceitas
	{
		public string Referencia { get; set; }
        public string Descricao { get; set; }
        public double ValorOrig { get; set; }
        public double ValorRecebido { get; set; }
        public double ValorPendente { get; set; }
        public string NumContribuinte { get; set; }
        public string Entidade { get; set; }

        /// <summary>
        /// Strings default to empty and amounts to zero.
        /// </summary>
        public EstatReceitas()
        {
            this.Referencia = "";
            this.Descricao = "";
            this.ValorOrig = 0;
            this.ValorRecebido = 0;
            this.ValorPendente = 0;
            this.NumContribuinte = "";
            this.Entidade = "";
        }

        /// <summary>
        /// The parameter names differ from the properties: CodEntidade fills Entidade and NIF fills
        /// NumContribuinte. ValorPendente is stored as given, not computed from ValorOrig minus
        /// ValorRecebido.
        /// </summary>
        public EstatReceitas(string Referencia, string Descricao, string CodEntidade, string NIF, double ValorOrig, double ValorRecebido, double ValorPendente)
        {
            this.Referencia = Referencia;
            this.Descricao = Descricao;
            this.ValorOrig = ValorOrig;
            this.ValorRecebido = ValorRecebido;
            this.ValorPendente = ValorPendente;
            this.NumContribuinte = NIF;
            this.Entidade = CodEntidade;
        }
	}
}
