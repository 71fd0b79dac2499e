/*
 * Wraps a reply from the billing web service: the payload in Dados, with Success, Message and
 * Details; MapasService deserialises replies into it, and AtualizaDados sets all four at once.
 */
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.Domain
{
    public class ServerRequest<T>
    {
        public T Dados { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }

        public ServerRequest()
        { }

        public void AtualizaDados(T Dados, bool Sucesso, string Msg, string Detalhes)
        {
            this.Dados = Dados;
            this.Success = Sucesso;
            this.Message = Msg;
            this.Details = Detalhes;
        }
    }
}
