/*
 * Checks whether the SIGE billing web service answers with the stored access data, and whether a
 * NIF has access to the billing module. TesteLigacao probes the service through WsService with a
 * clients query. TemAcesso calls a separate access API with RestSharp, at a base URL taken from
 * the application settings. Its answer is kept in a static field shared by all instances, and
 * NifTemAcessoMenuFaturacao simply forwards to it.
 */
using System.Collections.Generic;
using System.Net;
using Faturacao.DBASE;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using RestSharp;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    /// <summary>
    /// Obtem os dados da opção geral
    /// </summary>
    public class GeraisService : IGerais
    {
        private static string _URL_ACESSO { get { return Properties.Settings.Default.SIGEAcessoUrl; } }
        private AcessoServico _dadosAcesso;
        /// <summary>
        /// Static, so every GeraisService instance shares the stored access answer; it is null
        /// until the first TemAcesso call.
        /// </summary>
        private static TesteDisponibilidadeModuloDeFaturacao TesteModulo;

        public GeraisService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }
        public bool TesteLigacao(out string Msg)
        {
            // Without access data no request is sent, and Msg explains why.
            if (!Utils.TemDadosAcesso(_dadosAcesso))
            {
                Msg = @"Sem dados de acesso";
                return false;
            }            
            // A clients query with the value 0000 serves as the probe. Only a reply whose Dados is
            // present, has a Value and is Ok counts as a working connection, and Msg carries the
            // server message whatever the outcome.
            WsService wsService = new WsService(_dadosAcesso, "FaturacaoAPI/Clientes/GetClientes?value=0000");
            var resp = wsService.GET_GeralV2<SIGEResponse<List<DadosCliente.SIGE>>>();
            Msg = resp.Message;

            if (resp.Dados == null || resp.Dados.Value == null || resp.Dados.Ok == false)
                return false;

            return true;
        }

        private class TesteDisponibilidadeModuloDeFaturacao
        {
            public bool ModuloDisponivel { get; set; }
            public bool TesteEfetuadoComSucesso { get; set; }
        }
        public bool TemAcesso(string NIF)
        {
            // A previous successful check is reused without any request, whatever NIF is passed.
            // After a failed one TesteEfetuadoComSucesso stays false, so the next call asks again.
            if (TesteModulo != null && TesteModulo.TesteEfetuadoComSucesso == true)
            {                
                return TesteModulo.ModuloDisponivel;
            }

            // The stored object is replaced before the request, so a non-OK status or empty body
            // leaves a stored failure that is retried next time.
            TesteModulo = new TesteDisponibilidadeModuloDeFaturacao();


            var client = new RestClient(_URL_ACESSO);
            var request1 = new RestRequest($"api/acesso/nif/{NIF}", Method.GET);
            IRestResponse<Domain.ServerRequest<bool>> response1 = client.Execute<ServerRequest<bool>>(request1);
            if (response1.StatusCode != HttpStatusCode.OK)
            {
                TesteModulo.ModuloDisponivel = false;
                TesteModulo.TesteEfetuadoComSucesso = false;
                return TesteModulo.ModuloDisponivel;
            }
            if (response1.Data == null)
            {
                TesteModulo.ModuloDisponivel = false;
                TesteModulo.TesteEfetuadoComSucesso = false;
                return TesteModulo.ModuloDisponivel;

            }
            var ret = response1.Data.Dados;

            TesteModulo.ModuloDisponivel = ret;
            // Only a response with data marks the check as done, so Dados is returned on later
            // calls from here on.
            TesteModulo.TesteEfetuadoComSucesso = true;
            return TesteModulo.ModuloDisponivel;
        }

        public bool NifTemAcessoMenuFaturacao(string Nif)
        {
            return TemAcesso(Nif);
        }

        public APIResponse<List<CamposUtilizador>> CriaCampoUtilizador(List<CamposUtilizador> LstCampos)
        {
            var res = new APIResponse<List<CamposUtilizador>>();
            return res;
        }
    }
}
