/*
 * Calls the external service over REST with RestSharp, using the AcessoServico passed to the
 * constructor. TesteLigacao calls a test endpoint with HTTP basic authentication (Nif and Secret)
 * and turns the outcome into a user message and a flag. TemAcesso asks whether a NIF has the
 * module and stores the answer in a static cache shared by every instance. CriaCampoUtilizador
 * posts user fields through WsService.
 */
using Faturacao.ExternalServices.Domain;
using System.Collections.Generic;
using RestSharp;
using Faturacao.ExternalServices.Primavera.Requests;
using Faturacao.Helpers;
using Faturacao.ExternalServices.Primavera;
using Newtonsoft.Json;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    /// <summary>
    /// Gestao de serviso com a API externa
    /// <br />
    /// Configuração da API externa guardada no Estabelecimento
    /// </summary>
    public class GeraisService : IGerais
    {

        /// <summary>
        /// This is the cached result of TemAcesso: TesteEfetuadoComSucesso says whether
        /// ModuloDisponivel came from a successful call and can be reused.
        /// </summary>
        private class TesteDisponibilidadeModuloDeFaturacao
        {
            public bool ModuloDisponivel { get; set; }

            public bool TesteEfetuadoComSucesso { get; set; }
        }

        /// <summary>
        /// Read from application settings on each access; TemAcesso uses it as the fallback service
        /// URL.
        /// </summary>
        static string _URL_ACESSO { get { return Properties.Settings.Default.PrimaveraAcessoUrl; } }

        /// <summary>
        /// Indica se o módulo de faturação está activo
        /// </summary>
        static TesteDisponibilidadeModuloDeFaturacao TesteModulo;
        /// <summary>
        /// TemAcesso may replace this when it is null and may fill its WsUrl, which changes what
        /// later calls on this instance use.
        /// </summary>
        AcessoServico _dadosAcesso;
        public GeraisService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }
        /// <summary>
        /// Testa o Ligação ao servidor configurado em dadosAcesso
        /// </summary>
        /// <param name="Msg">Msg </param>
        /// <returns>true-> ligação Efetuada com sucesso</returns>
        public bool TesteLigacao(out string Msg)
        {
            // Without access data no request is sent; Msg gives the reason and the result is
            // false.
            if (!Utils.TemDadosAcesso(_dadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }
            Msg = "";
            const string CHAMADA_PRIMAVERA = "api/Testes/1";
            var client = new RestSharp.RestClient(_dadosAcesso.WsUrl);
            RestSharp.RestRequest request = new RestRequest(CHAMADA_PRIMAVERA, Method.GET); ;

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            if (_dadosAcesso.WsUrl == null)
            {
                _dadosAcesso.WsUrl = "";
            }
            // RestSharp's Execute does not throw on a network failure. The response comes back
            // with a status other than OK, so it ends up in the generic error branch.
            var response = client.Execute<ServerRequest<string>>(request);
            // 503 is checked before the generic non-OK case, so maintenance gets its own message.
            if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
            {
                Msg = "O Serviço neste momento está em manutenção.";
                return false;
            }
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = "Não foi Possivel Comunicar com o servidor: " + _dadosAcesso.WsUrl + ". Erro: " + response.StatusDescription + "\r\n";
                Msg += "Verifique as configurações em Diversos -> Faturação -> Servicos Externos";
                return false;
            }


            if (response.Data == null)
            {
                Msg = "Não foi Possivel Comunicar com o servidor: " + _dadosAcesso.WsUrl + "\r\n";
                Msg += "Verifique as configurações em Diversos -> Faturação -> Servicos Externos";
                return false;
            }
            // When a body is present, the server's own Success and Message decide the result, so a
            // 200 reply can still return false.
            Msg = response.Data.Message;
            return response.Data.Success;
        }

        public  bool TemAcesso(string NIF)
        {
            // Only a successful earlier test is reused; a failed one is tried again on the next
            // call. The cache is static and ignores the NIF, so after one success that answer is
            // returned for every NIF.
            if (GeraisService.TesteModulo != null && TesteModulo.TesteEfetuadoComSucesso)
            {
                return GeraisService.TesteModulo.ModuloDisponivel;
            }

            // A new cache object starts with both flags false; every exit path below sets them.
            GeraisService.TesteModulo = new TesteDisponibilidadeModuloDeFaturacao();

            if (_dadosAcesso == null)
            {
                // With no access data, a default AcessoServico is built from the given NIF and the
                // settings URL.
                _dadosAcesso = new AcessoServico(
                    1,
                    NIF,
                    "",
                    _URL_ACESSO,
                    false,
                    false
                    );
            }

            if(string.IsNullOrWhiteSpace(_dadosAcesso.WsUrl))
            {
                _dadosAcesso.WsUrl = _URL_ACESSO;
            }

            // Example: NIF 123456789 gives GET api/acesso/nif/123456789 relative to WsUrl. No
            // authenticator is set for this call.
            const string CHAMADA = "api/acesso/nif/"; 
            var client = new RestSharp.RestClient(_dadosAcesso.WsUrl);
            RestSharp.RestRequest request = new RestSharp.RestRequest(CHAMADA + NIF, Method.GET);
            if (_dadosAcesso.WsUrl == null)
            {
                _dadosAcesso.WsUrl = "";
            }
            var response = client.Execute<ServerRequest<bool>>(request);
            // A non-OK status, like an empty body below, returns false and leaves
            // TesteEfetuadoComSucesso false, so the next call asks the server again.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                GeraisService.TesteModulo.ModuloDisponivel = false;
                GeraisService.TesteModulo.TesteEfetuadoComSucesso = false;
                return GeraisService.TesteModulo.ModuloDisponivel;
            }


            if (response.Data == null)
            {
                GeraisService.TesteModulo.ModuloDisponivel = false;
                GeraisService.TesteModulo.TesteEfetuadoComSucesso = false;
                return GeraisService.TesteModulo.ModuloDisponivel;
            }
            // The server's Dados flag is the answer, and only this path marks the result as
            // reusable.
            GeraisService.TesteModulo.ModuloDisponivel = response.Data.Dados;
            GeraisService.TesteModulo.TesteEfetuadoComSucesso = true;
            return GeraisService.TesteModulo.ModuloDisponivel;
        }

        /// <summary>
        /// Simply forwards to TemAcesso and shares its static cache.
        /// </summary>
        public bool NifTemAcessoMenuFaturacao(string Nif)
        {
            return TemAcesso(Nif);
        }

        /// <summary>
        /// WsService is bound to the creation route; the list is POSTed and WsService's response is
        /// returned unchanged.
        /// </summary>
        public APIResponse<List<CamposUtilizador>> CriaCampoUtilizador(List<CamposUtilizador> LstCampos)
        {
            var ws = new WsService(_dadosAcesso, "api/Primavera/Configuracoes/CamposUtilizador/Criar");
            var resp = ws.POST_Dados<List<CamposUtilizador>>(LstCampos);
            return resp;
        }
    }
}
