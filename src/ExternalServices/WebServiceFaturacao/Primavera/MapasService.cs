/*
 * Fetches reports and figures from the billing web service over REST: report files as byte arrays
 * for statistics, issued documents, settlement analysis and current-account documents, plus the
 * company name, monthly revenue, the VAT map and the company data. Most methods check the access
 * data, build a fresh RestClient on DadosAcesso.WsUrl, authenticate with HTTP Basic using Nif and
 * Secret, and deserialise the reply into a ServerRequest envelope. Failure is reported by
 * returning null, except for the VAT map, which returns an empty list, and the revenue call, which
 * also fills Msg.
 */
using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.WebServiceFaturacao.Mapas;
using System.Net;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using RestSharp;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class MapasService : IMapas
    {
        /// <summary>
        /// Supplies the service URL, credentials and document type codes for every request; nothing
        /// is fetched while Utils.TemDadosAcesso rejects it.
        /// </summary>
        private AcessoServico DadosAcesso;

        public MapasService(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }


        /// <summary>
        /// The year goes into the path; the months, the Mapa number, the three document type codes
        /// and the include-cancelled flag ia are sent as query parameters, since RestSharp puts the
        /// parameters of a GET into the query string.
        /// </summary>
        public byte[] ImprimirEstatisticas(int Ano, int MesInicial, int MesFinal, int Mapa, bool incluirAnulados)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                return null;
            }

            var Api = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Mapasv2/Estatistica/" + Ano, Method.GET);

            // Each type code is looked up in DadosAcesso by the enum's description, so the server
            // filters by whatever codes the access data maps those descriptions to.
            String TipoFatura = DadosAcesso.GetTipoDocumentoPeloCodigo(TipoDocumento.Fatura.GetEnumDescription());
            String TipoFR = DadosAcesso.GetTipoDocumentoPeloCodigo(TipoDocumento.FaturaRecibo.GetEnumDescription());
            String TipoNC = DadosAcesso.GetTipoDocumentoPeloCodigo(TipoDocumento.NotaDeCredito.GetEnumDescription());
            request.AddParameter("mesinicial", MesInicial);
            request.AddParameter("mesfinal", MesFinal);
            request.AddParameter("map", Mapa);
            request.AddParameter("tipoft", TipoFatura);
            request.AddParameter("tipofr", TipoFR);
            request.AddParameter("tipoNC", TipoNC);
            request.AddParameter("ia", incluirAnulados);


            request.RequestFormat = DataFormat.Json;


            Api.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            // The payload is deserialised into List<Byte> and copied to an array below; Success is
            // never read, so only the status and Dados decide the result.
            var dadosResposta = Api.Execute<ServerRequest<List<Byte>>>(request);

            // A transport failure also ends here, since RestSharp reports it through the response,
            // with a status other than OK, instead of throwing.
            if (dadosResposta.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }

            if (dadosResposta.Data == null)
            {
                return null;
            }


            // A reply without Dados gives null, the same as a failed call, so callers cannot tell
            // an empty report from an error.
            if (dadosResposta.Data.Dados != null)
            {
                return dadosResposta.Data.Dados.ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Passes NifCliente, the date range and the include-cancelled flag; unlike the statistics
        /// and current-account reports, no document type codes are sent.
        /// </summary>
        public byte[] ImprimirDocumentosEmitidos(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim, bool IncluirAnulados)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                return null;
            }

            var Api = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Mapasv2/DocumentosVenda/Emitidos/" + Ano, Method.GET);

            request.AddParameter("NifCliente", NifCliente);
            // Only the date part reaches the server, in yyyy-MM-dd form; the time of day is
            // dropped.
            request.AddParameter("di", DataInicio.ToString("yyyy-MM-dd"));
            request.AddParameter("df", DataFim.ToString("yyyy-MM-dd"));
            request.AddParameter("ia", IncluirAnulados);

            request.RequestFormat = DataFormat.Json;


            Api.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var dadosResposta = Api.Execute<ServerRequest<List<Byte>>>(request);

            if (dadosResposta.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }
            if (dadosResposta.Data == null)
            {
                return null;
            }

            if (dadosResposta.Data.Dados != null)
            {
                return dadosResposta.Data.Dados.ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Método que retorna o array de bytes para pdf de analise de consumos vs liquidados
        /// </summary>
        /// <param name="Ano"></param>
        /// <param name="NifCliente"></param>
        /// <returns></returns>
        public byte[] ImprimirAnaliseLiquidacoesVendas(int Ano, string NifCliente)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                return null;
            }

            var Api = new RestClient(DadosAcesso.WsUrl);

            // Only the year and NifCliente are sent; the reply is handled as in the other
            // byte-array reports.
            RestRequest request = new RestRequest("api/Primavera/Mapasv2/AnaliseLiquidacoes/" + Ano, Method.GET);

            request.AddParameter("NifCliente", NifCliente);

            request.RequestFormat = DataFormat.Json;


            Api.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var dadosResposta = Api.Execute<ServerRequest<List<Byte>>>(request);

            if (dadosResposta.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }
            if (dadosResposta.Data == null)
            {
                return null;
            }

            if (dadosResposta.Data.Dados != null)
            {
                return dadosResposta.Data.Dados.ToArray();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Vai buscar os documentos de tipo Recibos e Auto-liquidações usados pelos clientes via API
        /// </summary>
        /// <param name="Ano"></param>
        /// <param name="NifCliente"></param>
        /// <param name="DataInicio"></param>
        /// <param name="DataFim"></param>
        /// <returns></returns>
        public byte[] ImprimirDocumentosEmitidosContaCorrente(int Ano, string NifCliente, DateTime DataInicio, DateTime DataFim)
        {

            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                return null;
            }

            var Api = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Mapasv2/DocumentosCC/Emitidos/" + Ano, Method.GET);

            // Receipt and self-settlement codes are looked up like the sales types in
            // ImprimirEstatisticas; this report sends no include-cancelled flag.
            String TipoRec = DadosAcesso.GetTipoDocumentoPeloCodigo(TipoDocumento.Recibo.GetEnumDescription());
            String TipoAul = DadosAcesso.GetTipoDocumentoPeloCodigo(TipoDocumento.AutoLiquidacao.GetEnumDescription());

            request.AddParameter("NifCliente", NifCliente);
            request.AddParameter("tiporec", TipoRec);
            request.AddParameter("tipoaul", TipoAul);
            request.AddParameter("di", DataInicio.ToString("yyyy-MM-dd"));
            request.AddParameter("df", DataFim.ToString("yyyy-MM-dd"));


            request.RequestFormat = DataFormat.Json;


            Api.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var dadosResposta = Api.Execute<ServerRequest<List<Byte>>>(request);

            if (dadosResposta.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }
            if (dadosResposta.Data == null)
            {
                return null;
            }


            if (dadosResposta.Data.Dados != null)
            {
                return dadosResposta.Data.Dados.ToArray();
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the same envelope with a string payload; null covers missing access data, a failed
        /// request and an empty name alike.
        /// </summary>
        public String GetNomeEmpresaFaturacao()
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                return null;
            }

            var Api = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Mapasv2/Empresa", Method.GET);

            request.RequestFormat = DataFormat.Json;


            Api.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var dadosResposta = Api.Execute<ServerRequest<String>>(request);

            if (dadosResposta.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }
            if (dadosResposta.Data == null)
            {
                return null;
            }
            if (dadosResposta.Data.Dados != null)
            {
                return dadosResposta.Data.Dados;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Msg is cleared first, then holds a fixed text for missing access data or an unreadable
        /// reply, the HTTP status description for a non-OK status, or the server's Message
        /// otherwise, even when Dados is null.
        /// </summary>
        public List<EstatReceitas> GetEstatisticaReceitas(int Ano, int Mes, ref string Msg)
        {
            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            var Api = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Mapasv2/Receitas", Method.GET);

            // Ano and Mes travel as HTTP headers, not as query parameters.
            request.AddHeader("Ano", Ano.ToString());
            request.AddHeader("Mes", Mes.ToString());

            request.RequestFormat = DataFormat.Json;


            Api.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var dadosResposta = Api.Execute<ServerRequest<List<EstatReceitas>>>(request);

            if (dadosResposta.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = dadosResposta.StatusDescription;
                return null;
            }
            if (dadosResposta.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            Msg = dadosResposta.Data.Message;
            if (dadosResposta.Data.Dados != null)
            {
                return dadosResposta.Data.Dados;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Apart from missing access data, which returns null, every failure gives an empty list,
        /// so callers cannot tell a failed request from a period without entries.
        /// </summary>
        public List<MapaIva> GetListaMapaIva(DateTime DataInicio, DateTime DataFim)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                return null;
            }

            var Api = new RestClient(DadosAcesso.WsUrl);

            RestRequest request = new RestRequest("api/Primavera/Mapasv2/MapaIVA", Method.GET);

            // The range goes in headers as yyyyMMdd, a different format from the yyyy-MM-dd query
            // parameters of the document reports.
            request.AddHeader("DataInicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("DataFim", DataFim.ToString("yyyyMMdd"));

            Api.Authenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var dadosResposta = Api.Execute<ServerRequest<List<MapaIva>>>(request);

            if (dadosResposta.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return new List<MapaIva>();
            }
            if (dadosResposta.Data == null)
            {
                return new List<MapaIva>();
            }
            if (dadosResposta.Data.Dados == null)
            {
                return new List<MapaIva>();
            }
            else
            {
                return dadosResposta.Data.Dados;
            }
        }

        /// <summary>
        /// Delegates to WsService.GET_Geral on the company data route and returns its APIResponse
        /// as is; the access check and envelope handling used above do not apply here.
        /// </summary>
        public APIResponse<DadosEmpresa> GetDadosEmpresa()
        {
            var ws = new WsService(DadosAcesso, "api/Primavera/Mapasv2/Empresa/Dados");
            var Resp = ws.GET_Geral<Faturacao.ExternalServices.Domain.DadosEmpresa>();
            return Resp;
        }
    }
}
