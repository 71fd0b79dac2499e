/*
 * Carries one user-defined field: its name, owning table, data type and description, with a value
 * typed as object so any kind of value can be held.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class CamposUtilizador
    {
        public string NomeCampo { get; set; }
        public string Tabela { get; set; }
        public string TipoDados { get; set; }
        public string DescricaoCampo { get; set; }

        public object Valor { get; set; }

        public CamposUtilizador()
        {
            
        }

        public CamposUtilizador(string NomeCampo, string Tabela, string TipoDados, string DescricaoCampo,object Valor)
        {
            this.NomeCampo = NomeCampo;
            this.Tabela = Tabela;
            this.TipoDados = TipoDados;
            this.DescricaoCampo = DescricaoCampo;
            this.Valor = Valor;
        }
    }
}
