/*
 * Carries out IDocumentosV3 document operations by calling FaturacaoAPI endpoints through
 * WsService, each request built from the access data given to the constructor. The settlement-line
 * lookups turn string ids into positive longs, POST them and convert each returned SIGE line to
 * LinhasLiquidacao, reporting the service message through their ref parameter;
 * GetLiquidacoesDocumento chains the by-document lookup with a receipt lookup on
 * DocumentosServiceV2 and groups lines under their receipts. Saving a payment mode and reading
 * document types wrap results in APIResponse, copying the service message, details and status code
 * when no data comes back, and series lookup is delegated to DocumentosServiceV2.
 */
using Faturacao.DBASE.Models.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class DocumentosServiceV3 : IDocumentosV3
    {
        /// <summary>
        /// Access data shared by every WsService request and every DocumentosServiceV2 helper this
        /// class creates.
        /// </summary>
        private AcessoServico _dadosAcesso;

        public DocumentosServiceV3(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// A null LstIdsRecibo is passed on as a null request body, while a non-null list is
        /// filtered to positive ids and, if none remain, returns an empty list without calling the
        /// service; for example ids that TryLong turns into 12 and 0 send only 12.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, List<string>LstIdsRecibo)
        {
            Msg = "";
            List<LinhasLiquidacao> res = new List<LinhasLiquidacao>();

            List<long> lstids = null;
            if (LstIdsRecibo != null)
            {
                lstids = new List<long>();
                long id;
                foreach (string sid in LstIdsRecibo)
                {
                    id = sid.TryLong();
                    if (id > 0)
                    {
                        lstids.Add(id);
                    }
                }

                if (lstids.Count == 0)
                {
                    return res;
                }
            }
            
            // Endpoint returning settlement lines by receipt id.
            WsService req = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDetalhesRecibo");

            APIResponse<SIGEResponse<List<LinhasLiquidacao.SIGE>>> resp = req.POST_DadosV2<SIGEResponse<List<LinhasLiquidacao.SIGE>>>(lstids);
           
            // Msg carries the service message on success as well as on failure, so callers see it
            // even when lines come back.
            Msg = resp.Message;

            // No payload yields an empty list, leaving Msg as the only sign of why.
            if (resp.Dados == null || resp.Dados.Value == null)
            {
                return res;
            }
            
            foreach (LinhasLiquidacao.SIGE lsige in resp.Dados.Value)
            {
                res.Add(lsige.ToLinhasLiquidacao());
            }

            return res;
        }

        /// <summary>
        /// Same conversion as GetLinhasLiquidacoes but by document id, and a null or empty list
        /// returns before any request is sent.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            Msg = "";
            List<LinhasLiquidacao> res = new List<LinhasLiquidacao>();

            if (LstIdsDocs == null || LstIdsDocs.Count == 0)
            {
                return res;
            }

            List<long> lstids = new List<long>();
            long id;
            foreach (string sid in LstIdsDocs)
            {
                id = sid.TryLong();
                if (id > 0)
                {
                    lstids.Add(id);
                }
            }

            if (lstids.Count == 0)
            {
                return res;
            }

            WsService req = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetDetalhesReciboByDocumento");

            APIResponse<SIGEResponse<List<LinhasLiquidacao.SIGE>>> resp = req.POST_DadosV2<SIGEResponse<List<LinhasLiquidacao.SIGE>>>(lstids);

            Msg = resp.Message;

            if (resp.Dados == null || resp.Dados.Value == null)
            {
                return res;
            }

            foreach (LinhasLiquidacao.SIGE lsige in resp.Dados.Value)
            {
                res.Add(lsige.ToLinhasLiquidacao());
            }

            return res;
        }

        /// <summary>
        /// Fetches the settlement lines of the given documents, groups them by receipt id, fetches
        /// those receipts through DocumentosServiceV2 and pairs each receipt with its lines. For
        /// example lines L1 and L2 of receipt R1 and L3 of R2 give one DocumentoRecibo for R1 with
        /// L1 and L2 and one for R2 with L3. Msg holds only the message of the line lookup.
        /// </summary>
        public List<DocumentoRecibo> GetLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            Msg = "";
            List<DocumentoRecibo> res = new List<DocumentoRecibo>();

            if (LstIdsDocs == null || LstIdsDocs.Count == 0)
            {
                return res;
            }
            
            List<LinhasLiquidacao> lstlinhas = GetLinhasLiquidacoesDocumento(ref Msg, LstIdsDocs);
            if (lstlinhas.Count == 0)
            {
                return res;
            }

            Dictionary<string, List<LinhasLiquidacao>> dicLinhasRecibo = new Dictionary<string, List<LinhasLiquidacao>>();
            foreach (LinhasLiquidacao l in lstlinhas)
            {
                if (!dicLinhasRecibo.ContainsKey(l.IdRecibo))
                {
                    dicLinhasRecibo.Add(l.IdRecibo, new List<LinhasLiquidacao>());
                }

                dicLinhasRecibo[l.IdRecibo].Add(l);
            }

            // Holds the same receipt ids as the dictionary keys, each once.
            List<string> lstrecibos = lstlinhas.Select(x => x.IdRecibo).Distinct().ToList();
            DocumentosServiceV2 auxService = new DocumentosServiceV2(this._dadosAcesso);
            List<Domain.Liquidacao> lstrecibossige = auxService.GetLiquidacoesIds(lstrecibos);

            // The result follows the receipts returned by DocumentosServiceV2: a receipt missing
            // from that reply is left out, and one with no grouped lines gets an empty list.
            foreach(Domain.Liquidacao l in lstrecibossige)
            {
                List<LinhasLiquidacao> ls = new List<LinhasLiquidacao>();
                if (dicLinhasRecibo.ContainsKey(l.IdRecibo))
                {
                    ls = dicLinhasRecibo[l.IdRecibo];
                }
                res.Add(new DocumentoRecibo(l, ls));
            }

            return res;
        }

        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(List<string> LstIdsDocs, out string Msg)
        {
            Msg = "";
            List<EstadoDocumento> lstIds = new List<EstadoDocumento>();

            return lstIds;
        }

        public bool VerificarSeEstaAProcessarDocumentosVenda(ref string Msg)
        {
            Msg = "";

            return false;
        }

        public Domain.APIResponse<Domain.TipoDocNatureza> GravaTipoDocContaCorrente(Domain.TipoDocNatureza Dados)
        {
            Domain.APIResponse<Domain.TipoDocNatureza> ret = new Domain.APIResponse<Domain.TipoDocNatureza>(Dados, true, "", "", System.Net.HttpStatusCode.OK);
            return ret;
        }

        public Domain.APIResponse<List<Domain.LinhaPendentes>> GetLinhasForamTranformadas(List<string> LstIdsDoc)
        {
            return new Domain.APIResponse<List<Domain.LinhaPendentes>>();
        }
        
        public Domain.APIResponse<Dictionary<string, string>> GetMotivosEstorno()
        {
            return new Domain.APIResponse<Dictionary<string, string>>();
        }

        public Domain.APIResponse<Domain.DeclaracaoRendimentos> GetDeclaracaoRendimentosAnual(Domain.DadosFiltro Dados)
        {
            Domain.APIResponse<Domain.DeclaracaoRendimentos> ret = new Domain.APIResponse<Domain.DeclaracaoRendimentos>();

            return ret;
        }

        /// <summary>
        /// Saves a payment mode through SaveModoPagamento and returns the caller's object carrying
        /// the id assigned by the service.
        /// </summary>
        public Domain.APIResponse<Domain.ModosPagamento> GravaModoPagamento(Domain.ModosPagamento Dados)
        {
            Domain.APIResponse<Domain.ModosPagamento> ret = new Domain.APIResponse<Domain.ModosPagamento>();

            
            WsService req = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/SaveModoPagamento");

            // ToSige is always given the Outro payment type here, whatever Dados holds.
            Domain.ModosPagamento.SIGE paySige = Dados.ToSige(Domain.ModosPagamento.SIGE.ModoPagamentoTipos.Outro);
            
            APIResponse<SIGEResponse<long>> resp = req.POST_DadosV2<SIGEResponse<long>>(paySige);
            if(resp.Dados != null)
            {
                long idi = resp.Dados.Value;
            }
            else
            {
                // With no payload the failure carries the service message, details and status code
                // and no data.
                ret.SetValores(null, false, resp.Message, resp.Details, resp.StatusCode);
                return ret;
            }

            // Dados is changed in place: its IdExterno becomes the returned id as text, so the
            // caller's instance sees it too.
            Dados.IdExterno = resp.Dados.Value.ToString();

            ret.SetValores(Dados, true, "", "", resp.StatusCode);
            
            return ret;
        }

        public Domain.APIResponse<Dictionary<string, string>> GetPaises()
        {
            return new Domain.APIResponse<Dictionary<string, string>>();
        }

        /// <summary>
        /// Asks DocumentosServiceV2 for the series of the single given type and converts each one
        /// using its Id as text; the response is marked successful with the helper's message
        /// whatever that message says.
        /// </summary>
        public Domain.APIResponse<List<Domain.SeriesDocs>> GetSeriesTesouraria(string tipoDoc)
        {
            DocumentosServiceV2 auxService = new DocumentosServiceV2(this._dadosAcesso);
            List<SeriesDocs> lstseriesimples = new List<SeriesDocs>();
            
            string msgList;
            List<SeriesDocs.SIGEsimplificado> lstSeriesDoc = auxService.GetSeries(out msgList, new List<string>{ tipoDoc });

            foreach (SeriesDocs.SIGEsimplificado s in lstSeriesDoc)
            {
                lstseriesimples.Add(s.ToSerieDocs(s.Id.ToString()));
            }

            return new Domain.APIResponse<List<SeriesDocs>>() { Dados = lstseriesimples, Message = msgList, Success = true};
        }

        public Domain.APIResponse<int> GetCasasDecimaisArredondamento()
        {
            Domain.APIResponse<int> ret = new Domain.APIResponse<int>();

            return ret;
        }

        /// <summary>
        /// Lists the document types as a code-to-name dictionary.
        /// </summary>
        public Domain.APIResponse<Dictionary<string, string>>GetTiposParaDocumentosContaCorrente()
        {
            Domain.APIResponse<Dictionary<string, string>> ret = new Domain.APIResponse<Dictionary<string, string>>();
            
            WsService reqTpDocs = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetTiposDocumento");

            APIResponse<SIGEResponse<List<Domain.TipoDocNatureza.SIGE>>> resTpDocs = reqTpDocs.GET_GeralV2<SIGEResponse<List<Domain.TipoDocNatureza.SIGE>>>();
            if (resTpDocs.Dados == null || resTpDocs.Dados.Value == null)
            {
                ret.SetValores(null, false, resTpDocs.Message, resTpDocs.Details, resTpDocs.StatusCode);
                return ret;
            }

            // Success data is set to an empty dictionary before the loop, since the loop writes
            // through ret.Dados; the indexer lets a repeated code keep the last name, so types
            // with code A named X then Y leave A mapped to Y.
            ret.SetValores(new Dictionary<string, string>(), true, resTpDocs.Message, resTpDocs.Details, resTpDocs.StatusCode);

            foreach (Domain.TipoDocNatureza.SIGE tpFat in resTpDocs.Dados.Value)
            {
                ret.Dados[tpFat.Codigo] = tpFat.Nome;
            }

            return ret;
        }

        /// <summary>
        /// Fetches the full type list and picks the entry whose Codigo equals tipo by ordinal,
        /// case-sensitive comparison; if several match, the first one is used.
        /// </summary>
        public Domain.APIResponse<Domain.TipoDocNatureza> GetTipoDocContaCorrente(string tipo)
        {
            Domain.APIResponse<Domain.TipoDocNatureza> ret = new Domain.APIResponse<Domain.TipoDocNatureza>();

            WsService reqTpDocs = new WsService(_dadosAcesso, "FaturacaoAPI/Documentos/GetTiposDocumento");

            APIResponse<SIGEResponse<List<Domain.TipoDocNatureza.SIGE>>> resTpDocs = reqTpDocs.GET_GeralV2<SIGEResponse<List<Domain.TipoDocNatureza.SIGE>>>();
            if (resTpDocs.Dados == null || resTpDocs.Dados.Value == null)
            {
                ret.SetValores(null, false, resTpDocs.Message, resTpDocs.Details, resTpDocs.StatusCode);
                return ret;
            }


            List<Domain.TipoDocNatureza.SIGE> lstsige = resTpDocs.Dados.Value.FindAll(x => x.Codigo == tipo);
            if (lstsige.Count == 0)
            {
                // An unknown code is reported as a BadRequest failure with a fixed message rather
                // than the service's own.
                ret.SetValores(null, false, "Tipo de documento não encontrado", "", HttpStatusCode.BadRequest);
                return ret;
            }

            ret.SetValores(lstsige.First().ToTipoDocNatureza(), true, resTpDocs.Message, resTpDocs.Details, resTpDocs.StatusCode);

            return ret;
        }

        public Domain.APIResponse<string> SaveCredenciasComunicacaoSerie(Domain.Credenciais info)
        {
            Domain.APIResponse<string> ret = new Domain.APIResponse<string>();
            
            return ret;
        }

        public Domain.APIResponse<List<Domain.SeriesDocs>> ComunicarSeries(List<Domain.DocSerie> lst)
        {
            return new Domain.APIResponse<List<SeriesDocs>>();
        }

        public Domain.APIResponse<List<Domain.SeriesDocs>> GetComunicacaoSeries(DateTime datainicio, DateTime datafim)
        {
            Domain.APIResponse<List<Domain.SeriesDocs>> ret = new Domain.APIResponse<List<Domain.SeriesDocs>>();

            return ret;
        }

        public Domain.APIResponse<List<Domain.DocRequisicoes>> GetRequisicoes(Domain.DadosFiltro filtro)
        {
            return new Domain.APIResponse<List<Domain.DocRequisicoes>>();
        }
    }
}
