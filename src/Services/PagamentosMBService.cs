/*
 * Turns MB payments into receipt candidates by matching each paid reference to an invoice that is
 * still open. One path reads IFTHENPAY payments for a date range, using the configuration loaded
 * in the constructor. The other reads IZIPay payments, using credentials from the access data
 * passed in. Both map references to document ids through ReferenciasDocService and fetch the
 * matching FA documents from the billing web service. They keep those with a pending amount that
 * are not cancelled, and build one DadosMB per matched payment with ModoPag set to MB.
 */
using Faturacao.API.V2;
using Faturacao.DBASE;
using Faturacao.DBASE.Models;
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.IFTHENPAY;
using Faturacao.ExternalServices.IZIPay;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.Services
{
    public class PagamentosMBService
    {
        private AcessoServico DadosAcesso { get; set; }
        private string CnnIdent { get; set; }
        /// <summary>
        /// Loaded once in the constructor; it supplies the API key, entity and subentity for the
        /// IFTHENPAY payment query.
        /// </summary>
        private IFTHENPAYConfig config { get; set; }

        public PagamentosMBService(AcessoServico dadosAcesso, string cnnIdent)
        {
            DadosAcesso = dadosAcesso;
            CnnIdent = cnnIdent;
            IFTHENPAYConfigAPI apiConfig = new IFTHENPAYConfigAPI(CnnIdent);
            config = apiConfig.Get();
        }

        /// <summary>
        /// Builds a quoted, comma-separated list in brackets, doubling single quotes and treating
        /// null items as empty. For example a and O'Neil give ('a', 'O''Neil'). A null or empty
        /// input gives ('').
        /// </summary>
        public static string BuildIn(IEnumerable<string> values)
        {
            if (values == null || values.Count() == 0)
                return "('')";

            string builder = "";
            foreach (var x in values)
                builder += ", '" + (x ?? "").Replace("'", "''") + "'";

            // Substring(2) drops the leading comma and space added before the first item.
            return "(" + builder.Substring(2) + ")";
        }

        public List<DadosMB> GetListaPagamentosParaRecibo(DateTime de, DateTime ate)
        {
            List<DadosMB> lstDadosMB = new List<DadosMB>();
            // Moves the end to 23:59:59 of the same day, so a time-less ate covers the whole of
            // that day.
            DateTime dDataAte = new DateTime(ate.Year, ate.Month, ate.Day, 23, 59, 59);
            List<PagamentosService.Pagamento> lstPag = PagamentosService.GetPagamentos(config.APIKEY, config.Enidade, config.Subentidade, de, dDataAte);
            // Payments that came back with an error message are dropped before matching.
            lstPag.RemoveAll(x => !string.IsNullOrEmpty(x.MensagemErro));
            if (lstPag.Any() == false)
                return lstDadosMB;

            foreach (var x in lstPag)
            {
                string sRef = x.Referencia;
                // Nine-character references are regrouped as three blocks of three, so 123456789
                // becomes 123 456 789. That spaced form is used both for the lookup and in the
                // result.
                if (sRef.Length == 9)
                {
                    string sRef1 = new string(sRef.Take(3).ToArray());
                    string sRef2 = new string(sRef.Skip(3).Take(3).ToArray());
                    string sRef3 = new string(sRef.Skip(6).Take(3).ToArray());
                    x.Referencia = string.Join(" ", sRef1, sRef2, sRef3);
                }
            }

            IEnumerable<string> listRef = lstPag.Select(x => x.Referencia);
            // separar referenncias pagas em Janeiro com referencias por pagar no antigo ano.  Primeiro vesrifica no Ano Atual Caso não encontre vai ao ano anterior
            ReferenciasDocService referencialService = new ReferenciasDocService();
            Dictionary<string, string> reLstCompleta = referencialService.GetDocumntosDasReferencias(listRef.ToList(), ate.Year);
            var referenciasEncontrtada = reLstCompleta.Keys.ToList();
            // The second lookup covers only references missing for ate.Year, so it fills gaps
            // without overwriting matches from that year.
            var referenciasNaoEncontradas = listRef.Except(referenciasEncontrtada);
            if (referenciasNaoEncontradas.Any())
            {
                var reLstAnterior = referencialService.GetDocumntosDasReferencias(referenciasNaoEncontradas.ToList(), ate.Year - 1);
                foreach (var item in reLstAnterior)
                {
                    reLstCompleta[item.Key] = item.Value;
                }
            }
            var listIdDoc = reLstCompleta.Values.ToList();

            // With no matched reference there is nothing to fetch, so an empty list is returned
            // before the web service is called.
            if (listIdDoc.Count == 0)
                return lstDadosMB; // nenhum doucmento relacioado on mb

            // Vai buscar o Documento fatuado à primavera
            WsFaturacaoDocumentosV2 WsServiceDoc = new WsFaturacaoDocumentosV2(this.DadosAcesso);
            // The history query asks for FA documents restricted to the matched ids, dated up to
            // the end of the current calendar year.
            var dataFim = new DateTime(DateTime.Now.Year, 12, 31);
            DadosFiltro dadosFiltro = new DadosFiltro(new List<string>(), new DateTime(2000, 01, 01), dataFim, true, new List<string> { "FA" }, listIdDoc, DadosFiltro.DataPesquisa.DataDoc);
            string msg = "";
            List<DocumentosHistorico> lstDocs = WsServiceDoc.GetDocumentosHistorico(ref msg, dadosFiltro);
            // A failed history call (no list, or none with an error text) is reported, not taken as
            // invoices already settled.
            if (lstDocs == null || (lstDocs.Count == 0 && !string.IsNullOrEmpty(msg)))
                throw new Exception(msg);
            // Only documents with a non-zero pending value that are not cancelled can still get a
            // receipt. Fully settled or cancelled ones are skipped without notice below.
            List<DocumentosHistorico> lstDocsPendenteDeLiquida = lstDocs.FindAll(x => x.ValorPendente != 0 && !x.Anulado);

            foreach (var x in lstPag)
            {
                var sRef = x.Referencia;
                // Payments whose reference has no document, or whose document is no longer
                // pending, produce no entry.
                if (reLstCompleta.ContainsKey(x.Referencia))
                {
                    var idoc = reLstCompleta[sRef];
                    var docEsta = lstDocsPendenteDeLiquida.FirstOrDefault(u => u.Iddoc == idoc);
                    if (docEsta != null)
                    {
                        var sCliente = docEsta.NomeEnt;
                        var sDocumento = docEsta.TipoDoc + " " + docEsta.NumDoc + "/" + docEsta.Serie;
                        var dValor = docEsta.ValorTotal;
                        var sDataPag = x.DtHrPagamento;
                        var dtDataDoc = docEsta.DataDoc;
                        var documentoPrimavera = new Documento(docEsta);
                        documentoPrimavera.ModoPag = "MB";
                        // Valor is the document total, not the paid amount, formatted with two
                        // decimals in the current culture.
                        DadosMB dadosMB = new DadosMB { Data = dtDataDoc, DataPagamento = sDataPag, Documento = sDocumento, Processo = sCliente, Referencia = sRef, IDDocumento = idoc, Valor = dValor.ToString("0.00"), NomeCliente = docEsta.NomeEnt, NIF = docEsta.NIF, DocumentoPrimavera = documentoPrimavera };
                        lstDadosMB.Add(dadosMB);
                    }
                }
            }

            return lstDadosMB;
        }

        public List<DadosMB> GetListaPagamentosIZIPayParaRecibo(DateTime de, DateTime ate, AcessoServico acesso)
        {
            List<DadosMB> lstDadosMB = new List<DadosMB>();
            // Credentials come from the acesso argument, while the document lookup below uses the
            // DadosAcesso given to the constructor.
            IZIPayAPIService.Autenticacao IZIAutenticacao = new IZIPayAPIService.Autenticacao(acesso.IZIappId, acesso.IZIappSecret);
            IZIPayAPIService iziService = new IZIPayAPIService(IZIAutenticacao);

            IZIPayAPIService.Pagamento pagamentosIZIPay = iziService.GetPagamentos();
            var lstPag = pagamentosIZIPay.result;
            if (lstPag.Count == 0)
                return lstDadosMB;

            // The lookup sends only the reference numbers; the IZIPay id is joined to them
            // afterwards in the key.
            List<string> listRef = lstPag.Select(x => x.referencia.Numero.ToString()).ToList();
            ReferenciasDocService referencialService = new ReferenciasDocService();

            var lstReferenciasGeradas = referencialService.GetDocumentosCompletosDasReferenciasIZIpay(listRef);
            Dictionary<string, string> dicReferenciaDoc = new Dictionary<string, string>();
            foreach (var item in lstReferenciasGeradas)
            {
                // Keys join the generated reference and the IZIPay id, as in 123456789#42. The
                // same number generated for different IZIPay ids then maps to separate documents,
                // and a repeated key keeps the last IDDoc.
                string chavePesquisa = item.ReferenciaGerada + "#" + item.IdIZIPay;
                dicReferenciaDoc[chavePesquisa] = item.IDDoc;
            }

            // Distinct avoids asking for the same document more than once.
            var listIdDoc = lstReferenciasGeradas.Select(x => x.IDDoc).Distinct().ToList();

            if (listIdDoc.Count == 0)
                return lstDadosMB; // nenhum doucmento relacioado on mb

            // Vai buscar o Documento fatuado à primavera
            WsFaturacaoDocumentosV2 WsServiceDoc = new WsFaturacaoDocumentosV2(this.DadosAcesso);
            var dataFim = new DateTime(DateTime.Now.Year, 12, 31);
            DadosFiltro dadosFiltro = new DadosFiltro(new List<string>(), new DateTime(2000, 01, 01), dataFim, true, new List<string> { "FA" }, listIdDoc, DadosFiltro.DataPesquisa.DataDoc);
            string msg = "";
            List<DocumentosHistorico> lstDocs = WsServiceDoc.GetDocumentosHistorico(ref msg, dadosFiltro);
            // As in the IFTHENPAY path, a failed history call throws with the service message
            // instead of being read as an empty result.
            if (lstDocs == null || (lstDocs.Count == 0 && !string.IsNullOrEmpty(msg)))
                throw new Exception(msg);
            List<DocumentosHistorico> lstDocsPendenteDeLiquida = lstDocs.FindAll(x => x.ValorPendente != 0 && !x.Anulado);
            

            foreach (IZIPayAPIService.DetalhePagamento pagamento in lstPag)
            {
                // Built in the same Numero#Id form as the dictionary keys, while Referencia in the
                // result shows only the number.
                var sRef = pagamento.referencia.Numero.ToString() + "#" + pagamento.referencia.Id;
                var sRefNumero = pagamento.referencia.Numero.ToString();
                if (dicReferenciaDoc.ContainsKey(sRef))
                {
                    var idoc = dicReferenciaDoc[sRef];
                    var docEsta = lstDocsPendenteDeLiquida.FirstOrDefault(u => u.Iddoc == idoc);
                    if (docEsta != null)
                    {
                        var sCliente = docEsta.NomeEnt;
                        var sDocumento = docEsta.TipoDoc + " " + docEsta.NumDoc + "/" + docEsta.Serie;
                        var dValor = docEsta.ValorTotal;
                        // The payment date comes from the IZIPay record rather than from the
                        // document.
                        var sDataPag = pagamento.data;
                        var dtDataDoc = docEsta.DataDoc;
                        var documentoPrimavera = new Documento(docEsta);
                        documentoPrimavera.ModoPag = "MB";
                        DadosMB dadosMB = new DadosMB { Data = dtDataDoc, DataPagamento = sDataPag, Documento = sDocumento, Processo = sCliente, Referencia = sRefNumero, IDDocumento = idoc, Valor = dValor.ToString("0.00"), NomeCliente = docEsta.NomeEnt, NIF = docEsta.NIF, DocumentoPrimavera = documentoPrimavera };
                        lstDadosMB.Add(dadosMB);
                    }
                }
            }

            return lstDadosMB;

        }
    }
}
