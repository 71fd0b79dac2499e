/*
 * Wraps one REST endpoint of a web service in synchronous GET, POST and DELETE helpers. Each call
 * builds a new RestClient on the base URL from the access data and targets the resource path given
 * at construction. It signs in with HTTP Basic, using the NIF as user name and the secret as
 * password, and then inspects the reply. Most methods expect the body to be a ServerRequest
 * envelope carrying Dados, Message, Success and Details, while the V2 methods read the body
 * straight into T. Failures found by the methods' own checks come back as null, an empty list, or
 * an APIResponse with success false and a message.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System.Collections.Generic;
using System.Net;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    /// <summary>
    /// An instance is bound to a single resource path, so calling another endpoint means
    /// constructing another WsService with its own path.
    /// </summary>
    public class WsService
    {
        /// <summary>
        /// Supplies the base URL and the Basic credentials, and is checked with
        /// Utils.TemDadosAcesso before every request.
        /// </summary>
        private AcessoServico DadosAcesso;
        /// <summary>
        /// Relative resource path that RestSharp appends to DadosAcesso.WsUrl on every request this
        /// instance makes.
        /// </summary>
        private string APIURL;

        /// <summary>
        /// Leaves both fields unset, so any call on an instance built this way reaches the
        /// access-data check with a null DadosAcesso.
        /// </summary>
        public WsService()
        {
        }

        public WsService(AcessoServico DadosAcesso, string _apiURL)
        {
            this.DadosAcesso = DadosAcesso;
            this.APIURL = _apiURL;
        }

        /// <summary>
        /// Same as the overload below with the message thrown away, so a caller cannot tell missing
        /// access data from an HTTP error, since both give null.
        /// </summary>
        public List<T> GetTabela<T>()
        {
            string MSG = "";
            return GetTabela<T>(out MSG);
        }

        /// <summary>
        /// Returns null on every failure and writes the reason into MSG; a list comes back only
        /// when the envelope's Dados is present, and MSG then holds the server's Message.
        /// </summary>
        public List<T> GetTabela<T>(out string MSG)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                MSG = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest(APIURL, Method.GET);
            request.RequestFormat = DataFormat.Json;

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            // The body is read as a ServerRequest envelope whose Dados is a list of T.
            IRestResponse<ServerRequest<List<T>>> response = client.Execute<ServerRequest<List<T>>>(request);

            // Only 200 counts as success, so a 201 or 204 reply also returns null here, with its
            // status description as the message.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                MSG = response.StatusDescription;
                return null;
            }

            // Reached on a 200 reply whose body yielded no envelope.
            if (response.Data == null)
            {
                MSG = "Erro ao Processar Pedido";
                return null;
            }

            // An envelope without Dados is treated as a failure, so an empty result is returned
            // only when the server sends an empty array rather than leaving the field out.
            if (response.Data.Dados != null)
            {
                MSG = response.Data.Message;
                return response.Data.Dados;
            }
            else
            {
                MSG = "Erro ao Processar Pedido";
                return null;
            }
        }

        /// <summary>
        /// Unlike GetTabela, every failure after the access check returns an empty list rather than
        /// null, so a caller must read Msg to tell an error from a table that is really empty. The
        /// incoming Msg value is overwritten at once.
        /// </summary>
        public List<T> GET_Dados<T>(ref string Msg)
        {
            Msg = "";

            if (!Faturacao.Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                // Unlike the later failures, missing access data still returns null here.
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(APIURL, Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            IRestResponse<ServerRequest<List<T>>> response = client.Execute<ServerRequest<List<T>>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<T>();
            }

            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<T>();
            }
            else
            {
                // The server's Message is passed back even when Dados is null, so Msg can carry an
                // explanation for an empty result.
                Msg = response.Data.Message;

                if (response.Data.Dados == null)
                    return new List<T>();
                else
                    return response.Data.Dados;
            }
        }

        /// <summary>
        /// Método que retorna dados Genericos
        /// </summary>
        public APIResponse<T> GET_Geral<T>()
        {
            // MSG only mirrors what goes into APIResponse and is not returned on its own.
            string MSG = "";

            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                MSG = "Sem dados de acesso";
                // Missing access data is reported as BadRequest by the GET and DELETE helpers and
                // as Unauthorized by the POST helpers, although no request was sent.
                return new APIResponse<T>(default(T), false, MSG, MSG, HttpStatusCode.BadRequest);
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(APIURL, Method.GET);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            // The envelope's Dados is a single T here, not a list.
            IRestResponse<ServerRequest<T>> response = client.Execute<ServerRequest<T>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                MSG = response.StatusDescription;
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }

            if (response.Data == null)
            {
                MSG = "Erro ao processar pedido";
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }
            else
            {
                MSG = response.Data.Message;
                // Success and Details are copied from the envelope as sent, so a 200 reply can
                // still give success false when the server says so.
                return new APIResponse<T>(response.Data.Dados, response.Data.Success, response.Data.Message, response.Data.Details, response.StatusCode);
            }
        }

        /// <summary>
        /// When access data is missing, the status is not 200, or no envelope is read, the caller's
        /// own Dados comes back in the APIResponse, so the data alone does not show that the server
        /// accepted it.
        /// </summary>
        public APIResponse<T> POST_Dados<T>(T Dados)
        {
            string MSG = "";

            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                MSG = "Sem dados de acesso";
                return new APIResponse<T>(Dados, false, MSG, MSG, HttpStatusCode.Unauthorized);
            }

            // The object is serialized with Newtonsoft and sent as the raw request body.
            string JsonObjecto = JsonConvert.SerializeObject(Dados);

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(APIURL, Method.POST);
            request.RequestFormat = DataFormat.Json;
            // With ParameterType.RequestBody the first argument is the content type, so the string
            // is sent as the body with application/json.
            request.AddParameter("application/json", JsonObjecto, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            IRestResponse<ServerRequest<T>> response = client.Execute<ServerRequest<T>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                MSG = response.StatusDescription;
                return new APIResponse<T>(Dados, false, MSG, MSG, response.StatusCode);
            }

            if (response.Data == null)
            {
                MSG = "Erro ao processar pedido";
                return new APIResponse<T>(Dados, false, MSG, MSG, response.StatusCode);
            }
            else
            {
                MSG = response.Data.Message;

                // Success depends on whether Dados came back, not on the envelope's Success flag,
                // and Details is filled with the Message.
                if (response.Data.Dados == null)
                {
                    return new APIResponse<T>(response.Data.Dados, false, MSG, MSG, response.StatusCode); ;
                }
                
                return new APIResponse<T>(response.Data.Dados, true, MSG, MSG, response.StatusCode); ;

            }
        }

        /// <summary>
        /// Like POST_Dados, but the body can be any object and the reply type T is separate.
        /// Failures return default(T) rather than the data sent, and optional extra headers are
        /// added.
        /// </summary>
        public APIResponse<T> POST_DadosV1<T>(object DadosObjecto, Dictionary<string, string> headersValues = null)
        {
            string MSG = "";

            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                MSG = "Sem dados de acesso";
                return new APIResponse<T>(default(T), false, MSG, MSG, HttpStatusCode.Unauthorized);
            }

            string JsonObjecto = JsonConvert.SerializeObject(DadosObjecto);

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(APIURL, Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", JsonObjecto, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            // Null means no extra headers; otherwise each key becomes a header with its value,
            // e.g. {"X-Id": "5"} adds the header X-Id: 5.
            if (headersValues != null)
            {
                foreach (string texto in headersValues.Keys)
                {
                    request.AddHeader(texto, headersValues[texto]);
                }
            }

            IRestResponse<ServerRequest<T>> response = client.Execute<ServerRequest<T>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                MSG = response.StatusDescription;
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }

            if (response.Data == null)
            {
                MSG = "Erro ao processar pedido";
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }
            else
            {
                MSG = response.Data.Message;

                // Same rule as POST_Dados: success is true exactly when Dados is present.
                if (response.Data.Dados == null)
                {
                    return new APIResponse<T>(response.Data.Dados, false, MSG, MSG, response.StatusCode); ;
                }

                return new APIResponse<T>(response.Data.Dados, true, MSG, MSG, response.StatusCode); ;

            }
        }

        /// <summary>
        /// Método que retorna dados Genericos
        /// </summary>
        public APIResponse<T> GET_GeralV2<T>() where T : new()
        {
            // Expects the whole body to be T rather than an envelope, so there is no server
            // message and a successful result carries an empty message and empty details.
            string MSG = "";

            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                MSG = "Sem dados de acesso";
                return new APIResponse<T>(default(T), false, MSG, MSG, HttpStatusCode.BadRequest);
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(APIURL, Method.GET);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            IRestResponse<T> response = client.Execute<T>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                MSG = response.StatusDescription;
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }

            // For a value type T, Data is never null, so this branch is reached only for reference
            // types.
            if (response.Data == null)
            {
                MSG = "Erro ao processar pedido";
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }
            else
            {
                return new APIResponse<T>(response.Data, true, "", "", response.StatusCode);
            }
        }

        /// <summary>
        /// POST counterpart of GET_GeralV2: sends DadosObjecto as JSON, reads the whole reply body
        /// as T and leaves the message empty on success.
        /// </summary>
        public APIResponse<T> POST_DadosV2<T>(object DadosObjecto) where T : new()
        {
            string MSG = "";

            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                MSG = "Sem dados de acesso";
                return new APIResponse<T>(default(T), false, MSG, MSG, HttpStatusCode.Unauthorized);
            }

            string JsonObjecto = JsonConvert.SerializeObject(DadosObjecto);

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(APIURL, Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("application/json", JsonObjecto, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            IRestResponse<T> response = client.Execute<T>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                MSG = response.StatusDescription;
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }

            if (response.Data == null)
            {
                MSG = "Erro ao processar pedido";
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }
            else
            {
                // The message is cleared because a bare T body carries no server message.
                MSG = "";

                if (response.Data == null)
                {
                    return new APIResponse<T>(response.Data, false, MSG, MSG, response.StatusCode); ;
                }

                return new APIResponse<T>(response.Data, true, MSG, MSG, response.StatusCode); ;
            }


        }



        /// <summary>
        /// DELETE counterpart of GET_GeralV2, with the same 200 rule and the same bare-T reply, so
        /// a 200 reply that yields no T is reported as a failure.
        /// </summary>
        public APIResponse<T> Delete_GeralV2<T>() where T : new()
        {
            string MSG = "";

            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                MSG = "Sem dados de acesso";
                return new APIResponse<T>(default(T), false, MSG, MSG, HttpStatusCode.BadRequest);
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest(APIURL, Method.DELETE);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            IRestResponse<T> response = client.Execute<T>(request);

            if (response.StatusCode != HttpStatusCode.OK)
            {
                MSG = response.StatusDescription;
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }

            if (response.Data == null)
            {
                MSG = "Erro ao processar pedido";
                return new APIResponse<T>(default(T), false, MSG, MSG, response.StatusCode);
            }
            else
            {
                return new APIResponse<T>(response.Data, true, "", "", response.StatusCode);
            }
        }
    }
}
