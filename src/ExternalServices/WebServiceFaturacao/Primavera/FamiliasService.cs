/*
 * Client for family and subfamily data on a remote web service under api/Primavera, using HTTP
 * Basic authentication taken from the stored access data. Every method follows the same sequence:
 * check the access data with Utils.TemDadosAcesso, build a fresh RestClient and request, send it,
 * then map the outcome into the out Msg. Failures are reported through Msg and a null or empty
 * return rather than by throwing, so callers must test for null and read Msg. Each call creates
 * its own client, so the only shared state is the access data set in the constructor.
 */
using Faturacao.ExternalServices.Domain;
using RestSharp;
using RestSharp.Authenticators;
using System.Collections.Generic;


namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class FamiliasService : Familias.IFamilias
    {
        /// <summary>
        /// Supplies the base URL for every request, and the Nif and Secret used as the Basic user
        /// name and password.
        /// </summary>
        AcessoServico DadosAcesso;

        public FamiliasService(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        /// <summary>
        /// Returns the server's Dados list along with its message. It returns null, with the reason
        /// in Msg, when access data is missing, the status is not OK, or the body cannot be
        /// deserialized.
        /// </summary>
        public List<Domain.Familias> GetFamilias(out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Familias", Method.GET);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;

            var response = client.Execute<ServerRequest<List<Domain.Familias>>>(request);

            // Only 200 OK counts as success; any other status, including other 2xx codes, ends
            // here with the HTTP status description as Msg.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }

            // A 200 response whose body does not deserialize into ServerRequest leaves Data null.
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            // Msg takes the server message even on success, so a non-null Msg alone does not mean
            // the call failed.
            Msg = response.Data.Message;

            return response.Data.Dados;
        }

        /// <summary>
        /// On a non-OK status Msg holds the status description; otherwise the server message, or
        /// the generic processing error when the body cannot be read.
        /// </summary>
        public void SaveFamilias(Domain.Familias familia,out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/SetFamilia", Method.POST);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;

            // The family is serialized as the JSON body. RequestFormat is set above so that
            // AddBody uses JSON.
            request.AddBody(familia);

            // The response is typed as a single family, but only its Message is read.
            var response = client.Execute<ServerRequest<Domain.Familias>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return;
            }

            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return;
            }

            Msg = response.Data.Message;
        }

        /// <summary>
        /// Follows the same contract as GetFamilias, but for the subfamily list at its own
        /// endpoint.
        /// </summary>
        public List<SubFamilias> GetSubFamilias(out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/SubFamilias", Method.GET);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;



            var response = client.Execute<ServerRequest<List<SubFamilias>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }

            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = response.Data.Message;

            return response.Data.Dados;

        }

        /// <summary>
        /// Same failure contract as SaveFamilias: a non-OK status returns with its description in Msg.
        /// </summary>
        public void SaveSubFamilias(SubFamilias subfamilia, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/SetSubFamilia", Method.POST);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;

            // The subfamily is sent as the JSON body, as in SaveFamilias.
            request.AddBody(subfamilia);

            var response = client.Execute<ServerRequest<SubFamilias>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return;
            }

            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return;
            }

            Msg = response.Data.Message;
        }

        /// <summary>
        /// Unlike the save methods, this also returns Msg, so the return value matches the out
        /// value. The exception is missing access data, where it returns null while Msg holds the
        /// reason.
        /// </summary>
        public string ApagarSubFamilias(SubFamilias subfamilia, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/ApagarSubFamilia", Method.POST);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;

            request.AddBody(subfamilia);

            // The payload is typed as a string, but only the server Message is used.
            var response = client.Execute<ServerRequest<string>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return Msg;
            }

            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return Msg;
            }

            Msg = response.Data.Message;

            return Msg;
        }

        /// <summary>
        /// Works like ApagarSubFamilias, but posts a family to the family delete endpoint.
        /// </summary>
        public string ApagarFamilias(Domain.Familias familia, out string Msg)
        {
            if (!Helpers.Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/ApagarFamilia", Method.POST);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;

            request.AddBody(familia);

            var response = client.Execute<ServerRequest<string>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return Msg;
            }

            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return Msg;
            }

            Msg = response.Data.Message;

            return Msg;
        }
    }
}
