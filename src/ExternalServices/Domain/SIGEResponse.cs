/*
 * Plain result holders: an id with pending and total amounts, and a success flag with a message,
 * optionally carrying a typed Value.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class ValorPendente
    {
        public string IdDoc { get; set; }
        public double Pendente { get; set; }
        public double TotalDocumento { get; set; }
    }

    public class SIGEResponse
    {
        public bool Ok { get; set; }
        public string Message { get; set; }
    }

    public class SIGEResponse<T>
    {
        public bool Ok { get; set; }
        public string Message { get; set; }
        public T Value { get; set; }
    }
}
