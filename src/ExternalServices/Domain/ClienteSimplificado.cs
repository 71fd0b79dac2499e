namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Minimal client view with code, name and NIF; the parameterless constructor leaves all three
    /// null.
    /// </summary>
    public class ClienteSimplificado
    {
        public string CodigoCliente { get; set; }
        public string Nome { get; set; }
        public string Nif { get; set; }

        /// <summary>
        /// Contrutor defaut
        /// </summary>
        public ClienteSimplificado() {}

        /// <summary>
        /// Construtor que recebe como parâmetros os valores que pretende que sejam inicializados
        /// </summary>
        /// <param name="codigo">Código do cliente</param>
        /// <param name="nome">Nome do cliente</param>
        /// <param name="nif">Número de contribuinte do cliente</param>
        public ClienteSimplificado(string codigo, string nome, string nif)
        {
            CodigoCliente = codigo;
            Nome = nome;
            Nif = nif;
        }
    }
}
