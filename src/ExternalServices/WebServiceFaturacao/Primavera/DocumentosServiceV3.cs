/*
 * Client for a remote documents web service whose endpoints all sit under
 * api/Primavera/Documentosv4; the access data passed at construction is its only state. The
 * earlier methods call RestSharp directly. Each builds a new RestClient on WsUrl with Basic
 * authentication from Nif and Secret, sends JSON and reports through a Msg parameter while
 * returning null, an empty list or the server's data. The later methods hand the path and payload
 * to WsService and return its APIResponse unchanged, apart from GetLinhasForamTranformadas, which
 * splits its input and merges the replies. No method depends on another having run first.
 */
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Net;
using Faturacao.ExternalServices.Domain;
using Newtonsoft.Json;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class DocumentosServiceV3 : IDocumentosV3
    {
        /// <summary>
        /// Connection settings read by every call; set once by the constructor and never changed
        /// here.
        /// </summary>
        private AcessoServico DadosAcesso;

        public DocumentosServiceV3(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        /// <summary>
        /// Posts the receipt ids as a JSON array and returns the settlement lines. It returns null
        /// when access data is missing. It returns an empty list when the status is not OK, the
        /// body cannot be read or Dados is null, and otherwise the server's list; Msg carries the
        /// matching explanation or the server's message.
        /// </summary>
        public List<Domain.LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, List<string> LstIdsRecibo)
        {
            // Only this check returns null; every later failure returns an empty list, so callers
            // must handle both.
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var client = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Documentosv4/LinhasLiquidacoes/recibos", Method.POST);
            String json = JsonConvert.SerializeObject(LstIdsRecibo);
            request.RequestFormat = RestSharp.DataFormat.Json;
            // RestSharp 106 and newer
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            // Nif is the Basic user name and Secret the password; a fresh client is built on each
            // call, so nothing carries over between calls.
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            // A transport failure does not throw here; it shows up as a non-OK status and takes
            // the first error branch.
            var response = client.Execute<ServerRequest<List<Domain.LinhasLiquidacao>>>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<Domain.LinhasLiquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<Domain.LinhasLiquidacao>();
            }
            // Msg is overwritten with the server's message even on success, so a non-empty Msg
            // alone does not mean the call failed.
            Msg = response.Data.Message;
            if (response.Data.Dados == null)
            {
                return new List<Domain.LinhasLiquidacao>();
            }
            return response.Data.Dados;
        }

        /// <summary>
        /// Same flow and result cases as GetLinhasLiquidacoes, but the list holds document ids and
        /// goes to the documentos endpoint.
        /// </summary>
        public List<Domain.LinhasLiquidacao> GetLinhasLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var client = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Documentosv4/LinhasLiquidacoes/documentos", Method.POST);
            String json = JsonConvert.SerializeObject(LstIdsDocs);
            request.RequestFormat = RestSharp.DataFormat.Json;
            // RestSharp 106 and newer
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<Domain.LinhasLiquidacao>>>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<Domain.LinhasLiquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<Domain.LinhasLiquidacao>();
            }
            Msg = response.Data.Message;
            if (response.Data.Dados == null)
            {
                return new List<Domain.LinhasLiquidacao>();
            }
            return response.Data.Dados;
        }

        /// <summary>
        /// Returns the receipts linked to the given documents, with the same null, empty-list and
        /// message rules as the settlement-line methods.
        /// </summary>
        public List<Domain.DocumentoRecibo> GetLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var client = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Documentosv4/Liquidacoes/documentos", Method.POST);
            String json = JsonConvert.SerializeObject(LstIdsDocs);
            request.RequestFormat = RestSharp.DataFormat.Json;
            // RestSharp 106 and newer
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<Domain.DocumentoRecibo>>>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<Domain.DocumentoRecibo>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<Domain.DocumentoRecibo>();
            }
            Msg = response.Data.Message;
            if (response.Data.Dados == null)
            {
                return new List<Domain.DocumentoRecibo>();
            }
            return response.Data.Dados;
        }

        /// <summary>
        /// Same result cases as the methods above, but Msg is an out parameter, so each path
        /// assigns it, including the early return.
        /// </summary>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(List<string> LstIdsDocs, out string Msg)
        {
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            var client = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Documentosv4/EstadoDocumentos", Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            String json = JsonConvert.SerializeObject(LstIdsDocs);
            // RestSharp 106 and newer
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<EstadoDocumento>>>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<EstadoDocumento>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<EstadoDocumento>();
            }
            Msg = response.Data.Message;
            if (response.Data.Dados == null)
            {
                return new List<EstadoDocumento>();
            }
            return response.Data.Dados;
        }

        /// <summary>
        /// Answers whether sales documents are being processed remotely, and leans toward true.
        /// Missing access data and any status other than OK or NotFound return true with an
        /// explanation in Msg, while NotFound returns false.
        /// </summary>
        public bool VerificarSeEstaAProcessarDocumentosVenda(ref string Msg)
        {
            // Cleared first so a false or successful result never carries an older message back to
            // the caller.
            Msg = "";
            if (!Utils.TemDadosAcesso(DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return true;
            }
            var client = new RestClient(DadosAcesso.WsUrl);

            var request = new RestRequest("api/Primavera/Documentosv4/Verificar/Vendas/emprocesso", Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            // Timeout is in milliseconds, so the check may wait up to 180 seconds, i.e. three
            // minutes.
            client.Timeout = 180000;

            var response = client.Execute<bool>(request);
            // NotFound is read as nothing in progress, returning false with Msg still empty.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // Combines the HTTP status text with RestSharp's ResponseStatus, which tells
                // transport failures apart from completed replies.
                Msg = "Erro ao verificar a existência de processamento de documentos. Por favor tente mais tarde. Detalhes: " + response.StatusDescription + " (" + response.ResponseStatus + ")";
                return true;
            }
            return response.Data;
        }
        /// <summary>
        /// Saves a current-account document type; the posted object and the reply pass through
        /// WsService without any check here.
        /// </summary>
        public APIResponse<TipoDocNatureza> GravaTipoDocContaCorrente(TipoDocNatureza Dados)
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/editar/tiposDocumentoCC");
            var DadosRecebidos = Servico.POST_DadosV1<TipoDocNatureza>(Dados);
            return DadosRecebidos;
        }

        /// <summary>
        /// Sends one POST per inner list returned by Utils.GetSplittedList with 1000 and
        /// concatenates the returned lines in order. The first failing request stops the loop, and
        /// lines already gathered are still returned. If GetSplittedList yields no inner list, the
        /// loop never runs and the result has Success false, an empty list and status OK.
        /// </summary>
        public APIResponse<List<LinhaPendentes>> GetLinhasForamTranformadas(List<string> LstIdsDoc)
        {
            List< List<string>> LstIdDocSplit = Utils.GetSplittedList(LstIdsDoc, 1000);
            List<LinhaPendentes> LstResult = new List<LinhaPendentes>();
            string Msg = "";
            bool Success = false;
            System.Net.HttpStatusCode StatusCode = System.Net.HttpStatusCode.OK;
            foreach (List<string> LstAux in LstIdDocSplit)
            {
                var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/linhas/transformadas");
                var retorno = Servico.POST_DadosV1<List<LinhaPendentes>>(LstAux);
                // A null reply has no status of its own, so StatusCode keeps the value from the
                // previous request, or OK when this is the first.
                if (retorno == null)
                {
                    Msg = "Erro ao Processar Pedido";
                    Success = false;
                    break;
                }
                // A failed chunk stops the loop too, keeping its status and the server's message.
                StatusCode = retorno.StatusCode;
                Success = retorno.Success;
                if (!Success)
                {
                    Msg = retorno.Message;
                    break;
                }
                // A successful reply with null Dados adds nothing, and the loop goes on.
                if (retorno.Dados != null)
                {
                    retorno.Dados.ForEach(x => LstResult.Add(x));
                }
            }
            // Dados is always a list here, never null, even when Success is false.
            return new APIResponse<List<LinhaPendentes>>() {Message=Msg, Dados=LstResult, Success=Success, StatusCode=StatusCode };
        }
        /// <summary>
        ///  GET -> api/Primavera/Documentosv4/Vendas/motivosEstorno
        /// </summary>
        /// <returns></returns>
        public APIResponse<Dictionary<string, string>> GetMotivosEstorno()
        {
            // Returns the dictionary from the motivosEstorno endpoint exactly as
            // WsService.GET_Geral delivers it.
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/Vendas/motivosEstorno");
            APIResponse<Dictionary<string, string>> Retorno = Servico.GET_Geral<Dictionary<string, string>>();
            return Retorno;
        }

        /// <summary>
        /// Posts the whole DadosFiltro object as the payload and returns WsService's response
        /// unchanged.
        /// </summary>
        public APIResponse<DeclaracaoRendimentos> GetDeclaracaoRendimentosAnual(DadosFiltro Dados)
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/DeclaracaoRendimentosAnual");
            var DadosRecebidos = Servico.POST_DadosV1<DeclaracaoRendimentos>(Dados);
            return DadosRecebidos;
        }

        public APIResponse<ModosPagamento> GravaModoPagamento(ModosPagamento Dados)
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/movimentos/gravaModoPagamento");
            var DadosRecebidos = Servico.POST_DadosV1<ModosPagamento>(Dados);
            return DadosRecebidos;
        }

        /// <summary>
        /// api/Primavera/Documentosv4/paises
        /// </summary>
        /// <returns></returns>
        public APIResponse<Dictionary<string, string>> GetPaises()
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/paises");
            APIResponse<Dictionary<string, string>> Retorno = Servico.GET_Geral<Dictionary<string, string>>();
            return Retorno;
        }

        /// <summary>
        /// tipoDoc is appended as the last path segment exactly as given, e.g. "RE" requests
        /// .../SeriesTesouraria/Lista/RE; no encoding is applied here.
        /// </summary>
        public APIResponse<List<Domain.SeriesDocs>> GetSeriesTesouraria(string tipoDoc)
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/SeriesTesouraria/Lista/" + tipoDoc);
            APIResponse<List<Domain.SeriesDocs>> Retorno = Servico.GET_Geral<List<Domain.SeriesDocs>>();
            return Retorno;
        }
        /// <summary>
        /// api/Primavera/Documentosv4/moeda/arredondamento
        /// </summary>
        /// <returns></returns>
        public APIResponse<int> GetCasasDecimaisArredondamento()
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/moeda/arredondamento");
            APIResponse<int> Retorno = Servico.GET_Geral<int>();
            return Retorno;
        }
        /// <summary>
        /// api/Primavera/Documentosv4/tiposDocumentoCC/listaTipos
        /// </summary>
        /// <returns></returns>
        public APIResponse<Dictionary<string, string>> GetTiposParaDocumentosContaCorrente()
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/tiposDocumentoCC/listaTipos");
            APIResponse<Dictionary<string, string>> Retorno = Servico.GET_Geral<Dictionary<string, string>>();
            return Retorno;
        }

        public APIResponse<TipoDocNatureza> GetTipoDocContaCorrente(string tipo)
        {
            // tipo becomes the last path segment as given, in the same way as in
            // GetSeriesTesouraria.
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/tiposDocumentoCC/getTipo/" + tipo);
            APIResponse<TipoDocNatureza> Retorno = Servico.GET_Geral<TipoDocNatureza>();
            return Retorno;
        }

        /// <summary>
        /// Posts the credential object and expects a string back in Dados.
        /// </summary>
        public APIResponse<string> SaveCredenciasComunicacaoSerie(Credenciais info)
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/credencial/comunicaoserie");
            var DadosRecebidos = Servico.POST_DadosV1<string>(info);
            return DadosRecebidos;
        }

        public APIResponse<List<SeriesDocs>> ComunicarSeries(List<DocSerie> lst)
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/comunicaoserie/gravar");
            var DadosRecebidos = Servico.POST_DadosV1<List<SeriesDocs>>(lst);
            return DadosRecebidos;
        }

        /// <summary>
        /// Both dates are sent as yyyyMMdd text in the extra parameter dictionary, so any time of
        /// day is dropped; the posted body is an anonymous object with one empty property and
        /// carries no filter data.
        /// </summary>
        public APIResponse<List<SeriesDocs>> GetComunicacaoSeries(DateTime datainicio, DateTime datafim)
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/comunicaoserie/lista");
            Dictionary<string, string> LstOtherParams = new Dictionary<string, string>();
            LstOtherParams.Add("datainicio", datainicio.ToString("yyyyMMdd"));
            LstOtherParams.Add("datafim", datafim.ToString("yyyyMMdd"));
            var body = new { body = "" };
            var DadosRecebidos = Servico.POST_DadosV1<List<SeriesDocs>>(body, LstOtherParams);
            return DadosRecebidos;
        }

        /// <summary>
        /// Posts the filter object as is and returns the requisitions list from WsService.
        /// </summary>
        public APIResponse<List<DocRequisicoes>> GetRequisicoes(DadosFiltro filtro)
        {
            var Servico = new WsService(DadosAcesso, "api/Primavera/Documentosv4/requisicoes/lista");
            
            var DadosRecebidos = Servico.POST_DadosV1<List<DocRequisicoes>>(filtro);
            return DadosRecebidos;
        }
    }
}
