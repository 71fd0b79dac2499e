/*
 * Client that fetches the payments with one GET of "pagamentos" on the address in the IZIPayUrl
 * setting, using HTTP basic authentication from the app id and secret it was given. The nested
 * classes give the shape that RestSharp fills from the response body.
 */
using System.Collections.Generic;
using RestSharp;

namespace Faturacao.ExternalServices.IZIPay
{
    /// <summary>
    /// Client of the IZIPay payments API: lists the payments made to the school's references. The
    /// address is the setting IZIPayUrl.
    /// </summary>
    public class IZIPayAPIService
    {
        private readonly Autenticacao _autenticacao;

        public IZIPayAPIService(Autenticacao autenticacao)
        {
            _autenticacao = autenticacao;
        }

        /// <summary>
        /// The payments received; an empty list when the call fails.
        /// </summary>
        public Pagamento GetPagamentos()
        {
            // A new client is built on each call, so a change to the setting takes effect on the
            // next call.
            var client = new RestClient(Properties.Settings.Default.IZIPayUrl);
            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(_autenticacao.AppId, _autenticacao.AppSecret);
            var request = new RestRequest("pagamentos", Method.GET);
            var response = client.Execute<Pagamento>(request);

            // An unsuccessful status, a missing body and a missing result list all give the same
            // empty list, so callers can iterate without null checks but cannot tell a failure
            // from no payments.
            if (!response.IsSuccessful || response.Data == null || response.Data.result == null)
                return new Pagamento() { result = new List<DetalhePagamento>() };
            return response.Data;
        }

        public class Autenticacao
        {
            public string AppId { get; set; }
            public string AppSecret { get; set; }

            public Autenticacao(string appId, string appSecret)
            {
                AppId = appId;
                AppSecret = appSecret;
            }
        }

        public class Pagamento
        {
            /// <summary>
            /// The lowercase names stay as they are, since deserialization matches the response
            /// fields by name.
            /// </summary>
            public List<DetalhePagamento> result { get; set; }
        }

        public class DetalhePagamento
        {
            public Referencia referencia { get; set; }
            /// <summary>
            /// The payment date is kept as the text received and is not parsed here.
            /// </summary>
            public string data { get; set; }
        }

        public class Referencia
        {
            public long Numero { get; set; }
            public string Id { get; set; }
        }
    }
}
