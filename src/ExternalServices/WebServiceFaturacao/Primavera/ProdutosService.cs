/*
 * Wraps the product endpoints of a remote REST service for the access data held in DadosAcesso.
 * The list, single-product and delete calls each build their own RestSharp client with HTTP basic
 * authentication from Nif and Secret, then unwrap a ServerRequest envelope. A rejected access
 * check, a non-200 status or an empty body gives null or false with a reason in Msg; otherwise Msg
 * takes the server message. The remaining calls hand request and error handling to WsService.
 * Product codes pass through Utils.ToBase64 before going into the URL path.
 */
using RestSharp;
using RestSharp.Authenticators;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
using Faturacao.Helpers;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class ProdutosService : IProdutos
    {

        /// <summary>
        /// Base URL and credentials used by every call; set once by the constructor and not changed
        /// afterwards.
        /// </summary>
        AcessoServico DadosAcesso;

        public ProdutosService(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        #region ------------  Obter Produtos -------------------
        /// <summary>
        /// Posts the id list as a JSON body and returns the matching Artigos; null means failure,
        /// with the reason in Msg.
        /// </summary>
        public List<Artigos> GetProdutosListaIds(List<string> Lids, out string Msg)
        {

            Msg = "";
            // When Utils.TemDadosAcesso rejects the access data, the method returns before any
            // client is built or request sent.
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var _client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Produtos/Get/Lista", Method.POST);
            _client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;
            request.AddBody(Lids);

            var result = _client.Execute<ServerRequest<List<Artigos>>>(request);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = result.StatusDescription;
                return null;
            }
            else if (result.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            // On a 200 response Dados is returned and Msg is overwritten with the envelope
            // message, so a non-empty Msg does not by itself mean failure.
            Msg = result.Data.Message;
            return result.Data.Dados;


        }
        /// <summary>
        /// WsService.GetTabela does the request and fills Msg.
        /// </summary>
        public List<ArtigoExterno> GetLstProdutos(out string Msg)
        {
            WsService svc = new WsService(DadosAcesso, "api/Primavera/Produtos/GetLista");
            var items = svc.GetTabela<ArtigoExterno>(out Msg);
            return items;
        }

        /// <summary>
        /// Same pattern as GetProdutosListaIds, but a GET with no body that fetches all products.
        /// </summary>
        public List<Artigos> GetProdutos(out string Msg)
        {

            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var _client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Produtos/Get/Todos", Method.GET);
            _client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.RequestFormat = DataFormat.Json;
            var result = _client.Execute<ServerRequest<List<Artigos>>>(request);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = result.StatusDescription;
                return null;
            }
            else if (result.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = result.Data.Message;
            return result.Data.Dados;


        }

        /// <summary>
        /// The code is passed through Utils.ToBase64 before the access check and appended as the
        /// final path segment of the request.
        /// </summary>
        public Artigos GetProduto(string Cod, out string Msg)
        {

            string CodCli = Utils.ToBase64(Cod);
            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var _client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Produtos/" + CodCli, Method.GET);
            _client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var result = _client.Execute<ServerRequest<Artigos>>(request);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = result.StatusDescription;
                return null;
            }
            else if (result.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }

            Msg = result.Data.Message;
            return result.Data.Dados;


        }
        #endregion

        #region --------------  Add/Put  Artigo --------------------

        /// <summary>
        /// Posts the product to the creation route through WsService.POST_DadosV1, passing null as
        /// the second argument, and returns its APIResponse unchanged.
        /// </summary>
        public APIResponse<Artigos> GuardarProduto(Artigos Produto)
        {

            const string apiRoute = @"api/Primavera/Produtos/Novo";
            WsService svc = new WsService(DadosAcesso, apiRoute);
            var resp = svc.POST_DadosV1<Artigos>(Produto, null);
            return resp;


        }

        #endregion

        #region---------------- Remove Artigo --------------------
        /// <summary>
        /// Returns the envelope's Success flag, so a 200 response can still yield false, with the
        /// server message in Msg.
        /// </summary>
        public bool RemoveProduto(string Cod, out string Msg)
        {

            string CodProduto = Utils.ToBase64(Cod);
            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }

            var _client = new RestClient(DadosAcesso.WsUrl);
            var request = new RestRequest("api/Primavera/Produtos/" + CodProduto, Method.DELETE);
            _client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var result = _client.Execute<ServerRequest<string>>(request);

            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = result.StatusDescription;
                return false;
            }
            else if (result.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }

            Msg = result.Data.Message;
            return result.Data.Success;

        }

        #endregion

        #region -------------- Validar Custos ---------------



        /// <summary>
        /// A null or empty code returns a BadRequest response built locally, without contacting the
        /// service.
        /// </summary>
        public APIResponse<bool> ExistemDocumentosCertificadosArtigo(string Cod)
        {

            if (string.IsNullOrEmpty(Cod))
            {
                return new APIResponse<bool>(false, false, "Código do artigo não definido", "", System.Net.HttpStatusCode.BadRequest);
            };

            string encodedCod = Utils.ToBase64(Cod);
            WsService svc = new WsService(DadosAcesso, "api/Primavera/Produtos/ExistemDocumentosCertificadosArtigo/" + encodedCod);
            return svc.GET_Geral<bool>();
        }
        #endregion
    }
}
