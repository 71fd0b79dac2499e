/*
 * A generic reply envelope that holds a payload in Dados with a success flag, message, details and
 * an HTTP status code.
 */
using System.Net;

namespace Faturacao.ExternalServices.Domain
{
    public class APIResponse<T>
    {
        public T Dados { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Defaults are empty text and OK; Success stays false and Dados keeps the default of T
        /// until set.
        /// </summary>
        public APIResponse()
        {
            Message = "";
            Details = "";
            StatusCode = HttpStatusCode.OK;
        }


        /// <summary>
        /// Delegates to SetValores, so this constructor and later updates assign all five fields
        /// the same way.
        /// </summary>
        public APIResponse(T Dados, bool Success, string Message, string Details, HttpStatusCode StatusCode)
        {
            SetValores(Dados,Success,Message,Details,StatusCode);
        }


        public void SetValores(T Dados, bool Success, string Message, string Details, HttpStatusCode StatusCode)
        {
            this.Dados = Dados;
            this.Success = Success;
            this.Message = Message;
            this.Details = Details;
            this.StatusCode = StatusCode;
        }
    }
}
