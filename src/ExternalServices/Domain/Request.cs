/*
 * Generic envelope for a payload of type T with a NIF, a secret and a request kind; the empty
 * constructor sets empty strings and sets Tipo to Invalido.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class Request<T>
    {
        public T Dados { get; set; }
        public string Nif { get; set; }
        public string Secret { get; set; }

        public enum TipoRequest
        {
            /// <summary>
            /// Invalido is the first member, value 0, so it is also default(TipoRequest).
            /// </summary>
            Invalido,
            PDF_vendas_em_Massa,
            PDF_Recibos_em_Massa,
            PDF_Recibo,
            PDF_Venda,
            PDF_OutrosDocsCC,
            PDF_Estatistica,
            PDF_VendasEmitidos,
            PDF_AnaliseLiquidacoesVendas,
            PDF_DocumentosEmitidosContaCorrente,
        }

        public TipoRequest Tipo { get; set; }

        public Request()
        {
            Nif = "";
            Secret = "";
            Tipo = TipoRequest.Invalido;
        }

        public Request(T Dados, string Nif, string Secret, TipoRequest Tipo)
        {
            this.Dados = Dados;
            this.Nif = Nif;
            this.Secret = Secret;
            this.Tipo = Tipo;
        }
    }
}
