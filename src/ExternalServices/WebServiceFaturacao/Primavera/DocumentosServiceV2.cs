/*
 * Wraps the remote document web service behind IDocumentosV2. Each public method builds a
 * RestSharp request against DadosAcesso.WsUrl, signs it with HTTP Basic using the NIF and secret,
 * and unwraps a ServerRequest envelope into data plus a message. Caller document types are swapped
 * for configured server codes before sending and restored afterwards. Printing picks a route from
 * the document type, the Mozambique NIF and the IFTHENPAY or IZI settings, and can attach MB
 * references read from the local database. A static pending-amount cache is filled by
 * ValorPendente and dropped by the receipt, cancellation and reversal calls.
 */
using ServiceStack.OrmLite;
using Faturacao.ExternalServices.Domain;
using IFTHENPAY;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using RestSharp;
using RestSharp.Authenticators;
using System.IO;
using Faturacao.Services;
using System;
using Faturacao.DBASE;
using System.Linq;
using System.Data;
using Faturacao.API.V2;
using Faturacao.DBASE.Models;
using static Faturacao.Helpers.Utils;
using Faturacao.DBASE.Models.Documentos;
using Faturacao.DBASE.Services.Documentos;
using Faturacao.DBASE.Services.Agendas;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Primavera
{
    public class DocumentosServiceV2 : IDocumentosV2
    {
        /// <summary>
        /// Connection settings for one client. WsUrl is the base address of every request, and Nif
        /// and Secret are the Basic credentials. TipoDocs, TipoDocsCC and
        /// GetTipoDocumentoPeloCodigo drive the mapping between caller document types and server
        /// codes.
        /// </summary>
        private AcessoServico DadosAcesso;
        /// <summary>
        /// Static cache of pending amounts keyed by document id, case-insensitive. It is shared by
        /// every instance of this class and used under LockValorPendente. Any operation that changes
        /// balances (receipts, cancellations, reversals) sets it to null so the next ValorPendente
        /// call reloads from the server.
        /// </summary>
        private static Dictionary<string, ValorPendente> DicIdDocValorPendente;
        /// <summary>
        /// Guards DicIdDocValorPendente. Each lock statement in this class covers only the single
        /// if statement that follows it, so every network call runs outside the lock.
        /// </summary>
        private static readonly object LockValorPendente = new object();


        /// <summary>
        /// Plain string equality against FaturacaoService.NIFMocambique. A true result sends
        /// printing through the imprimir POST route and reference creation through
        /// GeraReferenciaMZ.
        /// </summary>
        private bool ISMZ(string nif)
        {
            //preencher quanto tiver esse nif ficar este validado
            return nif == FaturacaoService.NIFMocambique;
        }
        /// <summary>
        /// Only stores the settings. They are validated later, inside the methods, through
        /// TemDadosAcesso.
        /// </summary>
        public DocumentosServiceV2(AcessoServico DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }

        /// <summary>
        /// Overload that prints from the Documento's IDdoc and TipoDocumento. All routing happens
        /// in the string overload.
        /// </summary>
        public byte[] ImprimirDocumentos(Documento Doc, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            return this.ImprimirDocumentos(Doc.IDdoc, Doc.TipoDocumento, A5, ComLogotipo, IBAN, cnnIdent, IdVia, taxaEuroMetical, ref Msg);
        }

        /// <summary>
        /// Returns the PDF bytes for one document, or null with the reason in Msg. Routing goes in
        /// this order: receipt types go to ImprimirRecibo, fatura-recibo types to FaturaRecibo/,
        /// current-account types to Pendentes/, and anything else to the plain id route. That last
        /// route can be replaced by the Mozambique POST or by an ifthenpay route that carries the
        /// entity and reference.
        /// </summary>
        public byte[] ImprimirDocumentos(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            // With dedicated IBANs on, the per-document IBAN from the local lookup replaces the
            // caller's IBAN. It is then used in both the header and the Mozambique print body.
            // When the document has no entry, the caller's value is kept.
            if (DadosAcesso.UtilizaIBANdedicado)
            {
                var serv = new FaturacaoService();
                var dic = serv.GetDicIdDocumento_IBANDedicado(this.DadosAcesso, new List<string> { idDocumento });
                if (dic.ContainsKey(idDocumento))
                {
                    IBAN = dic[idDocumento];
                }
            }


            // Types that print through the Pendentes route: the RGC and FAC movement descriptions,
            // the literal codes RAD and VEC, and every document configured in TipoDocsCC.
            List<string> LSTtipoDocsEmbaixoIFTHENPAY = new List<string>()
            {
                GetEnumDescription(TipoDocumento.MovCreditoContaCorrenteRGC),
                GetEnumDescription(TipoDocumento.MovDebitoContaCorrenteFac),
                "RAD",
                "VEC"
            };
            // A null or empty TipoDocsCC leaves only the four fixed entries.
            if (DadosAcesso.TipoDocsCC != null && DadosAcesso.TipoDocsCC.Count > 0)
            {
                var LstconfigDocsCC = DadosAcesso.TipoDocsCC.Select(x => x.Documento).ToList();
                LSTtipoDocsEmbaixoIFTHENPAY.AddRange(LstconfigDocsCC);
            }

            // The four receipt-like types skip the routing below. ImprimirRecibo takes no IBAN and
            // reports no message, so Msg stays empty when it returns null.
            string[] Recibos = { GetEnumDescription(TipoDocumento.Recibo), GetEnumDescription(TipoDocumento.AutoLiquidacao)
                                , GetEnumDescription(TipoDocumento.PagamentoAClientes), GetEnumDescription(TipoDocumento.RecebimentoClientes2) };
            //Se for recibo imprimir pela forma antiga.
            if (Recibos.Contains(tipoDocumento))
            {
                return this.ImprimirRecibo(idDocumento, A5, ComLogotipo, IdVia);
            }

            // A new RestClient is built per call, here as in every other method of the class.
            RestClient client = new RestClient(DadosAcesso.WsUrl);
            //aqui so os docs definidos no cfg
            string uri = "api/Primavera/Documentosv2/";

            // Ato carries A5 as 0 or 1, both for the query string and for the Mozambique body.
            int Ato = 0;
            if (A5)
                Ato = 1;
            var headers = new Dictionary<string, string> { {"Via", IdVia.ToString()}, { "A5", Ato.ToString() },
                { "ComLogotipo", ComLogotipo.ToString() }, {"IBAN", IBAN }};

            string referencia = "";
            string Enidade = "";
            bool Autoliquidacao = false;
            // configTP is the TipoDocs entry whose code equals the caller's type. Its TipoIdent
            // lets a custom code print as a fatura-recibo.
            var configTP = DadosAcesso.TipoDocs.Find(x => x.CodTipoDoc == tipoDocumento);
            bool tipoIdentFaturaRecibo = false;
            if (configTP != null && configTP.TipoIdent == TipoDoc.FaturaRecibo)
                tipoIdentFaturaRecibo = true;

            // Example: a document with id 123 whose type matches the FaturaRecibo description, or
            // whose configured TipoIdent is FaturaRecibo, gets
            // api/Primavera/Documentosv2/FaturaRecibo/123/.
            if (tipoDocumento == GetEnumDescription(TipoDocumento.FaturaRecibo) || tipoIdentFaturaRecibo)
            {

                uri += "FaturaRecibo/" + idDocumento + "/";
            }
            else if (LSTtipoDocsEmbaixoIFTHENPAY.Contains(tipoDocumento))
            {
                // Further down, Autoliquidacao only decides that the process number comes from
                // GetNumeroProcessoAlunoDocsCC rather than from the sales lookup.
                uri += "Pendentes/" + idDocumento + "/";
                Autoliquidacao = true; //Atenção Não é Autoliquidação // mas com o já esta a imprimir sem cliente acaba em cima 
            }
            else
            {
                // The IFTHENPAY settings are read from connIdent before the branch. The lookup
                // therefore also runs when the Mozambique path is taken and its result is not
                // used.
                var ISmz = ISMZ(DadosAcesso.Nif);
                IFTHENPAYConfigAPI Ifthenpay = new IFTHENPAYConfigAPI(connIdent);
                var configIFT = Ifthenpay.Get();
                uri += idDocumento + "/";


                // Mozambique path. The document is printed by POSTing a ConfigPrintHelper to the
                // imprimir/ route and the method returns from inside this block, so the GET built
                // further down is never reached from here.
                if (ISmz)
                {
                    #region ReferenciaMBContinente
                    ReferenciasDocService ReferenciasServices = new ReferenciasDocService();
                    // The reference data comes from the local database. When there is none, refe
                    // stays empty and both amounts stay 0.
                    var Ref = ReferenciasServices.DaInfoReferenciaMBDoDocumento(idDocumento);

                    uri = "api/Primavera/Documentosv2/imprimir/";
                    decimal valorReferencia = 0;
                    decimal valorReferenciaAuxUm = 0;
                    string refe = "";
                    if (Ref != null)
                    {
                        // valor1 takes the total of the generated reference and valor2 the AuxUm
                        // total. A null total counts as 0.
                        refe = Ref.ReferenciaGerada;
                        if (Ref.ValorTotalReferenciaGerada != null)
                            valorReferencia = Ref.ValorTotalReferenciaGerada.Value;
                        if (Ref.ValorTotalReferenciaGeradaAuxUm != null)
                            valorReferenciaAuxUm = Ref.ValorTotalReferenciaGeradaAuxUm.Value;
                    }

                    bool ISNotaPagemanto = false;
                    DocumentosVendaService DocServ = new DocumentosVendaService();
                    // The local sales record is read only for its NotaPagamento flag. A missing
                    // record leaves the flag false.
                    var docini = DocServ.GetDocumento(idDocumento);
                    if (docini != null)
                        ISNotaPagemanto = docini.NotaPagamento;
                    // A document flagged NotaPagamento prints without a reference, but its amounts
                    // are still sent in valor1 and valor2.
                    if (ISNotaPagemanto)
                        refe = "";

                    // The explicit double-to-decimal conversion of taxaEuroMetical throws
                    // OverflowException for NaN, infinity, or values outside the range of decimal.
                    var imPrint = new ConfigPrintHelper()
                    {
                        A5 = Ato == 1,
                        cambioeurometical = (decimal)taxaEuroMetical,
                        ComLogotipo = ComLogotipo,
                        IBAN = IBAN,
                        IDDoc = idDocumento,
                        referencia1 = refe,
                        referencia2 = "",
                        valor1 = valorReferencia,
                        valor2 = valorReferenciaAuxUm,
                        Via = IdVia
                    };
                    // Post returns null on any non-200 status. That case and a reply without Dados
                    // both produce the generic message.
                    var responsePrint = Post<ConfigPrintHelper>(imPrint, headers, uri);
                    if (responsePrint == null || responsePrint.Dados == null)
                    {
                        Msg = "Erro ao Processar Pedido";
                        return null;
                    }
                    return responsePrint.Dados.ToArray();
                    #endregion

                }
                else if (configIFT != null && configIFT.Ativo)
                {
                    if (tipoDocumento == "FA")
                    {
                        var agendaService = new AgendaService();
                        // The responsible person comes from the agenda data. With no person, or a
                        // person with an empty NIF, the mandate stays null and the reference route
                        // is tried.
                        var Responsavel =  agendaService.GeResponsavelDoDocumento(idDocumento);
                        Mandatos mandato = null;
                        if (Responsavel != null && !string.IsNullOrEmpty(Responsavel.Nif))
                        {
                            var Mondatoserv = new MandatosCliente(connIdent);
                            mandato =  Mondatoserv.GetNIFAtivo(Responsavel.Nif);
                        }
                        if (mandato == null)
                        {
                            ReferenciasDocService ReferenciasServices = new ReferenciasDocService();
                            // With no stored MB reference the URI keeps the plain id route set
                            // above, so the document prints without payment data.
                            referencia =  ReferenciasServices.DaReferenciaMBDoDocumento(idDocumento);
                            if (!string.IsNullOrEmpty(referencia))
                            {
                                // Example: id 77, entity E and reference R give
                                // api/Primavera/Documentosv2/ifthenpay/77/E/R, with no trailing
                                // slash.
                                uri = "api/Primavera/Documentosv2/ifthenpay/" + idDocumento + "/" + configIFT.Enidade + "/" + referencia;
                            }
                            Enidade = configIFT.Enidade;
                        }
                    }
                }
                else if (DadosAcesso.IZIativo && !string.IsNullOrEmpty(DadosAcesso.IZIappId))
                {
                    ReferenciasDocService ReferenciasServices = new ReferenciasDocService();
                    referencia =  ReferenciasServices.DaReferenciaMBDoDocumento(idDocumento);
                    Enidade = DadosAcesso.IZIentidade;
                    if (!string.IsNullOrEmpty(referencia))
                    {
                        uri = "api/Primavera/Documentosv2/ifthenpay/" + idDocumento + "/" + Enidade + "/" + referencia;
                    }
                }
            }


            // Via and A5 are added as parameters, which RestSharp puts in the query string for a
            // GET. ComLogotipo and IBAN travel as headers.
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.AddParameter("Via", IdVia);
            request.AddParameter("A5", Ato);
            request.AddHeader("ComLogotipo", ComLogotipo.ToString());
            request.AddHeader("IBAN", IBAN);

            // With MostraNumProcDocs on, a NumProcesso header is added only when the lookup
            // returns a non-empty number.
            if (DadosAcesso.MostraNumProcDocs)
            {
                var servico = new FaturacaoService();
                string numero;
                if (Autoliquidacao)
                {
                    numero = servico.GetNumeroProcessoAlunoDocsCC(idDocumento);
                }
                else
                    numero = servico.GetNumeroProcessoAlunoVendas(idDocumento);
                if (!string.IsNullOrEmpty(numero))
                    request.AddHeader("NumProcesso", numero);
            }

            request.RequestFormat = RestSharp.DataFormat.Json;
            // The credentials are set on the client right before executing, as in every request of
            // this class.
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            // The body is read as ServerRequest<List<byte>>, so the PDF arrives as a JSON list of
            // byte values and is turned into an array below.
            var response =  client.Execute<ServerRequest<List<byte>>>(request);
            // A non-200 status gives the HTTP status description. A 200 with an unreadable body
            // gives the generic message. Otherwise Msg is the server's message, even when Dados is
            // null and the method returns null.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
            }
            else if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
            }
            else
            {
                Msg = response.Data.Message;
                if (response.Data.Dados != null)
                    return response.Data.Dados.ToArray();
            }

            return null;
        }

        /// <summary>
        /// POST helper for the Mozambique print. It serializes o with default Newtonsoft settings
        /// into the body and returns the envelope. It returns null on any non-200 status, and also
        /// when a 200 body cannot be read into ServerRequest.
        /// </summary>
        private ServerRequest<List<byte>> Post<K>(K o, Dictionary<string, string> headers, string uri)
        {
            RestClient client = new RestClient(DadosAcesso.WsUrl);
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(o);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response =  client.Execute<ServerRequest<List<byte>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }

            return response.Data;
        }

        /// <summary>
        /// Overload that prints a Recibos by its Id.
        /// </summary>
        public byte[] ImprimirRecibo(Domain.Recibos Rec, bool A5, bool ComLogotipo, int IdVia = 1)
        {
            return ImprimirRecibo(Rec.Id, A5, ComLogotipo, IdVia);
        }

        /// <summary>
        /// Fetches a receipt PDF from Recibos/{id}, with Via and A5 as query values and ComLogotipo
        /// as a header. Every failure, including missing access data, returns null with no message.
        /// IdVia defaults to 1.
        /// </summary>
        public byte[] ImprimirRecibo(string idDoc, bool A5, bool ComLogotipo, int IdVia = 1)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                return null;
            }

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Recibos/" + idDoc;
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            int Ato = 0;
            if (A5)
                Ato = 1;
            request.AddParameter("Via", IdVia);
            request.AddParameter("A5", Ato);
            request.AddHeader("ComLogotipo", ComLogotipo.ToString());
            if (DadosAcesso.MostraNumProcDocs)
            {
                var servico = new FaturacaoService();
                // Receipts use their own process-number lookup, GetNumeroProcessoAlunoRecibos. An
                // empty result adds no header.
                var numero =  servico.GetNumeroProcessoAlunoRecibos(idDoc);
                if (!string.IsNullOrEmpty(numero))
                    request.AddHeader("NumProcesso", numero);
            }

            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response =  client.Execute<ServerRequest<List<byte>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                var error = response.StatusDescription;
            }
            else if (response.Data == null)
            {
            }
            else
            {
                if (response.Data.Dados != null)
                    return response.Data.Dados.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Creates a sales document. Doc.TipoDocumento is temporarily replaced by the service code
        /// for the send and restored once the reply is in, whatever it is.
        /// After success, a payment reference is generated for FAC, FAP and invoice types.
        /// </summary>
        public APIResponse<Documento> CriaDocumento(Documento Doc, string conIdent, string utilizador)
        {
            // objRes starts as a failure. Only the path that passes every server check below sets
            // Success to true.
            var objRes = new APIResponse<Documento>() { Success = false };

            if (!TemDadosAcesso(this.DadosAcesso))
            {
                objRes.Message = "Sem dados de acesso";
                return objRes;
            }

            // FAC and FAP are literal codes. They are compared later with the mapped code
            // tipocodigo, not with the caller's type.
            var tipodocdeconfig = "FAC";
            var tipodocdeconfigFAP = "FAP";

            // tipoDocReal keeps the caller's type so it can be written back to Doc and to the
            // returned document.
            string tipoDocReal = Doc.TipoDocumento;
            string tipoAUL = GetEnumDescription(TipoDocumento.AutoLiquidacao);
            string tipoFatura = GetEnumDescription(TipoDocumento.Fatura);

            // An unknown type returns before anything on Doc has been changed.
            string tipocodigo = DadosAcesso.GetTipoDocumentoPeloCodigo(Doc.TipoDocumento);
            if (string.IsNullOrWhiteSpace(tipocodigo))
            {
                objRes.Message = "Erro ao Processar Pedido. Tipo de documento inválido";
                return objRes;
            }
            // The configured code is what is sent to the server. The caller's type is written back
            // onto Doc once the reply is in, and onto the result after a successful reply.
            Doc.TipoDocumento = tipocodigo;
            // configTP is looked up by the mapped code. Example: when the caller's type maps to a
            // code whose TipoIdent is FaturaAdiantamento, the route ends in /FA; with FaturaRecibo
            // it ends in /FR; otherwise it ends in the caller's own type.
            var configTP = DadosAcesso.TipoDocs.Find(x => x.CodTipoDoc == Doc.TipoDocumento);
            var tipoFatura2 = tipoDocReal;
            if (configTP != null && configTP.TipoIdent == TipoDoc.FaturaAdiantamento)
                tipoFatura2 = "FA";
            else if (configTP != null && configTP.TipoIdent == TipoDoc.FaturaRecibo)
                tipoFatura2 = "FR";

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/" + tipoFatura2;
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            // The tipoaul header carries the configured code of the auto-liquidation type. Without
            // a mapping it holds whatever GetTipoDocumentoPeloCodigo returns.
            var tipocodigoAUL = DadosAcesso.GetTipoDocumentoPeloCodigo(tipoAUL);
            string tipopreencheefatura = GetEnumDescription(TipoDocumento.FaturaRecibo);


            request.AddHeader("tipoaul", tipocodigoAUL);
            request.AddHeader("utilizador", utilizador);
            request.RequestFormat = RestSharp.DataFormat.Json;
            // Dates are written in the Microsoft date form, as in CriaPendente,
            // CriaDocumentoTesouraria, RecuperaAUL_FaturaRecibo and AnularRecibo.
            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, settings);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            // The client timeout is 5 minutes, which is 300000 milliseconds.
            client.Timeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
            
            var response = client.Execute<ServerRequest<Documento>>(request);
            // The restore happens right after Execute and before any status check, so every return
            // below leaves Doc with its original type.
            Doc.TipoDocumento = tipoDocReal;
            objRes.StatusCode = response.StatusCode;
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                objRes.Message = response.StatusDescription + " (" + response.ErrorMessage + ")";
                // RestSharp reports status 0 when no response arrived, for example on a timeout or
                // a connection failure. That case is passed to the caller as 408 RequestTimeout.
                if (response.StatusCode == 0)
                {
                    objRes.StatusCode = HttpStatusCode.RequestTimeout;

                }

                return objRes;
            }
            if (response.Data == null)
            {
                objRes.Message = "Erro ao Processar Pedido";
                return objRes;
            }
            // A 200 whose envelope has Success false, or has no document, is still a failure and
            // carries the server's message.
            if (!response.Data.Success || response.Data.Dados == null)
            {
                objRes.Message = response.Data.Message;
                return objRes;
            }

            if (response.Data.Dados != null)
            {

                // The server returns the mapped code. The caller's type is put back on the result
                // so the caller sees the type it sent.
                response.Data.Dados.TipoDocumento = tipoDocReal;
                // For the FaturaRecibo description, the liquidation document returned with it is
                // also relabeled with the caller-side AUL description.
                if (tipoDocReal == tipopreencheefatura)
                {
                    response.Data.Dados.DocLiquidacao.TipoDocumento = tipoAUL;
                }
            }

            Doc.TipoDocumento = tipoDocReal;


            objRes.Message = response.Data.Message;
            objRes.Dados = response.Data.Dados;
            objRes.Success = true;


            // References are generated only when the mapped code is FAC, FAP or the Fatura
            // description. Example: a caller type that maps to FAC qualifies even though the
            // caller's own type string is different.
            string[] ListaTipoDocsSerie2Referencias = { tipodocdeconfig, tipodocdeconfigFAP, tipoFatura };

            decimal valor2 = 0;

            // Any exception while generating the reference is caught and dropped, so the caller
            // still receives the created document as a success.
            try
            {
                if (ListaTipoDocsSerie2Referencias.Contains(tipocodigo))
                {
                    // docPrimavera is the server's copy, so the id, number, total, date and series
                    // come from what was created, not from the request.
                    var docPrimavera = objRes.Dados;
                    if (ISMZ(this.DadosAcesso.Nif) == true)
                    {
                        #region Continente
                        // In Mozambique, valor2 is always 0 here. The amount to pay and the entity
                        // code come from the input Doc, not from the server's copy.
                        IFTHENHELPER.GeraReferenciaMZ(conIdent,
                                           docPrimavera.IDdoc,
                                           docPrimavera.Numero.ToString(),
                                           (decimal)docPrimavera.TotalDocumento,
                                           docPrimavera.DataDoc,
                                           docPrimavera.Serie,
                                           valor2,
                                           utilizador, Doc.ValorPagar, Doc.Cliente.CodEntidade);
                        #endregion
                    }
                    else
                    {
                        // The IFTHENPAY settings are read per call from conIdent.
                        IFTHENPAYConfigAPI Ifthenpay = new IFTHENPAYConfigAPI(conIdent);
                        var configIFT = Ifthenpay.Get();
                        // Outside Mozambique, a reference is made only when the IFTHENPAY settings
                        // are active and there is no active mandate for the client's NIF. An empty
                        // NIF skips the mandate lookup, so a reference is made.
                        if (configIFT != null && configIFT.Ativo)
                        {
                            Mandatos mandato = null;
                            if (!string.IsNullOrEmpty(Doc.Cliente.Nif))
                            {
                                var Mondatoserv = new MandatosCliente(conIdent);
                                mandato =  Mondatoserv.GetNIFAtivo(Doc.Cliente.Nif);
                            }
                            if (mandato == null)
                            {
                                IFTHENHELPER.GeraReferencia(conIdent,
                                                  docPrimavera.IDdoc,
                                                  docPrimavera.Numero.ToString(),
                                                  (decimal)docPrimavera.TotalDocumento,
                                                  docPrimavera.DataDoc,
                                                  docPrimavera.Serie,
                                                  utilizador,
                                                  configIFT);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return objRes;
        }

        /// <summary>
        /// Creates a current-account pending document through Pendentes. Unlike CriaDocumento it
        /// does not read the envelope's Success flag. It returns Dados, which may be null, together
        /// with the server's message.
        /// </summary>
        public Documento CriaPendente(Documento Doc, out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            Msg = "";

            string tipoDocReal = Doc.TipoDocumento;

            string tipocodigo = DadosAcesso.GetTipoDocumentoPeloCodigo(Doc.TipoDocumento);
            // A type without a mapped code is still accepted when it matches a TipoDocsCC document
            // name. That name is then sent unchanged as the code.
            if (string.IsNullOrWhiteSpace(tipocodigo))
            {
                //tipo de documento errado
                var tpd = this.DadosAcesso.TipoDocsCC.Find(x => x.Documento == Doc.TipoDocumento);
                if (tpd == null)
                {
                    Msg = "Erro ao Processar Pedido. Tipo de documento inválido";
                    return null;
                }
                else
                {
                    tipocodigo = tpd.Documento;
                }
            }
            Doc.TipoDocumento = tipocodigo;

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Pendentes";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, settings);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<Documento>>(request);

            // Every exit after the type swap restores Doc.TipoDocumento, so the caller's object
            // keeps its own type on both failure and success.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                Doc.TipoDocumento = tipoDocReal;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                Doc.TipoDocumento = tipoDocReal;
                return null;
            }

            Msg = response.Data.Message;
            // The returned document is relabeled with the caller's type.
            if (response.Data.Dados != null)
                response.Data.Dados.TipoDocumento = tipoDocReal;

            Doc.TipoDocumento = tipoDocReal;
            return response.Data.Dados;
        }

        /// <summary>
        /// Posts a treasury document to the Documentosv4 route with no type mapping, so Doc is sent
        /// exactly as given. Returns Dados with the server's message, or null with a reason.
        /// </summary>
        public Documento CriaDocumentoTesouraria(Documento Doc, out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            Msg = "";
            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv4/DocumentosTesouraria";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, settings);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<Documento>>(request);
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
        /// Creates a receipt that settles the documents in LstDoc. Payment mode, series, type, bank
        /// account, date, user and notes all travel as headers, and the document list is the body.
        /// </summary>
        public Documento CriaRecibo(List<Documento> LstDoc, string ModoPag, string serie, string TipoDoc, out string Msg, string ContaBancaria, DateTime DataDocumento, string utilizador, string Observacoes)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            Msg = "";
            // A null payment mode is sent as an empty header value instead.
            if (ModoPag == null)
                ModoPag = "";

            // The pending-amount cache is dropped before the request, whatever the request later
            // returns, so the next ValorPendente call asks the server again.
            lock (LockValorPendente)
            if (DicIdDocValorPendente != null)
            {
                DicIdDocValorPendente.Clear();
                DicIdDocValorPendente = null;
            }

            RestClient client = new RestClient(DadosAcesso.WsUrl);

            string uri = "api/Primavera/Documentosv2/Recibos/";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.AddHeader("modopag", ModoPag);
            request.AddHeader("serie", serie);


            // The FAC and RGC movement types are sent as their configured codes. Either may be
            // empty when no mapping exists.
            string tipocodigoFAC = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.MovDebitoContaCorrenteFac));
            string tipocodigoRGC = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.MovCreditoContaCorrenteRGC));

            // TipoDoc is sent as given, with no code mapping, unlike the FAC and RGC headers.
            request.AddHeader("tipodoc", TipoDoc);
            request.AddHeader("tipofac", tipocodigoFAC);
            request.AddHeader("tiporgc", tipocodigoRGC);
            request.AddHeader("Contabanc", ContaBancaria);
            // datadoc uses the eight-digit yyyyMMdd form, the same form used for every date header
            // in this class.
            request.AddHeader("datadoc", DataDocumento.ToString("yyyyMMdd"));
            request.AddHeader("utilizador", utilizador);
            request.AddHeader("Observacoes", Observacoes);
            request.RequestFormat = RestSharp.DataFormat.Json;
            // AddBody uses RestSharp's own JSON serializer, not the Newtonsoft Microsoft-date
            // settings used by the other create calls.
            request.AddBody(LstDoc);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);


            var response = client.Execute<ServerRequest<Documento>>(request);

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
            // The receipt is labeled with the TipoDoc the caller passed in.
            if (response.Data.Dados != null)
                response.Data.Dados.TipoDocumento = TipoDoc;

            return response.Data.Dados;
        }


        /// <summary>
        /// Exports the SAF-T file. The file name comes from the NIF and the period, for example
        /// "SAFT123_20240101-20240131.xml". Status 524 means generation is still running on the
        /// server, so the code polls the v2 endpoint of the same route.
        /// </summary>
        public byte[] CriarSAFT(DateTime DataInicial, DateTime DataFinal, int Tipo, out string Msg, out string NomeFicheiro, bool saftRecibos)
        {

            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                NomeFicheiro = "";
                Msg = "Sem dados de acesso";
                return null;
            }
            Msg = "";

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/exp/saft";
            // Example: NIF N gives SAFTN_start-end.xml, with both dates in yyyyMMdd form. The
            // receipts variant uses the prefix SAFT_RECIBOS and the saftrecibos route.
            NomeFicheiro = "SAFT" + this.DadosAcesso.Nif + "_" + DataInicial.ToString("yyyyMMdd") + "-" + DataFinal.ToString("yyyyMMdd") + ".xml";
            if (saftRecibos)
            {
                NomeFicheiro = "SAFT_RECIBOS" + this.DadosAcesso.Nif + "_" + DataInicial.ToString("yyyyMMdd") + "-" + DataFinal.ToString("yyyyMMdd") + ".xml";
                uri = "api/Primavera/Documentosv2/exp/saftrecibos";
            }
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            // The period is sent twice: as DateTime values di and df, and as yyyyMMdd strings sdi
            // and sdf, together with tipo.
            request.AddParameter("tipo", Tipo);
            request.AddParameter("di", DataInicial);
            request.AddParameter("df", DataFinal);
            request.AddParameter("sdi", DataInicial.ToString("yyyyMMdd"));
            request.AddParameter("sdf", DataFinal.ToString("yyyyMMdd"));

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            // Both the client and the request get a 5-minute timeout.
            client.Timeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
            request.Timeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
            var response = client.Execute<ServerRequest<List<byte>>>(request);
            // Polls at most 20 times, 6 seconds apart, which is about 2 minutes on top of the
            // initial 5-minute timeout. It keeps waiting while the detail is FileNotFoundException
            // (the file is still being made) and stops on any other reply, a 404, or when data arrives.
            if (response.StatusCode == (HttpStatusCode)524)
            {
                // segunda tentativa com espera
                request.Resource = uri + "/v2";
                // The string is System.IO.FileNotFoundException, and each poll compares the
                // envelope's Details with it.
                string IOErroString = typeof(FileNotFoundException).ToString();//O saft esta a ser criado ainda, continuar a repetir
                for (int i = 0; i < 20; i++)
                {
                    //espera 6 segundos de cada vez
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(6));
                    response = client.Execute<ServerRequest<List<byte>>>(request);
                    // A reply whose body cannot be read leaves Data null. Unless its status is
                    // 404, that keeps the loop going. After the 20th attempt, the last response is
                    // handled by the checks below like any other.
                    if ((response.Data != null && response.Data.Details != IOErroString) || response.StatusCode == HttpStatusCode.NotFound || (response.Data != null && response.Data.Dados != null))
                        break;
                }
            }

            // After any polling, a non-200 status returns null with the status description. This
            // includes a 524 that never cleared and the 404 that ends the loop.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            else if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return null;
            }
            else
            {
                Msg = response.Data.Message;
                if (response.Data.Dados != null)
                    return response.Data.Dados.ToArray();
            }

            return null;
        }

        //verifica se o request ja foi criado ou não
        public List<DocRequestInfo> VerificarPedidos(List<GuidPedidos> ListaGuids, bool Mocambique)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                return null;
            }

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/verificar";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(ListaGuids);
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            var response = client.Execute<ServerRequest<List<DocRequestInfo>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                var error = response.StatusDescription;
            }
            else if (response.Data == null)
            {
            }
            else
            {
                if (response.Data.Dados != null)
                {
                    // For Mozambique, server codes are folded back: FAP and FAC become FA, NCR
                    // becomes NC, and FAR becomes FR. Any other type is left unchanged.
                    if (Mocambique)
                    {
                        foreach (var item in response.Data.Dados)
                        {
                            if (item.TipoDoc == "FAP" || item.TipoDoc == "FAC")
                                item.TipoDoc = "FA";
                            if (item.TipoDoc == "NCR")
                                item.TipoDoc = "NC";
                            if (item.TipoDoc == "FAR")
                                item.TipoDoc = "FR";
                        }
                    }

                    return response.Data.Dados;
                }
            }

            return null;


        }

        /// <summary>
        /// Merges the individual PDFs with JuntarVariosPDFsNumSo. Returns null when no document
        /// printed.
        /// </summary>
        public byte[] ImprimirListaDocumentosVenda(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            List<Stream> Lst = ImprimirListaDocumentosVendaS(LstDocs, IdVia, A5, ComLogotipo, IBAN, cnnIdent, txaEuroMetical);
            if (Lst.Count > 0)
            {
                return JuntarVariosPDFsNumSo(Lst);
            }
            return null;
        }

        /// <summary>
        /// Prints each document through ImprimirDocumentos in order. Documents that fail are
        /// skipped and their messages discarded, so the list can be shorter than LstDocs. Each call
        /// repeats the IBAN and IFTHENPAY lookups for its own document.
        /// </summary>
        public List<Stream> ImprimirListaDocumentosVendaS(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            List<System.IO.Stream> LstDocsPDF = new List<System.IO.Stream>();

            foreach (Documento item in LstDocs)
            {
                string msgr = "";
                var BufferPDF = ImprimirDocumentos(item, A5, ComLogotipo, IBAN, cnnIdent, IdVia, txaEuroMetical, ref msgr);

                if (BufferPDF != null)
                {
                    // Each buffer is wrapped in a MemoryStream. The streams are not disposed in
                    // this class.
                    Stream a = new MemoryStream(BufferPDF);
                    LstDocsPDF.Add(a);
                }
            }

            return LstDocsPDF;
        }

        /// <summary>
        /// Receipt counterpart. It prints each receipt, skips failures and merges the rest, or
        /// returns null when none printed.
        /// </summary>
        public byte[] ImprimirListaDocumentosRecibo(List<Domain.Recibos> LstDocs, int IdVia, bool A5, bool ComLogotipo)
        {
            List<Stream> Lst = new List<Stream>();

            foreach (var item in LstDocs)
            {
                var BufferPDF = ImprimirRecibo(item, A5, ComLogotipo, IdVia);
                if (BufferPDF != null)
                {
                    Stream a = new MemoryStream(BufferPDF);
                    Lst.Add(a);
                }
            }

            if (Lst.Count > 0)
            {
                return JuntarVariosPDFsNumSo(Lst);
            }

            return null;
        }

        /// <summary>
        /// Posts a liquidation document to recuperar/AUL/FR and returns the server's liquidation,
        /// using the same Microsoft date format as the create calls.
        /// </summary>
        public DocumentoLiquidacao RecuperaAUL_FaturaRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/recuperar/AUL/FR";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;

            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, settings);
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<DocumentoLiquidacao>>(request);

            if (response.StatusCode != HttpStatusCode.OK)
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
        /// Reads one document by mapped type code, series and number. Example: a type mapped to X,
        /// series A and number 12 give Dados/X/A/12. The result is relabeled with the caller's
        /// CodTipoDoc.
        /// </summary>
        public Documento GetDadosDocumento(string CodTipoDoc, string Serie, int Numero, out string Msg)
        {
            Msg = "";
            string tipocodigo = DadosAcesso.GetTipoDocumentoPeloCodigo(CodTipoDoc);
            if (string.IsNullOrWhiteSpace(tipocodigo))
            {
                Msg = "Erro ao Processar Pedido. Tipo de documento inválido";
                return null;
            }

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Dados/" + tipocodigo + "/" + Serie + "/" + Numero;
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<Documento>>(request);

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
            if (response.Data.Dados != null)
                response.Data.Dados.TipoDocumento = CodTipoDoc;

            return response.Data.Dados;
        }

        /// <summary>
        /// Returns the statement with each document's MB reference (empty if none) and its
        /// uncollectable flag filled in. A reply without Dados gives an empty statement.
        /// </summary>
        public List<ExtratoDocumentosContaCorrente> GetExtratoDocumentosContaCorrente(string NIF, DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            Msg = "";

            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/ExtratoCC";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            // The NIF is sent as a query value and the period as yyyyMMdd headers. The client
            // timeout is 240 seconds.
            request.AddParameter("NIF", NIF);
            request.AddHeader("datainicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("datafim", DataFim.ToString("yyyyMMdd"));


            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            client.Timeout = (int)TimeSpan.FromSeconds(240).TotalMilliseconds;
            var response = client.Execute<ServerRequest<List<ExtratoDocumentosContaCorrente>>>(request);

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
            if (response.Data.Dados == null)
                return new List<ExtratoDocumentosContaCorrente>();

            // dicrefDoc stays empty when the statement has no lines, so every ReferenciaMB becomes
            // an empty string.
            var dicrefDoc = new Dictionary<string, string>();

            if (response.Data.Dados.Count > 0)
            {

                // One batch lookup over the distinct ids fetches all MB references, instead of one
                // query per line.
                var Lstiddocs = response.Data.Dados.Select(x => x.IdDoc).Distinct().ToList();
                ReferenciasDocService Srv = new ReferenciasDocService();
                dicrefDoc = Srv.DaDicIdDocReferenciaMBDoDocumento(Lstiddocs);
            }

            foreach (var item in response.Data.Dados)
            {
                var iddoc = item.IdDoc;
                var refeMB = "";
                if (dicrefDoc.ContainsKey(iddoc))
                {
                    refeMB = dicrefDoc[iddoc];
                }

                item.ReferenciaMB = refeMB;
            }
            if (response.Data.Dados.Count > 0)
            {
                DocumentosGeralService Srv = new DocumentosGeralService();
                // Lines whose id is in the uncollectable list are flagged. This code only ever
                // sets the flag to true, so a true value from the server is kept.
                var lstIDDOCINCOBRAVAEL =  Srv.GetIdsDocsIncobraveis();
                foreach (var item in response.Data.Dados)
                {
                    if (lstIDDOCINCOBRAVAEL.Contains(item.IdDoc))
                    {
                        item.Incobravel = true;
                    }
                }
            }

            return response.Data.Dados;
        }

        /// <summary>
        /// Cancels a receipt after mapping its type to the server code. Returns the envelope's
        /// Success, and restores Doc.TipoDocumento on every path after the swap.
        /// </summary>
        public bool AnularRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }


            string tipoDocReal = Doc.TipoDocumento;

            string tipocodigo = DadosAcesso.GetTipoDocumentoPeloCodigo(Doc.TipoDocumento);
            if (string.IsNullOrWhiteSpace(tipocodigo))
            {
                Msg = "Erro ao Processar Pedido. Tipo de documento inválido";
                return false;
            }

            // The cache is dropped only after the type has been validated, and before the request
            // is sent, whatever its outcome.
            lock (LockValorPendente)
            if (DicIdDocValorPendente != null)
            {
                DicIdDocValorPendente.Clear();
                DicIdDocValorPendente = null;
            }

            Doc.TipoDocumento = tipocodigo;
            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Recibos/Anular";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;

            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Doc, settings);
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            // The envelope's payload is read as a string and not used. Only Success and Message
            // matter here.
            var response = client.Execute<ServerRequest<string>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                Doc.TipoDocumento = tipoDocReal;
                return false;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                Doc.TipoDocumento = tipoDocReal;
                return false;
            }

            Doc.TipoDocumento = tipoDocReal;
            Msg = response.Data.Message;
            return response.Data.Success;
        }

        /// <summary>
        /// Reverses a receipt through WsService.POST_DadosV1 after dropping the pending-amount
        /// cache. The wrapper's response is returned as is.
        /// </summary>
        public APIResponse<Documento> EstornarRecibo(DocumentoLiquidacao Doc)
        {
            lock (LockValorPendente)
            if (DicIdDocValorPendente != null)
            {
                DicIdDocValorPendente.Clear();
                DicIdDocValorPendente = null;
            }
            string uri = "api/Primavera/Documentosv2/Recibos/estornar";

            var api = new WsService(this.DadosAcesso, uri);
            return api.POST_DadosV1<Documento>(Doc, null);
        }

        /// <summary>
        /// Cancels a document whose id goes in the IdDoc header, with empty Observacoes and Motivo
        /// headers. Returns true only for a 200 whose envelope has Success; Msg then holds the
        /// server's message.
        /// </summary>
        public bool AnulaDoc(string _idDoc, out string Msg)
        {
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }
            // The cache is dropped before the request, so even a failed cancellation forces the
            // next ValorPendente call to reload.
            lock (LockValorPendente)
            if (DicIdDocValorPendente != null)
            {
                DicIdDocValorPendente.Clear();
                DicIdDocValorPendente = null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Documentos/Anula";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.AddHeader("IdDoc", _idDoc);
            request.AddHeader("Observacoes", "");
            request.AddHeader("Motivo", "");
            var response = client.Execute<ServerRequest<string>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return false;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }

            if (!response.Data.Success)
            {
                Msg = response.Data.Message;
                return false;
            }

            Msg = response.Data.Message;
            return true;
        }

        /// <summary>
        /// Same flow as AnulaDoc, on the AnulaNotaLancamento route.
        /// </summary>
        public bool AnulaNotaLancamento(string _idDoc, out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return false;
            }
            lock (LockValorPendente)
            if (DicIdDocValorPendente != null)
            {
                DicIdDocValorPendente.Clear();
                DicIdDocValorPendente = null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Documentos/AnulaNotaLancamento";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            request.AddHeader("IdDoc", _idDoc);
            request.AddHeader("Observacoes", "");
            request.AddHeader("Motivo", "");

            var response = client.Execute<ServerRequest<string>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return false;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return false;
            }

            if (!response.Data.Success)
            {
                Msg = response.Data.Message;
                return false;
            }

            Msg = response.Data.Message;
            return true;
        }

        /// <summary>
        /// Lists pending document lines, sending the configured FAC, RGC and Fatura codes as
        /// headers. Missing access data or a non-200 status return null, while an unreadable body
        /// or a missing Dados return an empty list.
        /// </summary>
        public List<LinhaPendentes> GetLinhasPendentes(out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            string tipocodigoFAC = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.MovDebitoContaCorrenteFac));
            string tipocodigoRGC = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.MovCreditoContaCorrenteRGC));
            string tipocodigoFA = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.Fatura));

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Pendentes/LinhasDocPendentes";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.AddHeader("tipofac", tipocodigoFAC);
            request.AddHeader("tiporgc", tipocodigoRGC);
            request.AddHeader("tipofa", tipocodigoFA);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<List<LinhaPendentes>>>(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<LinhaPendentes>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<LinhaPendentes>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Same as the parameterless overload, with the NIF appended to the route.
        /// </summary>
        public List<LinhaPendentes> GetLinhasPendentes(string Nif, out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            string tipocodigoFAC = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.MovDebitoContaCorrenteFac));
            string tipocodigoRGC = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.MovCreditoContaCorrenteRGC));

            string tipocodigoFA = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.Fatura));

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Pendentes/LinhasDocPendentes/" + Nif;
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.AddHeader("tipofa", tipocodigoFA);
            request.AddHeader("tipofac", tipocodigoFAC);
            request.AddHeader("tiporgc", tipocodigoRGC);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<List<LinhaPendentes>>>(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<LinhaPendentes>();
            }


            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<LinhaPendentes>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Lists sales series. Apart from missing access data, which returns null, every failure
        /// returns an empty list with the reason in Msg.
        /// </summary>
        public List<SeriesDocs> GetSeriesTipoDOC(out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Series/Lista";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<SeriesDocs>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<SeriesDocs>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<SeriesDocs>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<SeriesDocs>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Receipt-series counterpart, on SeriesRecibos/Lista.
        /// </summary>
        public List<SeriesDocs> GetSeriesTipoDOCRE(out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/SeriesRecibos/Lista";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<SeriesDocs>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<SeriesDocs>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<SeriesDocs>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<SeriesDocs>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Lists receipt lines between the two dates, sent as yyyyMMdd headers. A non-200 status
        /// returns null, and an unreadable body returns an empty list.
        /// </summary>
        public List<LinhasLiq> GetLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Recibos/LinhasSemValores";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddHeader("datainicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("datafim", DataFim.ToString("yyyyMMdd"));
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<LinhasLiq>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<LinhasLiq>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<LinhasLiq>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Same pattern for document lines, on the LinhasDocumentos route.
        /// </summary>
        public List<LinhaPendentes> GetLinhasDocumentos(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/LinhasDocumentos";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddHeader("datainicio", DataInicio.ToString("yyyyMMdd"));
            request.AddHeader("datafim", DataFim.ToString("yyyyMMdd"));
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<LinhaPendentes>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<LinhaPendentes>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<LinhaPendentes>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Fetches the lines of the given document ids through WsService.POST_DadosV1, which builds
        /// the response object.
        /// </summary>
        public APIResponse<List<LinhaPendentes>> GetLinhasDocumentos(List<string> LstIdsDoc)
        {
            var api = new WsService(this.DadosAcesso, "api/Primavera/Documentosv2/LinhasDocumentos/idsdoc/");
            return api.POST_DadosV1<List<LinhaPendentes>>(LstIdsDoc, null);
        }

        /// <summary>
        /// Posts the document series and returns the date of the last document for each one.
        /// </summary>
        public List<DataUltimoDocumento> DaUltimaDataDocumento(out string Msg, List<DocSerie> docsSeries, TipoDocumento TP)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            // The route gets a suffix for FaturaRecibo (/FR), Fatura (/FA), NotaDeCredito (/NC) or
            // FaturaProForma (/FP). Any other type uses the bare route.
            string uri = "api/Primavera/Documentosv2/DataUtltimodocumentoPorSerie";
            if (TP == TipoDocumento.FaturaRecibo)
                uri = uri + "/FR";
            if (TP == TipoDocumento.Fatura)
                uri = uri + "/FA";
            if (TP == TipoDocumento.NotaDeCredito)
                uri = uri + "/NC";

            if (TP == TipoDocumento.FaturaProForma)
                uri = uri + "/FP";

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(docsSeries);

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<List<DataUltimoDocumento>>>(request);

            // Any failure, including a null Dados, returns an empty list with the generic message.
            if (response.StatusCode != System.Net.HttpStatusCode.OK || response.Data == null || response.Data.Dados == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<DataUltimoDocumento>();
            }

            Msg = response.Data.Message;
            return response.Data.Dados;
        }

        /// <summary>
        /// Lists document states from EstadoDocumentos. Failures return an empty list.
        /// </summary>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/EstadoDocumentos";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<EstadoDocumento>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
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
                return new List<EstadoDocumento>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Reads the document nature table. Failures return an empty list.
        /// </summary>
        public List<TipoDocNatureza> GetNaturezaDocs(out string Msg)
        {

            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/TipoDocNatureza";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<TipoDocNatureza>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<TipoDocNatureza>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<TipoDocNatureza>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<TipoDocNatureza>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Reads the CAE list as strings. Failures return an empty list.
        /// </summary>
        public List<string> GetCAE(out string Msg)
        {

            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/CAE";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);
            request.RequestFormat = RestSharp.DataFormat.Json;
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<string>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<string>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao Processar Pedido";
                return new List<string>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<string>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Returns pending amounts for the given ids, using the static cache unless ForceReload is
        /// true. Cached entries are returned even without access data, because the access check
        /// only runs once a server call is needed.
        /// </summary>
        public List<ValorPendente> ValorPendente(List<string> Ids, bool ForceReload, out string Msg)
        {
            Msg = "";

            //ids repetidos o servidor apanha mal os valores pendentes
            Ids = Ids.Distinct().ToList();

            // returnPreviousLoads stays empty when ForceReload is true, so a forced call returns
            // only fresh server data.
            List<ValorPendente> returnPreviousLoads = new List<ValorPendente>();

            //secção onde vai buscar somente os ids que não foram carregados
            var lisIdRefresh = Ids;
            // Example: Ids A, a and B with A cached. Distinct keeps all three, while hIds holds A
            // and B. Only B is missing from the cache and is sent to the server, and A's cached
            // value is returned along with B's fresh one.
            lock (LockValorPendente)
            if (ForceReload == false)
            {
                HashSet<string> hIds = new HashSet<string>(Ids, StringComparer.OrdinalIgnoreCase);

                // The cache is created on first use, or again after a balance-changing call has
                // set it to null.
                if (DicIdDocValorPendente == null)
                    DicIdDocValorPendente = new Dictionary<string, ValorPendente>(StringComparer.OrdinalIgnoreCase);

                lisIdRefresh = Ids.FindAll(IdDoc => !DicIdDocValorPendente.ContainsKey(IdDoc));

                returnPreviousLoads = DicIdDocValorPendente.Where(x => hIds.Contains(x.Key)).Select(y => y.Value).ToList();

                // When every id is cached, the method returns without contacting the server, and
                // Msg stays empty.
                if (lisIdRefresh.Count == 0)
                {
                    //não existe nada para reatualizar
                    return returnPreviousLoads;
                }
            }

            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                // Missing access data returns null here, while the server failures below return an
                // empty list.
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/GetValorPendente";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);

            // The body holds only the ids to refresh: all distinct ids when ForceReload is true,
            // otherwise only those not cached.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(lisIdRefresh);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<List<ValorPendente>>>(request);

            // Server failures return an empty list, which also drops any cached values collected
            // above.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<ValorPendente>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ValorPendente>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<ValorPendente>();

            // The server's list is extended in place with the cached entries, and this single list
            // is both stored and returned.
            var lstIddocValorPendete = response.Data.Dados;

            //este servirá para os itens devolvidos final. os dados recem buscados + os que já estavam buscados
            lstIddocValorPendete.AddRange(returnPreviousLoads);

            // Fresh and cached entries are written back. If the cache was dropped by another call
            // in the meantime, or a forced call found it null, nothing is stored and the next call
            // reloads.
            lock (LockValorPendente)
            if (DicIdDocValorPendente != null)
            {
                foreach (var item in lstIddocValorPendete)
                {
                    // Adding or overwriting by IdDoc keeps one entry per id, case-insensitively,
                    // even if the server returns repeats.
                    if (DicIdDocValorPendente.ContainsKey(item.IdDoc) == false)
                    {
                        DicIdDocValorPendente.Add(item.IdDoc, item);
                    }
                    else
                    {
                        DicIdDocValorPendente[item.IdDoc] = item;
                    }
                }
            }
            return lstIddocValorPendete;
        }

        /// <summary>
        /// Fetches GetNotasLancamento with the configured FAC and RGC codes as headers. Failures
        /// return an empty list with the reason in Msg.
        /// </summary>
        public List<ExtratoDocumentosContaCorrente> GetNotasLancamento(out string Msg)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/GetNotasLancamento";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            string tipocodigoFAC = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.MovDebitoContaCorrenteFac));
            string tipocodigoRGC = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.MovCreditoContaCorrenteRGC));
            string tipocodigoFA = DadosAcesso.GetTipoDocumentoPeloCodigo(GetEnumDescription(TipoDocumento.Fatura));

            request.AddHeader("tipofac", tipocodigoFAC);
            request.AddHeader("tiporgc", tipocodigoRGC);
            request.RequestFormat = RestSharp.DataFormat.Json;

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<ExtratoDocumentosContaCorrente>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<ExtratoDocumentosContaCorrente>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ExtratoDocumentosContaCorrente>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<ExtratoDocumentosContaCorrente>();

            return response.Data.Dados;
        }

        /// <summary>
        /// Reads pending documents from PendentesParaMultas with a 5-minute timeout. Missing access
        /// data returns null; every other failure returns an empty list, with no message.
        /// </summary>
        public List<DocumentosPendentes> GetDocumentosPendentesParaMultas()
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/PendentesParaMultas";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            client.Timeout = (int)TimeSpan.FromMinutes(5).TotalMilliseconds;
            var response = client.Execute<ServerRequest<List<DocumentosPendentes>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return new List<DocumentosPendentes>();
            }
            if (response.Data == null)
            {
                return new List<DocumentosPendentes>();
            }

            if (response.Data.Dados == null)
                return new List<DocumentosPendentes>();

            return response.Data.Dados;
        }

        /// <summary>
        /// Reads payment modes from the server, then reorders them with the OrdModoPag setting read
        /// through DBFactory.ConnectionString.
        /// </summary>
        public List<ModosPagamento> GetModosPagamento(ref string Msg)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/ModosPagamento";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<ModosPagamento>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<ModosPagamento>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ModosPagamento>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<ModosPagamento>();

            var lstmodospag = response.Data.Dados;

            //ordem para definir no cnf os modos de pagamento pela ordem que preferirem
            try
            {
                // Any error while reading the configuration or ordering is swallowed, and the
                // server's order is returned.
                var connIdent = Faturacao.DBASE.BaseService.DBFactory.ConnectionString;
                var srvmodpagr = new ConfiguracoesGeraisService(connIdent);
                var datcfg = srvmodpagr.GetConfiguracoesGerais();
                lstmodospag = ConfiguracoesGeraisService.OrdenaModoPagamento(datcfg.OrdModoPag, lstmodospag);
            }
            catch { }

            return lstmodospag;
        }

        /// <summary>
        /// Reads VAT codes. Failures return an empty list with the reason in Msg.
        /// </summary>
        public List<CodigosIVA> GetCodigosIVA(ref string Msg)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/codigosIVA";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<CodigosIVA>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<CodigosIVA>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<CodigosIVA>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<CodigosIVA>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Reads bank accounts. Failures return an empty list with the reason in Msg.
        /// </summary>
        public List<ContasBancarias> GetContasBancarias(ref string Msg)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/ContasBancarias";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<List<ContasBancarias>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<ContasBancarias>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ContasBancarias>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<ContasBancarias>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Posts the filter to Historico with a 3-minute timeout. Each row then gets its MB
        /// reference (empty when none) and its uncollectable flag, from one reference lookup over
        /// distinct ids and one fetch of uncollectable ids.
        /// </summary>
        public List<DocumentosHistorico> GetDocumentosHistorico(ref string Msg, DadosFiltro Filtro)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Historico";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Filtro);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            client.Timeout = (int)TimeSpan.FromMinutes(3).TotalMilliseconds;

            var response = client.Execute<ServerRequest<List<DocumentosHistorico>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<DocumentosHistorico>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<DocumentosHistorico>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<DocumentosHistorico>();

            var dados = response.Data.Dados;
            if(dados.Count > 0)
            {
                var lstiddocs = dados.Select(x => x.Iddoc).Distinct().ToList();
                ReferenciasDocService Srv = new ReferenciasDocService();
                var dicrefDoc = Srv.DaDicIdDocReferenciaMBDoDocumento(lstiddocs);

                var Srvrefe = new DocumentosGeralService();
                var lstIDDOCINCOBRAVAEL = Srvrefe.GetIdsDocsIncobraveis();

                foreach (var item in dados)
                {
                    var iddoc = item.Iddoc;
                    var refeMB = "";
                    if (dicrefDoc.ContainsKey(iddoc))
                    {
                        refeMB = dicrefDoc[iddoc];
                    }
                    item.ReferenciaMB = refeMB;
                    if(lstIDDOCINCOBRAVAEL.Contains(item.Iddoc))
                    {
                        item.Incobravel = true;
                    }
                }
            }

            return dados;
        }

        /// <summary>
        /// Posts the filter to ExtratoCCGeral/v2. Only the detail lines inside each structured
        /// entry are checked against the uncollectable ids, not the entries themselves.
        /// </summary>
        public List<ContaCorrenteEstruturadaV2> GetContaCorrente(ref string Msg, DadosFiltro Filtro)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/ExtratoCCGeral/v2";
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(Filtro);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<ContaCorrenteEstruturadaV2>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<ContaCorrenteEstruturadaV2>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<ContaCorrenteEstruturadaV2>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<ContaCorrenteEstruturadaV2>();
            var dados = response.Data.Dados;

            if (dados.Count > 0 )
            {              
                    Faturacao.DBASE.Services.Documentos.DocumentosGeralService Srvrefe = new Faturacao.DBASE.Services.Documentos.DocumentosGeralService();
                    var lstIDDOCINCOBRAVAEL = Srvrefe.GetIdsDocsIncobraveis();

                    foreach (var item in dados)
                    {
                        foreach (var linhaDetalhe in item.LinhasDetalhe)
                        {
                            if (lstIDDOCINCOBRAVAEL.Contains(linhaDetalhe.IdDoc))
                            {
                                linhaDetalhe.Incobravel = true;
                            }
                        }
                    }
            }

            return dados;
        }

        /// <summary>
        /// Lists all liquidations. Failures return an empty list.
        /// </summary>
        public List<Liquidacao> GetLiquidacoes(ref string Msg)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Liquidacoes";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<Liquidacao>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<Liquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<Liquidacao>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<Liquidacao>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Same as above, limited to one entity whose code is appended to the route.
        /// </summary>
        public List<Liquidacao> GetLiquidacoes(ref string Msg, string CodEntidade)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/Liquidacoes/entidade/" + CodEntidade;
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<Liquidacao>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<Liquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<Liquidacao>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<Liquidacao>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Lists all liquidation lines. Failures return an empty list.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/LinhasLiquidacoes";
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);

            var response = client.Execute<ServerRequest<List<LinhasLiquidacao>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<LinhasLiquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<LinhasLiquidacao>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<LinhasLiquidacao>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Same as above, limited to one entity whose code is appended to the route.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, string CodEntidade)
        {
            Msg = "";
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }


            RestClient client = new RestClient(DadosAcesso.WsUrl);
            string uri = "api/Primavera/Documentosv2/LinhasLiquidacoes/entidade/" + CodEntidade;
            RestRequest request = new RestRequest(uri, RestSharp.Method.GET);

            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<List<LinhasLiquidacao>>>(request);

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return new List<LinhasLiquidacao>();
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return new List<LinhasLiquidacao>();
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return new List<LinhasLiquidacao>();
            return response.Data.Dados;
        }

        /// <summary>
        /// Reads the Agendas documents for the given AnoLetivo through WsService.GET_Dados, which
        /// fills Msg.
        /// </summary>
        public List<DocumentosHistorico> GetListaDocumentosAgendas(ref string Msg, int AnoLetivo)
        {
            Msg = "";

            var api = new WsService(this.DadosAcesso, "api/Primavera/Documentosv2/Agendas/Anoletivo/" + AnoLetivo);
            var dados = api.GET_Dados<DocumentosHistorico>(ref Msg);

            return dados;
        }

        /// <summary>
        /// Saves a sales series by posting it to SeriesVendas/gravar. Returns the server's saved
        /// series, or null with a reason.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoVenda(out string Msg, SeriesDocs InfoSerie)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            string uri = "api/Primavera/Documentosv2/SeriesVendas/gravar";
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(InfoSerie);

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<SeriesDocs>>(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return null;
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return null;
            return response.Data.Dados;
        }

        /// <summary>
        /// Same save flow for receipt series, on SeriesRecibos/gravar.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoRecibo(out string Msg, SeriesDocs InfoSerie)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            string uri = "api/Primavera/Documentosv2/SeriesRecibos/gravar";
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(InfoSerie);

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<SeriesDocs>>(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return null;
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return null;
            return response.Data.Dados;
        }

        /// <summary>
        /// Same save flow for pending-document series, on SeriesPendentes/gravar.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoPendente(out string Msg, SeriesDocs InfoSerie)
        {
            // Valida se o NIF é válido bem como o IdCliente
            if (!TemDadosAcesso(this.DadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }

            string uri = "api/Primavera/Documentosv2/SeriesPendentes/gravar";
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(InfoSerie);

            RestClient client = new RestClient(DadosAcesso.WsUrl);
            RestRequest request = new RestRequest(uri, RestSharp.Method.POST);
            request.RequestFormat = RestSharp.DataFormat.Json;
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            client.Authenticator = new HttpBasicAuthenticator(DadosAcesso.Nif, DadosAcesso.Secret);
            var response = client.Execute<ServerRequest<SeriesDocs>>(request);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                Msg = response.StatusDescription;
                return null;
            }
            if (response.Data == null)
            {
                Msg = "Erro ao processar pedido";
                return null;
            }

            Msg = response.Data.Message;
            if (response.Data.Dados == null)
                return null;
            return response.Data.Dados;
        }
        #region v2
        /// <summary>
        /// Asks whether a document has already been exported to SAF-T. The wrapper's response is
        /// returned unchanged.
        /// </summary>
        public APIResponse<bool> DocumentoExportadoSAFT(string IdDoc)
        {
            var api = new WsService(this.DadosAcesso, $"api/Primavera/Documentosv2/SAFT/DocumentoExportado/{IdDoc}");
            var dadosr = api.GET_Geral<bool>();
            return dadosr;
        }

        /// <summary>
        /// Reads the auto-liquidation type linked to TipoDoc from the Documentosv4 route through
        /// WsService.GET_Geral.
        /// </summary>
        public APIResponse<string> DataTipoDocumentoAUL(string TipoDoc)
        {
            var api = new WsService(this.DadosAcesso, $"api/Primavera/Documentosv4/Vendas/TipoAutoLiquidacao//{TipoDoc}");
            var dadosr = api.GET_Geral<string>();
            return dadosr;
        }
        #endregion

        /// <summary>
        /// Body of the Mozambique print POST. It carries the document id, up to two references with
        /// their amounts, the exchange rate cambioeurometical, Via, and the A5, logo and IBAN print
        /// options. In the code shown, referencia2 is always empty.
        /// </summary>
        public class ConfigPrintHelper
        {
            public string IDDoc { get; set; }
            public decimal valor1 { get; set; }
            public decimal valor2 { get; set; }
            public string referencia1 { get; set; }
            public string referencia2 { get; set; }
            public decimal cambioeurometical { get; set; }
            public int Via { get; set; }
            public bool A5 { get; set; }
            public bool ComLogotipo { get; set; }
            public string IBAN { get; set; }
        }
    }
}
