/*
 * Implements IMapas against FaturacaoAPI endpoints, using the AcessoServico given at construction.
 * GetDadosEmpresa fetches the company header, checks both the envelope and its Ok flag, maps the
 * record to DadosEmpresa and decodes an optional Base64 logo; GetNomeEmpresaFaturacao reads only
 * the name from it. GetMapaIva builds a report request, posts it as JSON with basic authentication
 * and returns the downloaded bytes.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.Primavera.Requests;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;
using Faturacao.Helpers;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class MapasService : IMapas
    {
        /// <summary>
        /// GetMapaIva checks this with Utils.TemDadosAcesso before use; GetDadosEmpresa passes it
        /// to WsService as it is.
        /// </summary>
        AcessoServico _dadosAcesso;

        public MapasService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        public byte[] ImprimirEstatisticas(int Ano, int MesInicial, int MesFinal, int Mapa, bool incluirAnulados)
        {
            return null;
        }

        public byte[] ImprimirDocumentosEmitidos(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool IncluirAnulados)
        {
            return null;
        }

        public byte[] ImprimirAnaliseLiquidacoesVendas(int Ano, string NifCliente)
        {
            return null;
        }

        public byte[] ImprimirDocumentosEmitidosContaCorrente(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim)
        {
            return null;
        }

        public string GetNomeEmpresaFaturacao()
        {
            // Any failure in GetDadosEmpresa leaves Dados null, so the caller gets an empty name
            // instead of an error.
            var respEmpresa = GetDadosEmpresa();
            if (respEmpresa.Dados == null)
            {
                return "";
            }
            return respEmpresa.Dados.Nome;
        }

        public List<EstatReceitas> GetEstatisticaReceitas(int Ano, int Mes, ref string Msg)
        {
            Msg = "";
            return new List<EstatReceitas>();
        }
        public List<MapaIva> GetListaMapaIva(DateTime DataInicio, DateTime DataFim)
        {
            return new List<MapaIva>();
        }

        public APIResponse<DadosEmpresa> GetDadosEmpresa()
        {
            var resp = new APIResponse<DadosEmpresa>();
            var ws = new WsService(_dadosAcesso, "FaturacaoAPI/Relatorios/GetDadosCabecalho");
            // Dados is the SIGE envelope and Dados.Value the company record, so both levels are
            // checked for null before use.
            var respEmpresaFaturacao = ws.GET_GeralV2<SIGEResponse<DadosEmpresa.SIGE>>();
            if (respEmpresaFaturacao.Dados == null || respEmpresaFaturacao.Dados.Value == null)
            {
                resp.SetValores(null, false, "Não foi possivel obter os dados da empresa", "", System.Net.HttpStatusCode.BadRequest);
                return resp;
            }

            // A reply can arrive with Ok false. Its Message is passed on, and BadRequest is set as
            // the status.
            if (!respEmpresaFaturacao.Dados.Ok)
            {
                resp.SetValores(null, false, respEmpresaFaturacao.Dados.Message, "", System.Net.HttpStatusCode.BadRequest);
                return resp;
            }

            var dados = respEmpresaFaturacao.Dados.Value.ToDadosEmpresa();

            //Load Logo
            if (!string.IsNullOrEmpty(respEmpresaFaturacao.Dados.Value.Logo))
            {
                // A Logo that is not valid Base64 makes FromBase64String throw FormatException.
                // The empty catch drops it, so the company data is still returned, just without a
                // logo.
                try
                {
                    var logo = Convert.FromBase64String(respEmpresaFaturacao.Dados.Value.Logo);
                    if (logo != null)
                    {
                        // Logotipo holds a list, so the decoded array is copied into a new one.
                        dados.Logotipo = logo.ToList();
                    }
                }
                catch (Exception)
                {
                }
            }


            resp.SetValores(dados, true, "", "", System.Net.HttpStatusCode.OK);
            return resp;
        }

        /// <summary>
        /// Gera o PDF do Mapa IVA do período pedido
        /// </summary>
        /// <param name="dataInicio">Data inicio</param>
        /// <param name="dataFim">Data fim</param>
        /// <returns>Pdf do Relatorio</returns>
        public byte[] GetMapaIva(DateTime dataInicio, DateTime dataFim)
        {
            // Returns null without making a request when there is no access data.
            if (!Utils.TemDadosAcesso(_dadosAcesso))
            {
                return null;
            }
            var client = new RestClient(_dadosAcesso.WsUrl);
            var parametros = new Dictionary<string, object>();
            parametros.Add("DataInicio", dataInicio);
            parametros.Add("DataFim", dataFim);

            // Financeiro_Mapa_IVA selects the report, and the two dates go in as named parameters
            // DataInicio and DataFim.
            var cr = new DescarregarRelatorio<string, Dictionary<string, object>>("Financeiro_Mapa_IVA", parametros);

            var request = new RestRequest("FaturacaoAPI/Relatorios/Download", Method.POST);
            // The whole request object is serialised with Newtonsoft and sent as the raw JSON
            // body, so its property names are what the server sees. The DateTime values use
            // Newtonsoft's default ISO 8601 form.
            var chamada = Newtonsoft.Json.JsonConvert.SerializeObject(cr);
            request.RequestFormat = DataFormat.Json;

            request.AddParameter("application/json", chamada, ParameterType.RequestBody);

            client.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(_dadosAcesso.Nif, _dadosAcesso.Secret);
            // Authenticates with Nif and Secret and returns the raw response body bytes from
            // DownloadData, which the summary describes as the report PDF.
            return client.DownloadData(request);
        }
    }
}
