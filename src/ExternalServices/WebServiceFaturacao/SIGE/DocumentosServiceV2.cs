using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;
using System.Net;
using Newtonsoft.Json;
using RestSharp.Authenticators;
using RestSharp;
using SisoDb;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    /// <summary>
    /// Esta classe implementa a interface IDocumentosV2
    /// </summary>
    public class DocumentosServiceV2 :  IDocumentosV2
    {

        /// <summary>
        /// Connection details for the invoicing service. Every request takes its base address and
        /// its HTTP Basic credentials (Nif and Secret) from here.
        /// </summary>
        private AcessoServico _dadosAcesso;

        /// <summary>
        /// Cache of pending amounts keyed by document id, filled by ValorPendente. It is static, so
        /// all instances share it. CriaRecibo and EstornarRecibo clear it and set it to null, so
        /// the next non-forced ValorPendente call fetches everything from the service again.
        /// </summary>
        private static Dictionary<string,ValorPendente>  DicIdDocValorPendente;


        /// <summary>
        /// Construtor para a classe DocumentosServiceV2
        /// </summary>
        public DocumentosServiceV2(AcessoServico dadosAcesso)
        {
            this._dadosAcesso = dadosAcesso;
        }
        /// <summary>
        /// Função que devolve em bits um documento
        /// </summary>
        /// <param name="Doc">Documento para imprimir</param>
        /// <param name="A5">Formato</param>
        /// <param name="ComLogotipo">se deve adicionar o logotipo</param>
        /// <param name="IBAN">Banco</param>
        /// <param name="cnnIdent">Configurações sobre documentos</param>
        /// <param name="IdVia">1-Original, 2-Duplicado, 3-QuadrduplicadoTriplicado</param>
        /// <param name="taxaEuroMetical">Valor por defeito da taxa de conversão de euro para metica</param>
        /// <param name="Msg">Retorna a mensagem de erro se ouver</param>
        /// <returns>Bits</returns>
        public byte[] ImprimirDocumentos(Documento Doc, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            Msg = "";
            return ImprimirDocumentos(Doc.IDdoc, Doc.TipoDocumento, A5, ComLogotipo, IBAN, cnnIdent, IdVia, taxaEuroMetical, ref Msg);
        }
        /// <summary>
        /// Função que devolve em bits um documento
        /// </summary>
        /// <param name="idDocumento">ID do documento</param>
        /// <param name="A5">Formato</param>
        /// <param name="ComLogotipo">se deve adicionar o logotipo</param>
        /// <param name="IBAN">Banco</param>
        /// <param name="connIdent">Configurações sobre documentos</param>
        /// <param name="IdVia">1-Original, 2-Duplicado, 3-QuadrduplicadoTriplicado</param>
        /// <param name="taxaEuroMetical">Valor por defeito da taxa de conversão de euro para metica</param>
        /// <param name="Msg">Retorna a mensagem de erro se ouver</param>
        /// <returns>Bits</returns>
        public byte[] ImprimirDocumentos(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            // Without access data nothing is requested and null is returned with Msg set.
            if (!Helpers.Utils.TemDadosAcesso(this._dadosAcesso))
            {
                Msg = "Sem dados de acesso";
                return null;
            }
            RestClient restClient = new RestClient(this._dadosAcesso.WsUrl);
            List<InfoIban> lstIban = new List<InfoIban>();

            // The bank account list is only filled for FA documents of this one access Nif. All
            // other prints send an empty list.
            if (tipoDocumento == "FA" && this._dadosAcesso.Nif == "5000000000")
            {
                lstIban.Add(new InfoIban("Yetu", "AO06.0000.0000.0000.0000.0000.1"));
                lstIban.Add(new InfoIban("Standard Bank", "AO06.0000.0000.0000.0000.0000.2"));
                lstIban.Add(new InfoIban("BAI", "AO06.0000.0000.0000.0000.0000.3"));
                lstIban.Add(new InfoIban("Atlântico", "AO06.0000.0000.0000.0000.0000.4"));
                lstIban.Add(new InfoIban("Económico", "AO06.0000.0000.0000.0000.0000.5"));
            }
            {
                // Body sent to DocToPDF. The document id also goes in the query string, and Via
                // selects the copy (1 original, 2 duplicate and so on).
                var dados = new { IdDoc = idDocumento, Via = IdVia, Lstcontas = lstIban };
                
                RestRequest request = new RestRequest("FaturacaoAPI/Documentos/DocToPDF?ID=" + idDocumento, Method.POST);
                string json = JsonConvert.SerializeObject(dados);

                request.RequestFormat = DataFormat.Json;

                request.AddParameter("application/json", json, ParameterType.RequestBody);

                // Basic authentication with the Nif as user and the Secret as password, as in the
                // other calls of this class.
                restClient.Authenticator = new HttpBasicAuthenticator(this._dadosAcesso.Nif, this._dadosAcesso.Secret);
                // The raw response bytes are returned only with an OK status; otherwise null, with
                // Msg set.
                IRestResponse response = restClient.Execute(request);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    Msg = response.StatusDescription;
                    return null;
                }
                return response.RawBytes;
            }
        }
        /// <summary>
        /// Função que devolve em bytes um recibo
        /// </summary>
        /// <param name="Rec">Recibo</param>
        /// <param name="A5">Formato</param>
        /// <param name="ComLogotipo">se deve adicionar o logotipo</param>
        /// <param name="IdVia">1-Original, 2-Duplicado, 3-QuadrduplicadoTriplicado</param>
        /// <returns>Bits</returns>
        public byte[] ImprimirRecibo(Domain.Recibos Rec, bool A5, bool ComLogotipo, int IdVia = 1)
        {
            return ImprimirRecibo(Rec.Id, A5, ComLogotipo, IdVia);
        }
        /// <summary>
        /// Função que devolve em bytes um recibo
        /// </summary>
        /// <param name="idDoc">ID do recibo</param>
        /// <param name="A5">Formato</param>
        /// <param name="ComLogotipo">se deve adicionar o logotipo</param>
        /// <param name="IdVia">1-Original, 2-Duplicado, 3-QuadrduplicadoTriplicado</param>
        /// <returns></returns>
        public byte[] ImprimirRecibo(string idDoc, bool A5, bool ComLogotipo, int IdVia = 1)
        {
            string Msg = "";
            // Receipts reuse the document print path with an empty type, so the bank list is never
            // added for them.
            return ImprimirDocumentos(idDoc, "", A5, ComLogotipo, "", "", IdVia, 0, ref Msg);
        }
        /// <summary>
        /// Função que cria o documento FA, FR, NC, ND
        /// </summary>
        /// <param name="Doc">Documento</param>
        /// <param name="conIdent">Configurações a nivel de base de dados</param>
        /// <param name="utilizador">Nome do utilizador</param>
        /// <returns>Documento se a criação correu bem, e nulo se nao correr bem</returns>
        public APIResponse<Documento> CriaDocumento(Documento Doc, string conIdent, string utilizador)
        {
            APIResponse<Documento> apiResponse = new APIResponse<Documento>();

            // FR, FP and ND are rejected before any service call.
            if (Doc.TipoDocumento == TipoDocumento.FaturaRecibo.GetEnumDescription() ||
                Doc.TipoDocumento == TipoDocumento.FaturaProForma.GetEnumDescription() ||
                Doc.TipoDocumento == TipoDocumento.NotaDeDebito.GetEnumDescription())
            {
                apiResponse.SetValores(null, false, "Tipo de documento não suportado neste momento", "", HttpStatusCode.BadRequest);
                return apiResponse;
            }
            // A credit note must reference exactly one source document. All its lines must carry
            // the same IDDoc, which becomes RefDocOrig. Zero or several distinct ids are rejected,
            // and an empty id counts as none.
            if (Doc.TipoDocumento == TipoDocumento.NotaDeCredito.GetEnumDescription())
            {
                List<string> temp = Doc.LinhasDoc.Select(x => x.IDDoc).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();

                if (temp.Count == 0 || temp.Count > 1)
                {
                    apiResponse.SetValores(null, false, "A nota de crédito precisa de ter referência a uma fatura", "", HttpStatusCode.BadRequest);
                    return apiResponse;
                }
                Doc.RefDocOrig = temp.First();
            }
            string Msg = "";
            if (string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
            {
                apiResponse.SetValores(null, false, "Cliente inválido", "", HttpStatusCode.BadRequest);
                return apiResponse;
            }
            DadosCliente clienteNovo = Doc.Cliente;
            // The external client id is looked up by CodEntidade only when the document does not
            // already carry it.
            if (string.IsNullOrEmpty(clienteNovo.IDclienteExterno))
            {
                ClientesService clientesService = new ClientesService(this._dadosAcesso);
                clienteNovo = clientesService.GetCliente(Doc.Cliente.CodEntidade, out Msg);
                if (clienteNovo == null)
                {
                    apiResponse.SetValores(null, false, "Cliente não está gravado no sistema de faturação", "", HttpStatusCode.BadRequest);
                    return apiResponse;
                }
            }
            // Maps internal type codes to the service's document-type enum. Types missing from the
            // map are rejected here.
            Dictionary<string, Domain.SeriesDocs.SIGE.TiposDoc> DicTiposDoc = SeriesDocs.GetTipoDocGalmelio_SIGE();

            if (!DicTiposDoc.ContainsKey(Doc.TipoDocumento))
            {
                apiResponse.SetValores(null, false, "Tipo de documento inválido", "", HttpStatusCode.BadRequest);
                return apiResponse;
            }
            // A null id means the series acronym is unknown for this type. Unlike CriaPendente, no
            // series is created here.
            long? serieId = GetIdSerie(Doc.TipoDocumento, Doc.Serie, DicTiposDoc[Doc.TipoDocumento]);
            if (!serieId.HasValue)
            {
                apiResponse.SetValores(null, false, "Série inválida", "", HttpStatusCode.BadRequest);
                return apiResponse;
            }
            // A date equal to today's midnight means no time was given, so the current time is
            // used instead. Past or future dates keep their value.
            if (Doc.DataDoc == DateTime.Today)
            {
                Doc.DataDoc = DateTime.Now;
            }
            // The due date is never left before the document date. Example: DataDoc 10:30 today
            // and DataVencimento at today's midnight move the due date to 10:30.
            if (Doc.DataVencimento < Doc.DataDoc)
            {
                Doc.DataVencimento = Doc.DataDoc;
            }

            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/CriarDocumento");
            Documento.SIGE doc_SIGE = Doc.ToSIGE(Utils.TryLong(clienteNovo.IDclienteExterno), serieId.Value);
            // The reference is set only when present. It holds the source id found for credit
            // notes, or one the caller set.
            if (!string.IsNullOrEmpty(Doc.RefDocOrig))
            {
                doc_SIGE.refDocumento = Utils.TryLongNull(Doc.RefDocOrig);
            }
            APIResponse<SIGEResponse<Documento.SIGE>> apiDocSIGE = ws.POST_DadosV2<SIGEResponse<Documento.SIGE>>(doc_SIGE);

            // Null Dados means the transport or deserialisation failed, and the HTTP status is
            // passed on. Ok false means the service refused the document, which is reported as
            // BadRequest.
            if (apiDocSIGE.Dados == null)
            {
                apiResponse.SetValores(null, false, apiDocSIGE.Message, "", apiDocSIGE.StatusCode);
                return apiResponse;
            }
            if (!apiDocSIGE.Dados.Ok)
            {
                apiResponse.SetValores(null, false, apiDocSIGE.Dados.Message, "", HttpStatusCode.BadRequest);
                return apiResponse;
            }

            Doc.TotalDocumento = apiDocSIGE.Dados.Value.Total;
            Doc.TipoDocExterno = Doc.TipoDocumento;
            // Stores the service-assigned id, number and dates on the caller's own Documento. The
            // returned object is that same instance.
            Doc.SetDadosGravacao(apiDocSIGE.Dados.Value.DocumentoID.ToString(), apiDocSIGE.Dados.Value.Numero, "", apiDocSIGE.Dados.Value.DataDoc, apiDocSIGE.Dados.Value.DataCriacao, "");
            apiResponse.SetValores(Doc, true, "Documento criado com sucesso", "", HttpStatusCode.OK);
            return apiResponse;
        }
        /// <summary>
        /// Função que cria o documento AUL
        /// </summary>
        /// <param name="Doc">Documento</param>
        /// <param name="Msg">Mensagem a devolver</param>
        /// <returns>Documento se a criação correu bem, e nulo se nao correr bem</returns>
        public Documento CriaPendente(Documento Doc, out string Msg)
        {
            Msg = "";

            // An empty series becomes the document year. Example: a document dated in year Y gets
            // series "Y". A null Serie is not replaced.
            if (Doc.Serie == "")
            {
                Doc.Serie = Doc.DataDoc.Year.ToString();
            }

            if (string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
            {
                Msg = "Cliente inválido";
                return null;
            }
            DadosCliente clienteNovo = Doc.Cliente;
            if (string.IsNullOrEmpty(clienteNovo.IDclienteExterno))
            {
                ClientesService clientesService = new ClientesService(this._dadosAcesso);
                clienteNovo = clientesService.GetCliente(Doc.Cliente.CodEntidade, out Msg);
                if (clienteNovo == null)
                {
                    Msg = "Cliente não está gravado no sistema de faturação";
                    return null;
                }
            }
            Domain.SeriesDocs.SIGE.TiposDoc tipo = Doc.TipoDocumento == "DIC" ? Domain.SeriesDocs.SIGE.TiposDoc.DocumentoInternoEstorno :
                Domain.SeriesDocs.SIGE.TiposDoc.DocumentoInterno;

            long? serieId = GetIdSerie(Doc.TipoDocumento, Doc.Serie, tipo);

            // A series id of null or 0 triggers creation of a series named "Série <serie>", valid
            // from 1 January to 31 December of the document year.
            if (!serieId.HasValue || serieId.Value == 0)
            {
                string siglaSerie = "Série " + Doc.Serie;
                DateTime dataInicio = new DateTime(Doc.DataDoc.Year, 1, 1);
                DateTime dataFim = new DateTime(Doc.DataDoc.Year, 12, 31);
                SeriesDocs serieDocPendente = GravaSerieDocumentoPendente(out Msg,
                    new SeriesDocs(Doc.TipoDocumento, siglaSerie, siglaSerie, Doc.Serie, dataInicio, dataFim, siglaSerie, ""));
                if (serieDocPendente == null || string.IsNullOrEmpty(serieDocPendente.IdExterno))
                {
                    Msg = "Série inválida";
                    return null;
                }
                serieId = Utils.TryLongNull(serieDocPendente.IdExterno);
            }

            if (Doc.DataDoc == DateTime.Today)
            {
                Doc.DataDoc = DateTime.Now;
            }

            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/CriarDocumento");
            Documento.SIGE doc_SIGE = Doc.ToSIGE(Utils.TryLong(clienteNovo.IDclienteExterno), serieId.Value);

            // These documents carry exactly one line. That line is moved into LinhaValor
            // (description and price) and ProdutoList is emptied before sending.
            if (doc_SIGE.ProdutoList.Count == 0 || doc_SIGE.ProdutoList.Count > 1)
            {
                Msg = "Só é permitido ter uma linha para criar o documento";
                return null;
            }
            Documento.SIGE.Linhas linha = doc_SIGE.ProdutoList.First();

            doc_SIGE.LinhaValor = new Domain.Documento.SIGE.LinhaValorDesc(linha.Descricao, linha.Price);

            // Must run after the line is read into LinhaValor, otherwise the value would be lost.
            doc_SIGE.ProdutoList.Clear();

            APIResponse<SIGEResponse<Documento.SIGE>> apiDocSIGE = ws.POST_DadosV2<SIGEResponse<Documento.SIGE>>(doc_SIGE);

            if (apiDocSIGE.Dados == null)
            {
                Msg = apiDocSIGE.Message;
                return null;
            }
            if (!apiDocSIGE.Dados.Ok)
            {
                Msg = apiDocSIGE.Dados.Message;
                    return null;
            }

            Doc.TotalDocumento = apiDocSIGE.Dados.Value.Total;
            Doc.TipoDocExterno = Doc.TipoDocumento;
            Doc.SetDadosGravacao(apiDocSIGE.Dados.Value.DocumentoID.ToString(), apiDocSIGE.Dados.Value.Numero, "", apiDocSIGE.Dados.Value.DataDoc, apiDocSIGE.Dados.Value.DataCriacao,"");
            Msg = "Documento criado com sucesso";

            return Doc;
        }

        /// <summary>
        /// Creates a treasury document from a single line. When the price is positive, a treasury
        /// line with the payment mode and the same amount is added.
        /// </summary>
        public Documento CriaDocumentoTesouraria(Documento Doc, out string Msg)
        {
            Msg = "";

            if (string.IsNullOrEmpty(Doc.Cliente.CodEntidade))
            {
                Msg = "Cliente inválido";
                return null;
            }
            DadosCliente clienteNovo = Doc.Cliente;
            if (string.IsNullOrEmpty(clienteNovo.IDclienteExterno))
            {
                ClientesService clientesService = new ClientesService(this._dadosAcesso);
                clienteNovo = clientesService.GetCliente(Doc.Cliente.CodEntidade, out Msg);
                if (clienteNovo == null)
                {
                    Msg = "Cliente não está gravado no sistema de faturação";
                    return null;
                }
            }

            Dictionary<string, Domain.SeriesDocs.SIGE.TiposDoc> DicTiposDoc = SeriesDocs.GetTipoDocGalmelio_SIGE();

            if (!DicTiposDoc.ContainsKey(Doc.TipoDocumento))
            {
                Msg = "tipo de documento inválido";
                return null;
            }
            Domain.SeriesDocs.SIGE.TiposDoc tipo = DicTiposDoc[Doc.TipoDocumento];

            long? serieId = GetIdSerie(Doc.TipoDocumento, Doc.Serie, tipo);

            // A series id of 0 is treated like a missing one. No series is created for treasury
            // documents.
            if (!serieId.HasValue || serieId.Value == 0)
            {
                Msg = "Série inválida";
                return null;
            }

            if (Doc.DataDoc == DateTime.Today)
            {
                Doc.DataDoc = DateTime.Now;
            }

            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/CriarDocumento");
            Documento.SIGE doc_SIGE = Doc.ToSIGE(Utils.TryLong(clienteNovo.IDclienteExterno), serieId.Value);

            if (doc_SIGE.ProdutoList.Count == 0 || doc_SIGE.ProdutoList.Count > 1)
            {
                Msg = "Só é permitido ter uma linha para criar o documento";
                return null;
            }
            Documento.SIGE.Linhas linha = doc_SIGE.ProdutoList.First();

            doc_SIGE.LinhaValor = new Domain.Documento.SIGE.LinhaValorDesc(linha.Descricao, linha.Price);

            doc_SIGE.ProdutoList.Clear();

            // Zero or negative amounts are sent without a treasury line, so the payment mode is
            // neither looked up nor checked.
            if (linha.Price > 0)
            {
                //Ir buscar os modos de pagimentos
                long IdModoPagamento = 0;
                var LstModosPagementos = GetModosPagamento(ref Msg);
                // Matches the caller's ModoPag against CodMov of the service's payment modes. An
                // unmatched code aborts the document.
                ModosPagamento mp = LstModosPagementos.Find(x => x.CodMov == Doc.ModoPag);

                if (mp == null)
                {
                    Msg = "Modo de pagamento inválido";
                    return null;
                }
                IdModoPagamento = Utils.TryLong(mp.IdExterno);

                doc_SIGE.LinhasTesouraria = new List<Domain.SIGE.LinhaTesouraria>();
                doc_SIGE.LinhasTesouraria.Add(new Domain.SIGE.LinhaTesouraria(IdModoPagamento, 0, 0, (decimal)linha.Price, ""));
            }

            APIResponse<SIGEResponse<Documento.SIGE>> apiDocSIGE = ws.POST_DadosV2<SIGEResponse<Documento.SIGE>>(doc_SIGE);

            if (apiDocSIGE.Dados == null)
            {
                Msg = apiDocSIGE.Message;
                return null;
            }
            if (!apiDocSIGE.Dados.Ok)
            {
                Msg = apiDocSIGE.Dados.Message;
                return null;
            }

            Doc.TotalDocumento = apiDocSIGE.Dados.Value.Total;
            Doc.TipoDocExterno = Doc.TipoDocumento;
            Doc.SetDadosGravacao(apiDocSIGE.Dados.Value.DocumentoID.ToString(), apiDocSIGE.Dados.Value.Numero, "", apiDocSIGE.Dados.Value.DataDoc, apiDocSIGE.Dados.Value.DataCriacao, "");
            Msg = "Documento criado com sucesso";

            return Doc;
        }

        /// <summary>
        /// Creates a receipt that settles the given documents. All documents with a client code
        /// must belong to the same client. Documents with an empty code are ignored in that check.
        /// </summary>
        public Documento CriaRecibo(List<Documento> LstDoc, string ModoPag, string serie, string TipoDoc, out string Msg, string ContaBancaria, DateTime DataDocumento, string utilizador, string Observacoes)
        {
            if (TipoDoc == TipoDocumento.RegularizacaoDeAdiantamentos.GetEnumDescription())
            {
                Msg = "Tipo de documento não permitido neste momento";
                return null;
            }
            // Distinct non-empty client codes. Zero means no usable client and more than one means
            // mixed clients, and both abort.
            List<string> temp = LstDoc.FindAll(x => !string.IsNullOrEmpty(x.Cliente.CodEntidade)).Select(x => x.Cliente.CodEntidade).Distinct().ToList();
            if (temp.Count == 0)
            {
                Msg = "Não foi possivel criar o recibo";
                return null;
            }
            if (temp.Count > 1)
            {
                Msg = "O recibo não pode conter documentos de clientes diferentes";
                return null;
            }

            // The client is taken from the first document in the list with a client code.
            DadosCliente clienteNovo = LstDoc.First(x => !string.IsNullOrEmpty(x.Cliente.CodEntidade)).Cliente;
            ClientesService clientesService = new ClientesService(this._dadosAcesso);
            Msg = "";
            // The client is always fetched from the service here, even when IDclienteExterno is
            // already known. Msg carries the lookup error when it returns null.
            DadosCliente cliente = clientesService.GetCliente(clienteNovo.CodEntidade, out Msg);
            if (cliente == null)
            {
                return null;
            }

            Dictionary<string, Domain.SeriesDocs.SIGE.TiposDoc> DicTiposDoc = SeriesDocs.GetTipoDocGalmelio_SIGE();

            if (!DicTiposDoc.ContainsKey(TipoDoc))
            {
                Msg = "Tipo de documento inválido";
                return null;
            }

            long? serieId = GetIdSerie(TipoDoc, serie, DicTiposDoc[TipoDoc]);

            if (!serieId.HasValue)
            {
                Msg = "Série inválida";
                return null;
            }

            // The receipt total is the sum of the document totals rounded to 2 decimals. Example:
            // 100.005 + 50.001 = 150.006 rounds to 150.01.
            double TotalValor = Math.Round(LstDoc.Sum(x => x.TotalDocumento),2);

            //IR BUSCAR O MODO DE PAGAMENTO
            long IdModoPagamento = 0;
            // The payment mode is only required when the total is positive. Otherwise
            // IdModoPagamento stays 0.
            if (TotalValor > 0)
            {
                var LstModosPagementos = GetModosPagamento(ref Msg);
                ModosPagamento mp = LstModosPagementos.Find(x => x.CodMov == ModoPag);

                if (mp == null)
                {
                    Msg = "Modo de pagamento inválido";
                    return null;
                }
                IdModoPagamento = Utils.TryLong(mp.IdExterno);
            }

            // Issuing a receipt changes pending amounts, so the shared cache is dropped before the
            // request is sent.
            if (DicIdDocValorPendente != null)
            {
                DicIdDocValorPendente.Clear();
                DicIdDocValorPendente = null;
            }


            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/CriarRecibo");
            // A new Documento is built for the receipt. The settled documents are passed
            // separately to ToSIGERecibo.
            Documento doc = new Documento(clienteNovo, new List<LinhasDocumento>());
            doc.TipoDocumento = TipoDoc;
            doc.Serie = serie;
            doc.Obs = Observacoes;

            // Same rule as the other documents: today's midnight is replaced by the current time.
            if (DataDocumento == DateTime.Today)
            {
                DataDocumento = DateTime.Now;
            }
            doc.DataDoc = DataDocumento;

            Documento.SIGE doc_SIGE = doc.ToSIGERecibo(Utils.TryLong(cliente.IDclienteExterno), serieId.Value, IdModoPagamento, LstDoc);

            APIResponse<SIGEResponse<Documento.SIGE>> apiDocSIGE = ws.POST_DadosV2<SIGEResponse<Documento.SIGE>>(doc_SIGE);

            if (apiDocSIGE.Dados == null)
            {
                Msg = apiDocSIGE.Message;
                return null;
            }
            if (!apiDocSIGE.Dados.Ok)
            {
                Msg = apiDocSIGE.Dados.Message;
                return null;
            }

            doc.TotalDocumento = apiDocSIGE.Dados.Value.Total;
            doc.TipoDocExterno = TipoDoc;
            doc.SetDadosGravacao(apiDocSIGE.Dados.Value.DocumentoID.ToString(), apiDocSIGE.Dados.Value.Numero, "", apiDocSIGE.Dados.Value.DataDoc, apiDocSIGE.Dados.Value.DataCriacao, "");
            return doc;
        }
        /// <summary>
        /// Função que cria o ficheiro SAFT para o intervalo pedido
        /// </summary>
        /// <param name="DataInicial">Data inicial do ficheiro SAFT</param>
        /// <param name="DataFinal">Data do final do ficheiro SAFT</param>
        /// <param name="Tipo">0-SAF-T;1-SAF-Local</param>
        /// <param name="Msg">Retornar o erro caso tenha algum</param>
        /// <param name="NomeFicheiro">Nome do ficheiro no fim</param>
        /// <param name="saftRecibos">Gerar saft em formato Recibos</param>
        /// <returns>Array de bytes com o ficheiro. Nulo caso de erro</returns>
        public byte[] CriarSAFT(DateTime DataInicial, DateTime DataFinal, int Tipo, out string Msg, out string NomeFicheiro, bool saftRecibos)
        {
            Msg = "";
            // File name example: a start on 1 March and an end on 31 March of one year give
            // SAFT_01-03-<year>_31-03-<year>.xml. It is set even when the call fails.
            NomeFicheiro = String.Format("SAFT_{0}_{1}.xml", DataInicial.ToString("dd-MM-yyyy"), DataFinal.ToString("dd-MM-yyyy"));

            // The receipts variant is refused before any request is made.
            if (saftRecibos)
            {
                Msg = "Opção ainda não está disponivel";
                return null;
            }

            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/GerarSAFT");
            // IsAgt is always true and the series is left empty, so every series in the range is
            // included.
            var dados = new { DataIni = DataInicial, DataFim = DataFinal, IsAgt = true, Serie = "" };
            APIResponse<SIGEResponse<string>> apiDocSIGE = ws.POST_DadosV2<SIGEResponse<string>>(dados);

            if (apiDocSIGE.Dados == null)
            {
                Msg = "Não foi possivel descarregar o SAFT";
                return null;
            }
            if (!apiDocSIGE.Dados.Ok)
            {
                Msg = apiDocSIGE.Dados.Message;
                return null;
            }
            // The service answers with a download address rather than the file. It is fetched in a
            // second request with the same Basic credentials.
            RestClient restClient = new RestClient(apiDocSIGE.Dados.Value);
            restClient.Authenticator = new HttpBasicAuthenticator(this._dadosAcesso.Nif, this._dadosAcesso.Secret);
            RestRequest request = new RestRequest(Method.GET);
            return restClient.DownloadData(request);
        }
        /// <summary>
        /// Função que solicita ao Configurador a lista de pedidos feitos pelo Shop Downloader e devolve a lista só com os pedidos que já foram egetrados 
        /// </summary>
        /// <param name="ListaGuids">Lista dos pedidos a vrificar</param>
        /// <param name="Mocambique">Se é servidor em modo Mocambique</param>
        /// <returns>Lista com os aprovados</returns>
        public List<DocRequestInfo> VerificarPedidos(List<GuidPedidos> ListaGuids, bool Mocambique)
        {
            // Returns only the guids the service maps to a document id that also appears in the
            // history. Unknown guids are left out.
            List<DocRequestInfo> lstIdsDoc_Aprovados = new List<DocRequestInfo>();
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/GetDCGuidIdDocumentoRecuperacao");
            List<string> GuidsNovos = ListaGuids.Select(x => x.Guid).ToList();
            APIResponse<SIGEResponse<Dictionary<string, long>>> apiRes = ws.POST_DadosV2<SIGEResponse<Dictionary<string, long>>>(GuidsNovos);
            // An empty or failed lookup returns an empty list rather than null.
            if (apiRes.Dados == null || apiRes.Dados.Value.Count == 0)
            {
                return lstIdsDoc_Aprovados;
            }
            List<string> lstLongIdsDoc = apiRes.Dados.Value.Select(x => x.Value.ToString()).ToList();
            DadosFiltro filtroDocs = new DadosFiltro(lstLongIdsDoc);
            Dictionary<string, DocumentosHistorico> dicIdDocDocInfo = new Dictionary<string, DocumentosHistorico>();

            string Msg = "";
            List<DocumentosHistorico> lstDocs = GetDocumentosHistorico(ref Msg, filtroDocs);
            foreach (var doc in lstDocs)
            {
                // When the history repeats an id, the first entry is kept.
                if (!dicIdDocDocInfo.ContainsKey(doc.Iddoc))
                {
                    dicIdDocDocInfo.Add(doc.Iddoc, doc);
                }
            }


            foreach (var iddocumento in apiRes.Dados.Value.Keys)
            {
                // The guid is the key and the document id the value. Both are put into the
                // DocRequestInfo.
                string id = apiRes.Dados.Value[iddocumento].ToString();
                if (dicIdDocDocInfo.ContainsKey(id))
                {
                    var docInfo = dicIdDocDocInfo[id];
                    lstIdsDoc_Aprovados.Add(new DocRequestInfo(iddocumento, id, docInfo.TipoDoc, docInfo.Serie, docInfo.NumDoc, docInfo.ValorTotal, "", true));
                }
            }
            return lstIdsDoc_Aprovados;
        }
        /// <summary>
        /// Imprimir uma lista de Documentos de Venda em bits
        /// </summary>
        /// <param name="LstDocs">Lista de documentos para imprimir</param>
        /// <param name="IdVia">1-Original, 2-Duplicado, 3-QuadrduplicadoTriplicado</param>
        /// <param name="A5">Tamanho A5</param>
        /// <param name="ComLogotipo">se ira adicionar o logotipo</param>
        /// <param name="IBAN">Banco</param>
        /// <param name="cnnIdent">Configurações</param>
        /// <param name="txaEuroMetical">Valor que ira aparecer no rodapé para converter euros para metical</param>
        /// <returns>Array de bytes com os documentos</returns>
        public byte[] ImprimirListaDocumentosVenda(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            List<Stream> itextPdfs = ImprimirListaDocumentosVendaS(LstDocs, IdVia, A5, ComLogotipo, IBAN, cnnIdent, txaEuroMetical);


            // Null is returned when no document could be printed. Failed prints are skipped, not
            // reported.
            if (itextPdfs.Count > 0)
            {
                //JuntarVariosPDFsNumSo
                return Utils.JuntarVariosPDFsNumSo(itextPdfs);
            }
            return null;
        }
        /// <summary>
        /// Imprimir uma lista de Documentos de Venda em bits
        /// </summary>
        /// <param name="LstDocs">Lista de documentos para imprimir</param>
        /// <param name="IdVia">1-Original, 2-Duplicado, 3-QuadrduplicadoTriplicado</param>
        /// <param name="A5">Tamanho A5</param>
        /// <param name="ComLogotipo">se ira adicionar o logotipo</param>
        /// <param name="IBAN">Banco</param>
        /// <param name="cnnIdent">Configurações</param>
        /// <param name="txaEuroMetical">Valor que ira aparecer no rodapé para converter euros para metical</param>
        /// <returns>Lista de stream</returns>
        public List<Stream> ImprimirListaDocumentosVendaS(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            List<Stream> itextPdfs = new List<Stream>();
            foreach (var DocItem in LstDocs)
            {
                string Msg = "";
                var b = ImprimirDocumentos(DocItem, A5, ComLogotipo, IBAN, cnnIdent, IdVia, txaEuroMetical, ref Msg);
                // Documents whose print returned null are skipped without a message, so the output
                // can hold fewer PDFs than LstDocs.
                if (b != null)
                {
                    Stream itextPdf = new MemoryStream(b);
                    itextPdfs.Add(itextPdf);
                }
            }
            return itextPdfs;
        }
        /// <summary>
        /// Função que retorna em bytes a lista de documentos que foram passados como parametro
        /// </summary>
        /// <param name="LstDocs">Lista de documentos para imprimir</param>
        /// <param name="IdVia">1-Original, 2-Duplicado, 3-QuadrduplicadoTriplicado</param>
        /// <param name="A5">Tamanho A5 ?</param>
        /// <param name="ComLogotipo">Com logotipo ?</param>
        /// <returns></returns>
        public byte[] ImprimirListaDocumentosRecibo(List<Domain.Recibos> LstDocs, int IdVia, bool A5, bool ComLogotipo)
        {
            List<Stream> itextPdfs = new List<Stream>();
            foreach (var DocItem in LstDocs)
            {
                var b = ImprimirRecibo(DocItem, A5, ComLogotipo, IdVia);
                if (b != null)
                {
                    Stream itextPdf = new MemoryStream(b);
                    itextPdfs.Add(itextPdf);
                }
            }
            if (itextPdfs.Count > 0)
            {
                return Utils.JuntarVariosPDFsNumSo(itextPdfs);
            }
            return null;
        }
        /// <summary>
        /// Função que recupera os dados do documento AUL passado como parametro
        /// </summary>
        /// <param name="Doc">Documento AUL para recuperar os dados</param>
        /// <param name="Msg">Mensagem a devolver</param>
        /// <returns>Documento AUL</returns>
        public DocumentoLiquidacao RecuperaAUL_FaturaRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            Msg = "";
            return new DocumentoLiquidacao();
        }
        /// <summary>
        /// Função que devolve os dados de um certo documento
        /// </summary>
        /// <param name="CodTipoDoc">Ex: FA</param>
        /// <param name="Serie">Ex: 2016</param>
        /// <param name="Numero">Ex: 1</param>
        /// <param name="Msg">Mensagem a devolver</param>
        /// <returns>Documento ou nula</returns>
        public Documento GetDadosDocumento(string CodTipoDoc, string Serie, int Numero, out string Msg)
        {
            Msg = "";
            return null;
        }
        /// <summary>
        /// Função que devolve os extratos dos documentos da conta corrente de um cliente
        /// </summary>
        /// <param name="NIF">Para devolver são documentos de um cliente</param>
        /// <param name="DataInicio">Data Inicio do filtro</param>
        /// <param name="DataFim">Data Fim do filtro</param>
        /// <param name="Msg">Mensagem a devolver</param>
        /// <returns>Lista de documentos da conta corrent de um cliente</returns>
        public List<ExtratoDocumentosContaCorrente> GetExtratoDocumentosContaCorrente(string NIF, DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            List<ExtratoDocumentosContaCorrente> lstContaCorrent = new List<ExtratoDocumentosContaCorrente>();
            Msg = "";

            List<string> NIFs = null;
            bool mostraTodos = true;
            // An empty NIF means every client (mostraTodos). Otherwise the filter holds that
            // single NIF.
            if (!string.IsNullOrEmpty(NIF))
            {
                NIFs = new List<string>();
                NIFs.Add(NIF);
                mostraTodos = false;
            }
            // The statement covers FA, FR, ND, NC, RE, DI, DIC and RAD, filtered by document date.
            DadosFiltro dadosFiltro = new DadosFiltro(NIFs, DataInicio, DataFim, mostraTodos, new List<string>() { TipoDocumento.Fatura.GetEnumDescription(), TipoDocumento.FaturaRecibo.GetEnumDescription(),
                TipoDocumento.NotaDeDebito.GetEnumDescription(), TipoDocumento.NotaDeCredito.GetEnumDescription(), TipoDocumento.Recibo.GetEnumDescription(), "DI", "DIC", TipoDocumento.ReciboDeAdiantamentos.GetEnumDescription() },
                null, DadosFiltro.DataPesquisa.DataDoc);

            List<DocumentosHistorico> lstDocs = GetDocumentosHistorico(ref Msg, dadosFiltro);

            foreach (var doc in lstDocs)
            {
                // The fourth date is always DateTime.MinValue and the date list is always empty.
                lstContaCorrent.Add(new ExtratoDocumentosContaCorrente(doc.Iddoc, doc.DataDoc, doc.DataVenc, DateTime.MinValue, doc.GetNomeDoc(), doc.ValorTotal, doc.ValorPendente, doc.Entidade, doc.NumDoc,
                    doc.TipoDoc, doc.Serie, doc.NomeEnt, doc.ModoPag, doc.filial, doc.ValorDesconto, doc.Anulado, new List<DateTime>(), doc.Entidade, doc.NIF));
            }
            return lstContaCorrent;
        }
        /// <summary>
        /// Faz a anulação de um documento no sistema de faturação 
        /// </summary>
        /// <param name="Doc">Documento</param>
        /// <param name="Msg">Mensagem de retorno</param>
        /// <returns>True caso o documento seja anulado</returns>
        public bool AnularRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            return AnulaDoc(Doc.IDdoc, out Msg);
        }
        public APIResponse<Documento> EstornarRecibo(DocumentoLiquidacao Doc)
        {
            // Only clears the shared pending-amount cache. It sends nothing to the service and
            // returns an empty response.
            if (DicIdDocValorPendente != null)
            {
                DicIdDocValorPendente.Clear();
                DicIdDocValorPendente = null;
            }
            return new APIResponse<Documento>();
        }
        /// <summary>
        /// Faz a anulação de um documento no sistema de faturação 
        /// </summary>
        /// <param name="_idDoc">Id do documento</param>
        /// <param name="Msg">Mensagem de retorno</param>
        /// <returns>True caso o documento seja anulado</returns>
        public bool AnulaDoc(string _idDoc, out string Msg)
        {
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/CancelarDocumento");
            // A non-numeric id becomes whatever TryLong returns and is still sent.
            var dados = new { Id = Utils.TryLong(_idDoc) };
            Msg = "";
            APIResponse<SIGEResponse<Documento.SIGE>> apiDocSIGE = ws.POST_DadosV2<SIGEResponse<Documento.SIGE>>(dados);
            if (apiDocSIGE.Dados == null)
            {
                Msg = apiDocSIGE.Message;
                return false;
            }
            if (!apiDocSIGE.Dados.Ok)
            {
                Msg = apiDocSIGE.Dados.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Faz a anulação de um documento no sistema de faturação 
        /// </summary>
        /// <param name="_idDoc">Id do documento</param>
        /// <param name="Msg">Mensagem de retorno</param>
        /// <returns>True caso o documento seja anulado</returns>
        public bool AnulaNotaLancamento(string _idDoc, out string Msg)
        {
            // Notes are cancelled through the same endpoint as any other document.
            return AnulaDoc(_idDoc, out Msg);
        }
        /// <summary>
        /// Função que retorna as linhas de todos os documentos pendentes do sistema de faturação
        /// </summary>
        /// <param name="Msg">Mensagem a ser retornada</param>
        /// <returns>A lista com as liinhas pendentes do sistema de faturação</returns>
        public List<LinhaPendentes> GetLinhasPendentes(out string Msg)
        {
            Msg = "";
            return new List<LinhaPendentes>();
        }
        /// <summary>
        /// Função que retorna as linhas de todos os documentosPendentes de um cliente
        /// </summary>
        /// <param name="Nif">O nif do cliente a devolver as linhas dos documentos pendentes</param>
        /// <param name="Msg">Mensagem a ser retornada</param>
        /// <returns>A lista com as liinhas pendentes do sistema de faturação</returns>
        public List<LinhaPendentes> GetLinhasPendentes(string Nif, out string Msg)
        {
            Msg = "";
            return new List<LinhaPendentes>();
        }
        /// <summary>
        /// Funão que retorna as séries do sistema de faturação
        /// </summary>
        /// <param name="Msg">Msg a retornar</param>
        /// <returns>Lista das séries existentes no sistema de faturação</returns>
        public List<SeriesDocs.SIGEsimplificado> GetSeries(out string Msg, List<string> lstTipos)
        {
            List<SeriesDocs.SIGEsimplificado> lstSeries = new List<SeriesDocs.SIGEsimplificado>();
            Dictionary<string, Domain.SeriesDocs.SIGE.TiposDoc> DicTiposDoc = SeriesDocs.GetTipoDocGalmelio_SIGE();

            WsService ws = null;
            Msg = "";

            // Series ids already added. A series returned for more than one requested type is
            // listed once.
            HashSet<long> lstIDsSeries = new HashSet<long>();

            // Types missing from the map are skipped without a message.
            foreach (string item in lstTipos)
            {
                if (DicTiposDoc.ContainsKey(item))
                {
                    ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/GetSeries?TipoDocumento=" + (long)DicTiposDoc[item]);
                    APIResponse<SIGEResponse<List<Domain.SeriesDocs.SIGEsimplificado>>> apiDocs = ws.GET_GeralV2<SIGEResponse<List<SeriesDocs.SIGEsimplificado>>>();

                    // A failure for one type adds a line to Msg and moves on, so Msg can hold
                    // several lines while the list still holds the other types.
                    if (apiDocs.Dados == null || !apiDocs.Success)
                    {
                        Msg += apiDocs.Message + Environment.NewLine;
                        continue;
                    }
                    //Filtra os resultados que já existiem na lista e que não venham do tipo de documento meu pedido
                    foreach (var serieSIGE in apiDocs.Dados.Value)
                    {
                        // Keeps only series whose type is one of the requested codes, since the
                        // service may also return series of other codes.
                        if (!lstIDsSeries.Contains(serieSIGE.Id) && lstTipos.Contains(serieSIGE.TipoDocumento))
                        {
                            lstSeries.Add(serieSIGE);
                            lstIDsSeries.Add(serieSIGE.Id);
                        }
                    }
                }
            }

            return lstSeries;
        }
        /// <summary>
        /// Função que retorna o id de uma série de acordo com a sigla e o tipo de documento
        /// </summary>
        /// <param name="serie">Sigla da série</param>
        /// <param name="tipoDoc">Tipo de documento da série</param>
        /// <returns>id da série</returns>
        private long? GetIdSerie(string tipoDoc, string serie, Domain.SeriesDocs.SIGE.TiposDoc tipo)
        {
            // Looks up a series by acronym, document code and numeric type. The service's value is
            // returned as it is, so null means not found or a failed lookup.
            string dados = string.Format("FaturacaoAPI/Documentos/GetIDSerieBySiglaCodigoTipo?sigla={0}&codigoDocumento={1}&tipoDocumento={2}", serie, tipoDoc, (int)tipo);
            WsService ws = new WsService(this._dadosAcesso, dados);
            APIResponse<SIGEResponse<long?>> res = ws.GET_GeralV2<SIGEResponse<long?>>();
            return res.Dados != null ? res.Dados.Value : null;
        }
        /// <summary>
        /// Função que devolve as séries do tipo FA, NC e ND
        /// </summary>
        /// <param name="Msg">Msg a retornar</param>
        /// <returns>Lista de series</returns>
        public List<SeriesDocs> GetSeriesTipoDOC(out string Msg)
        {
            List<SeriesDocs> lstSeries = new List<SeriesDocs>();
            // FA, NC and ND only.
            List<SeriesDocs.SIGEsimplificado> lstSIGE = GetSeries(out Msg, new List<string>() { "FA", "NC", "ND" });
            foreach (var item in lstSIGE)
            {
                lstSeries.Add(item.ToSerieDocs(item.Id.ToString()));
            }
            return lstSeries;
        }
        /// <summary>
        /// Função que devolve as séries do tipo RE e RGA
        /// </summary>
        /// <param name="Msg">Msg a retornar</param>
        /// <returns>Lista de series</returns>
        public List<Domain.SeriesDocs> GetSeriesTipoDOCRE(out string Msg)
        {
            List<SeriesDocs> lstSeries = new List<SeriesDocs>();
            // RE and RGA only.
            List<SeriesDocs.SIGEsimplificado> lstSIGE = GetSeries(out Msg, new List<string>(){ "RE", "RGA" }); 
            foreach (var item in lstSIGE)
            {
                lstSeries.Add(item.ToSerieDocs(item.Id.ToString()));
            }
            return lstSeries;
        }
        /// <summary>
        /// Função que devolve as Linhas dos documentos recibos que tem todos os valores a 0 e que nao sejam anulados
        /// </summary>
        /// <param name="DataInicio">Filtro pela data Inicio do documento</param>
        /// <param name="DataFim">Filtro pela data Fim do documento</param>
        /// <param name="Msg">Msg a devolver</param>
        /// <returns>Lista de linhas recibo</returns>
        public List<LinhasLiq> GetLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            Msg = "";
            return new List<LinhasLiq>();
        }
        /// <summary>
        /// Função que devolve as Linhas dos documentos pendentes do ficheiro
        /// </summary>
        /// <param name="DataInicio">Filtro pela data Inicio do documento</param>
        /// <param name="DataFim">Filtro pela data Fim do documento</param>
        /// <param name="Msg">Mensagem a retornar</param>
        /// <returns>Lista de linhas pendentes</returns>
        public List<LinhaPendentes> GetLinhasDocumentos(DateTime DataInicio, DateTime DataFim, out string Msg)
        {

            Msg = "";
            // FA, NC, ND and FR documents with no date field applied to the search.
            DadosFiltro dadosFiltroGetHis = new DadosFiltro(null, DataInicio, DataFim, true,
                new List<string>() { TipoDocumento.Fatura.GetEnumDescription(), TipoDocumento.NotaDeCredito.GetEnumDescription(), TipoDocumento.NotaDeDebito.GetEnumDescription(), TipoDocumento.FaturaRecibo.GetEnumDescription() }, null, DadosFiltro.DataPesquisa.Nenhum);

            List<DocumentosHistorico> lstHistorico = GetDocumentosHistorico(ref Msg, dadosFiltroGetHis);
            if (lstHistorico.Count == 0)
            {
                return new List<LinhaPendentes>();
            }

            // All document ids from the history go to the batched line lookup.
            List<string> lstDocsIds = lstHistorico.Select(x => x.Iddoc).ToList();
            APIResponse<List<LinhaPendentes>> apiRes = GetLinhasDocumentos(lstDocsIds);

            // Any batch failure discards all lines here and returns an empty list.
            if (apiRes.Dados == null || !apiRes.Success)
            {
                return new List<LinhaPendentes>();
            }
            return apiRes.Dados;
        }
        /// <summary>
        /// Função que devolve as Linhas dos documentos passados como parametro
        /// </summary>
        /// <param name="LstIdsDoc">Ids dos documentos</param>
        /// <returns>Lista de linhas pendentes</returns>
        public APIResponse<List<LinhaPendentes>> GetLinhasDocumentos(List<string> LstIdsDoc)
        {
            APIResponse<List<LinhaPendentes>> apiResponse = new APIResponse<List<LinhaPendentes>>();
            List<long> lgLstIdsDoc = new List<long>();
            foreach (var item in LstIdsDoc)
            {
                var lg = Utils.TryLong(item);
                // Ids that fail to parse (TryLong gives 0) are skipped. If none remain, the result
                // is an empty list with BadRequest.
                if (lg != 0)
                {
                    lgLstIdsDoc.Add(lg);
                }
            }
            if (lgLstIdsDoc.Count == 0)
            {
                apiResponse.SetValores(new List<LinhaPendentes>(), false, "", "", HttpStatusCode.BadRequest);
                return apiResponse;
            }

            // Ids are sent in batches of at most 2000 per request. Example: 4500 ids give three
            // calls with 2000, 2000 and 500 ids.
            List<List<long>> lstSplit = Utils.GetSplittedList(lgLstIdsDoc, 2000);
            List<LinhaPendentes> lstLinhas = new List<LinhaPendentes>();
            HashSet<string> lstMensagens = new HashSet<string>();

            foreach (var item in lstSplit)
            {
                WsService ws2 = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/GetDetalhes");
                APIResponse<SIGEResponse<List<LinhaPendentes.SIGE>>> apiResponseLP = ws2.POST_DadosV2<SIGEResponse<List<LinhaPendentes.SIGE>>>(item);
                // A failed batch is skipped and its message recorded, and the remaining batches
                // still run. The result keeps the lines from the successful batches.
                if (apiResponseLP.Dados == null)
                {
                    lstMensagens.Add(apiResponseLP.Message);
                    continue;
                }
                if (apiResponseLP.Dados.Value == null || !apiResponseLP.Dados.Ok)
                {
                    lstMensagens.Add(apiResponseLP.Dados.Message);
                    continue;
                }
                foreach (var itemLP in apiResponseLP.Dados.Value)
                {
                    lstLinhas.Add(itemLP.ToLinhaPendendes());
                }
            }
            string Msg = "";
            bool Sucesso = true;
            // Any failed batch sets Success to false while the status stays OK. Callers must check
            // Success, not only StatusCode. Identical messages appear once because a HashSet holds
            // them.
            if (lstMensagens.Count > 0)
            {
                Msg = string.Join(Environment.NewLine, lstMensagens);
                Sucesso = false;
            }
            apiResponse.SetValores(lstLinhas, Sucesso, Msg, "", HttpStatusCode.OK);
            return apiResponse;
        }
        /// <summary>
        /// Faz a ultima data dos documentos que são passados como no filtro
        /// </summary>
        /// <param name="Msg">Mensagem de erro a retornar se ouver</param>
        /// <param name="docsSeries">tipos de documentos e series a pesquisar</param>
        /// <returns>Lista das datas dos ultimos documentos</returns>
        public List<DataUltimoDocumento> DaUltimaDataDocumento(out string Msg, List<DocSerie> docsSeries, TipoDocumento TP)
        {
            Msg = "";
            return new List<DataUltimoDocumento>();
        }
        /// <summary>
        /// Função que devolve a lista de documentos anulados ou terminados
        /// </summary>
        /// <param name="Msg">Mensagem a devolver</param>
        /// <returns>Lista de documentos no estado anulados ou terminados</returns>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(out string Msg)
        {
            Msg = "";
            return new List<EstadoDocumento>();
        }
        /// <summary>
        /// Função que devolve a naureza de cada documento
        /// </summary>
        /// <param name="Msg">Mensagem de erro</param>
        /// <returns>Lista de doumento com o tipo de documento e a sigla a dizer se é debitos ou creditos</returns>
        public List<TipoDocNatureza> GetNaturezaDocs(out string Msg)
        {
            // Fixed list with no service call. D marks debit documents and C credit documents, and
            // RE and REC both count as receipts.
            Msg = "";
            List<TipoDocNatureza> lstNaturezaDocs = new List<TipoDocNatureza>();
            lstNaturezaDocs.Add(new TipoDocNatureza("FA", "Fatura", "D"));
            lstNaturezaDocs.Add(new TipoDocNatureza("FR", "Fatura/Recibo", "D"));
            lstNaturezaDocs.Add(new TipoDocNatureza("NC", "Nota de crédito", "C"));
            lstNaturezaDocs.Add(new TipoDocNatureza("ND", "Nota de débito", "D"));
            lstNaturezaDocs.Add(new TipoDocNatureza("RE", "Recibo", "C"));
            lstNaturezaDocs.Add(new TipoDocNatureza("REC", "Recibo", "C"));
            lstNaturezaDocs.Add(new TipoDocNatureza("RAD", "Recibo de adiantamento", "C"));
            lstNaturezaDocs.Add(new TipoDocNatureza("DI", "Documento Interno", "D"));
            lstNaturezaDocs.Add(new TipoDocNatureza("DIC", "Doc. interno crédito", "C"));
            lstNaturezaDocs.Add(new TipoDocNatureza("RGA", "Regularização de adiantamentos", "C"));
            return lstNaturezaDocs;
        }
        public List<string> GetCAE(out string Msg)
        {
            Msg = "";
            return new List<string>();
        }
        /// <summary>
        /// Returns the pending amount and total of each document id. Duplicate ids are removed
        /// first. Unless ForceReload is set, ids already in the shared cache come from memory and
        /// only the others go to the service. Example: Ids ["1","2","1"] with "1" cached gives
        /// IdsAux ["2"], so one request for id 2, and the result holds both 2 and 1.
        /// </summary>
        public List<ValorPendente> ValorPendente(List<string> Ids, bool ForceReload, out string Msg)
        {
            Msg = "";
            Ids = Ids.Distinct().ToList();
            List<ValorPendente> lstValorPendente = new List<ValorPendente>();
            // With ForceReload, IdsAux is the full distinct list and the cache is not read.
            List<string> IdsAux = Ids;
            if (!ForceReload)
            {
                // Case-insensitive, to match the comparer of the cache dictionary below.
                HashSet<string> hIds = new HashSet<string>(Ids, StringComparer.OrdinalIgnoreCase);
                if (DicIdDocValorPendente == null)
                {
                    DicIdDocValorPendente = new Dictionary<string, ValorPendente>(StringComparer.OrdinalIgnoreCase);
                }
                // Ids not yet cached. If this is empty, the service is not called at all.
                IdsAux = Ids.FindAll(IdDoc => !DicIdDocValorPendente.ContainsKey(IdDoc));
                lstValorPendente = DicIdDocValorPendente.Where(x => hIds.Contains(x.Key)).Select(y => y.Value).ToList();
                if (IdsAux.Count == 0)
                {
                    return lstValorPendente;
                }
            }

            List<ValorPendente> lstValorPendenteAux = new List<ValorPendente>();
            List<long> lonIds = new List<long>();
            foreach (var item in IdsAux)
            {
                var lon = Utils.TryLong(item);
                // Ids that do not parse to a positive number are dropped silently and get no entry
                // in the result.
                if (lon > 0)
                {
                    lonIds.Add(lon);
                }
            }
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/GetDocumentosPorPagarDocumentos");

            APIResponse<SIGEResponse<List<DocumentosHistorico.SIGE>>> apiRes = ws.POST_DadosV2<SIGEResponse<List<DocumentosHistorico.SIGE>>>(lonIds);
            // Msg always ends up holding the transport message, even when the call succeeds.
            Msg = apiRes.Message;
            if (apiRes.Dados == null || apiRes.Dados.Value == null)
            {
                return lstValorPendenteAux;
            }
            if (!apiRes.Dados.Ok)
            {
                return lstValorPendenteAux;
            }
            foreach (var item in apiRes.Dados.Value)
            {
                ValorPendente val = new ValorPendente();
                val.IdDoc = item.DocumentoID.ToString();
                val.Pendente = item.ValorPorPagar;
                val.TotalDocumento = item.Total.Value;
                lstValorPendenteAux.Add(val);
            }
            // Cached entries are appended after the fresh ones, so the result holds both sources.
            lstValorPendenteAux.AddRange(lstValorPendente);

            // The cache is only written when it already exists. A forced reload made before any
            // non-forced call leaves nothing cached.
            if (DicIdDocValorPendente != null)
            {
                foreach (var item in lstValorPendenteAux)
                {

                    if (!DicIdDocValorPendente.ContainsKey(item.IdDoc))
                    {
                        DicIdDocValorPendente.Add(item.IdDoc, item);
                    }
                    else
                    {
                        // Overwrites existing entries, so a forced reload refreshes stale cached
                        // values.
                        DicIdDocValorPendente[item.IdDoc] = item;
                    }
                }
            }
            return lstValorPendenteAux;
        }
        /// <summary>
        /// Função que devolve as notas de débito do sistema de faturação
        /// </summary>
        /// <param name="Msg">Mensagem a ser retornada</param>
        /// <returns>Lista de notas de débito</returns>
        public List<ExtratoDocumentosContaCorrente> GetNotasLancamento(out string Msg)
        {
            Msg = "";
            return new List<ExtratoDocumentosContaCorrente>();
        }
        /// <summary>
        /// Função que devolve uma lista de documnentos que estejam pendentes e que pertenca a um cliente
        /// Nos documentos irá chamar a linhas do documento para associar os dados da multa.
        /// </summary>
        /// <returns>Lista de documentos preenchida com os dados necessários para fazer o calculo da taxa de multa</returns>
        public List<DocumentosPendentes> GetDocumentosPendentesParaMultas()
        {
            ClientesService clientesserive = new ClientesService(_dadosAcesso);
            // The range runs from 1 January 2000 to one year ahead, so every pending document is
            // covered.
            DateTime mais1Ano = DateTime.Now.AddYears(1);
            DateTime DataIni = new DateTime(2000, 1, 1);
            string Msg = "";
            List<DocumentosPendentes> lstDocumentosPendentes = clientesserive.GetPendentes(out Msg, DataIni, mais1Ano);

            // Only pending invoices (FA) are used for late-payment fees.
            List<DocumentosPendentes> lstFaturas = lstDocumentosPendentes.FindAll(x => x.TipoDoc == "FA");
            if (lstFaturas.Count == 0)
            {
                return new List<DocumentosPendentes>();
            }

            List<string> lstDocsIds = lstFaturas.Select(x => x.IdDoc).Distinct().ToList();
            APIResponse<List<LinhaPendentes>> lstLinhaPendentes = GetLinhasDocumentos(lstDocsIds);
            // Without the lines of every invoice the fines cannot be computed, so nothing is returned.
            if (!lstLinhaPendentes.Success)
            {
                return new List<DocumentosPendentes>();
            }

            Dictionary<string, List<LinhaPendentes>> dicLinhasDocs = new Dictionary<string, List<LinhaPendentes>>();
            foreach (var item in lstLinhaPendentes.Dados)
            {
                //Nao considerar as linhas PR0006 - Multas por atraso
                if (item.Referencia == "PR0006")
                {
                    continue;
                }
                // Groups the lines by document id.
                if (!dicLinhasDocs.ContainsKey(item.IdDoc))
                {
                    dicLinhasDocs.Add(item.IdDoc, new List<LinhaPendentes>());
                }
                dicLinhasDocs[item.IdDoc].Add(item);
            }
            //Ir buscar as linhas das faturas pendentes
            foreach (var item in lstFaturas)
            {
                // Every invoice gets a list, empty when it has no lines left after the filter.
                item.LinhasPendentes = new List<LinhaPendentes>();
                if (dicLinhasDocs.ContainsKey(item.IdDoc))
                {
                    item.LinhasPendentes = dicLinhasDocs[item.IdDoc]; ;
                }
            }
            return lstFaturas;
        }

        public List<ModosPagamento> GetModosPagamento(ref string Msg)
        {
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/GetModosPagamento");
            APIResponse<SIGEResponse<List<ModosPagamento.SIGE>>> apiRes = ws.GET_GeralV2<SIGEResponse<List<ModosPagamento.SIGE>>>();
            // Msg first takes the transport message and, once data arrived, the service's own
            // message.
            Msg = apiRes.Message;
            if (apiRes.Dados == null)
            {
                return new List<ModosPagamento>();
            }
            Msg = apiRes.Dados.Message;
            return Domain.ModosPagamento.SIGE.ToModosPagamento(apiRes.Dados.Value);
        }

        public List<CodigosIVA> GetCodigosIVA(ref string Msg)
        {
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Produtos/GetIva");
            APIResponse<SIGEResponse<List<Domain.CodigosIVA.SIGE>>> apiRes = ws.GET_GeralV2<SIGEResponse<List<Domain.CodigosIVA.SIGE>>>();
            // Same message rule as GetModosPagamento.
            Msg = apiRes.Message;
            if (apiRes.Dados == null)
            {
                return new List<CodigosIVA>();
            }
            Msg = apiRes.Dados.Message;
            return Domain.CodigosIVA.SIGE.ToCodigosIVA(apiRes.Dados.Value);
        }

        public List<ContasBancarias> GetContasBancarias(ref string Msg)
        {
            Msg = "";
            return new List<ContasBancarias>();
        }
        public List<DocumentosHistorico> GetDocumentosHistorico(ref string Msg, DadosFiltro Filtro)
        {
            List<DocumentosHistorico> LstDocs = new List<DocumentosHistorico>();
            Msg = "";
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/GetHistoricoDocumentos");
            // The filter is turned into the service's format before posting.
            Domain.DadosFiltro.SIGE dados = Filtro.ToSige();
            APIResponse<SIGEResponse<List<DocumentosHistorico.SIGE>>> apiRes = ws.POST_DadosV2<SIGEResponse<List<DocumentosHistorico.SIGE>>>(dados);
            Msg = apiRes.Message;
            if (apiRes.Dados == null || apiRes.Dados.Value == null)
            {
                return LstDocs;
            }
            Msg = apiRes.Dados.Message;
            //Converter para lista de documentos
            foreach (var item in apiRes.Dados.Value)
            {
                LstDocs.Add(item.ToDocumentoHistorico());
            }
            // Results are ordered by introduction date, whatever order the service returned.
            LstDocs = LstDocs.OrderBy(x => x.DataIntroducao).ToList();            
            return LstDocs;
        }
        public List<ContaCorrenteEstruturadaV2> GetContaCorrente(ref string Msg, DadosFiltro Filtro)
        {
            Msg = "";
            Services.FaturacaoService fs = new Services.FaturacaoService();
            string ent = "";
            // Only the first entity of the filter is used, and only when IgnorarLstEntidades is
            // false. Otherwise the empty string is passed.
            if (Filtro.LstEntidades != null && Filtro.LstEntidades.Count > 0 && !Filtro.IgnorarLstEntidades)
            {
                ent = Filtro.LstEntidades.First();
            }

            // Read from the local database through FaturacaoService, not from the web service.
            List<ContaCorrenteEstruturada> LstDados = fs.GetContaCorrenteGeral(DBASE.BaseService.DBFactory.ConnectionString, ent, Filtro.DataInicio, Filtro.DataFim, true);
            List<ContaCorrenteEstruturadaV2> LstContaCorrente = new List<ContaCorrenteEstruturadaV2>();
            foreach (ContaCorrenteEstruturada item in LstDados)
            {
                ContaCorrenteEstruturadaV2 item2 = new ContaCorrenteEstruturadaV2();
                // Double values are cast to decimal for the V2 structure.
                item2.LinhaCabecalho = new LinhaPrincipalContaCorrente((decimal)item.LinhaCabecalho.Credito, (decimal)item.LinhaCabecalho.Debito, (decimal)item.LinhaCabecalho.Saldo, item.LinhaCabecalho.NifCliente, item.LinhaCabecalho.NomeCliente);
                item2.LinhasDetalhe = new List<LinhaContaCorrente>();
                foreach (ContaCorrente item3 in item.LinhasDetalhe)
                {
                    DateTime DataDoc = DateTime.MinValue;
                    // A null document date becomes DateTime.MinValue.
                    if (item3.DataDoc != null)
                    {
                        DataDoc = item3.DataDoc.Value;
                    }
                    item2.LinhasDetalhe.Add(new LinhaContaCorrente((decimal)item3.Credito, (decimal)item3.Debito, (decimal)item3.Saldo, item3.Documento, DataDoc, item3.TipoDoc, item3.Serie, item3.Numero,
                        item3.IdDoc, item3.Pendente, item3.Incobravel));
                }
                LstContaCorrente.Add(item2);
            }
            return LstContaCorrente;
        }
        public List<Liquidacao> GetLiquidacoes(ref string Msg)
        {
            Msg = "";

            bool mostraTudo = true;
            // All clients' receipts (RE) with no date limits.
            DadosFiltro dadosFiltroGetHis = new DadosFiltro(null, mostraTudo, new List<string>() { TipoDocumento.Recibo.GetEnumDescription() }, null);

            List<DocumentosHistorico> lstHistorico = GetDocumentosHistorico(ref Msg, dadosFiltroGetHis);

            List<Liquidacao> lstLiquidacao = new List<Liquidacao>();
            foreach (var doc in lstHistorico)
            {
                lstLiquidacao.Add(new Liquidacao(doc.NomeEnt, doc.NIF, doc.Iddoc, doc.Entidade, doc.DataDoc, doc.TipoDoc, doc.Serie,
                        doc.NumDoc, doc.ValorTotal, doc.DataUltimaActualizacao, doc.ModoPag, "", doc.DataIntroducao));
            }

            return lstLiquidacao;
        }

        public List<Liquidacao> GetLiquidacoesIds(List<string> idsRecibo)
        {
            string Msg = "";
            List<Liquidacao> lstLiquidacao = new List<Liquidacao>();

            // With no ids it returns an empty list without a service call, rather than a filter
            // with no ids.
            if (idsRecibo == null || idsRecibo.Count == 0)
            {
                return lstLiquidacao;
            }

            bool mostraTudo = true;
            DadosFiltro dadosFiltroGetHis = new DadosFiltro(null, mostraTudo, new List<string>() { TipoDocumento.Recibo.GetEnumDescription() }, idsRecibo);

            List<DocumentosHistorico> lstHistorico = GetDocumentosHistorico(ref Msg, dadosFiltroGetHis);

            foreach (var doc in lstHistorico)
            {
                lstLiquidacao.Add(new Liquidacao(doc.NomeEnt, doc.NIF, doc.Iddoc, doc.Entidade, doc.DataDoc, doc.TipoDoc, doc.Serie,
                        doc.NumDoc, doc.ValorTotal, doc.DataUltimaActualizacao, doc.ModoPag, "", doc.DataIntroducao));
            }

            return lstLiquidacao;
        }

        public List<Liquidacao> GetLiquidacoes(ref string Msg, string CodEntidade)
        {
            Msg = "";
            // Receipts of one client only, because mostraTudo is false.
            DadosFiltro dadosFiltroGetHis = new DadosFiltro(new List<string>() { CodEntidade },
                false, new List<string>() { TipoDocumento.Recibo.GetEnumDescription() }, null);

            List<DocumentosHistorico> lstHistorico = GetDocumentosHistorico(ref Msg, dadosFiltroGetHis);

            List<Liquidacao> lstLiquidacao = new List<Liquidacao>();
            foreach (var doc in lstHistorico)
            {
                lstLiquidacao.Add(new Liquidacao(doc.NomeEnt, doc.NIF, doc.Iddoc, doc.Entidade, doc.DataDoc, doc.TipoDoc, doc.Serie,
                        doc.NumDoc, doc.ValorTotal, doc.DataUltimaActualizacao, doc.ModoPag, "", doc.DataIntroducao));
            }

            return lstLiquidacao;
        }
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg)
        {
            Msg = "";

            DocumentosServiceV3 docService = new DocumentosServiceV3(this._dadosAcesso);
            // Delegates to DocumentosServiceV3 with no id filter.
            return docService.GetLinhasLiquidacoes(ref Msg, null);

        }
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, string CodEntidade)
        {
            Msg = "";
            // Finds the client's receipt ids first, then asks DocumentosServiceV3 for their lines.
            // With no receipts, V3 is not called.
            List<Liquidacao> lstLiquidacao = GetLiquidacoes(ref Msg, CodEntidade);
            if (lstLiquidacao == null || lstLiquidacao.Count == 0)
            {
                return new List<LinhasLiquidacao>();
            }
            List<string> lstIds = lstLiquidacao.Select(x => x.IdRecibo).ToList();


            DocumentosServiceV3 docService = new DocumentosServiceV3(this._dadosAcesso);
            return docService.GetLinhasLiquidacoes(ref Msg, lstIds);

        }


        public List<DocumentosHistorico> GetListaDocumentosAgendas(ref string Msg, int AnoLetivo)
        {
            Msg = "";
            return new List<DocumentosHistorico>();
        }
        /// <summary>
        /// Função que devolve o Id de um tipo de documento passado como parametro a função
        /// </summary>
        /// <param name="tipoDoc">Tipo de Documento, eg: FT</param>
        /// <returns>Id do tipo do documento</returns>
        public long? GetIdTipoDoc(string tipoDoc)
        {
            Dictionary<string, Domain.SeriesDocs.SIGE.TiposDoc> DicTiposDoc = SeriesDocs.GetTipoDocGalmelio_SIGE();

            // Unknown codes return null without a service call.
            if (!DicTiposDoc.ContainsKey(tipoDoc))
            {
                return null;
            }

            int ExternoTipoTrans = (int)DicTiposDoc[tipoDoc];

            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/GetIDTipoDocumentoByTipo?tipoDocumento=" + ExternoTipoTrans);
            APIResponse<SIGEResponse<List<Domain.NamedItem>>> idSerieRes = ws.GET_GeralV2<SIGEResponse<List<Domain.NamedItem>>>();
            if (idSerieRes.Dados == null)
            {
                return null;
            }
            if (idSerieRes.Dados.Value == null || idSerieRes.Dados.Value.Count == 0)
            {
                return null;
            }
            // The service returns every document type of that numeric type. The one whose Name
            // exactly equals the code is chosen.
            NamedItem namedItem = idSerieRes.Dados.Value.Find(x => x.Name == tipoDoc);
            if (namedItem == null)
            {
                return null;
            }
            return namedItem.ID;
        }
        /// <summary>
        /// Função que cria uma mão ou atualiza a série de documentos de venda
        /// </summary>
        /// <param name="Msg">Mensagem a ser retornada se ouver erros</param>
        /// <param name="InfoSerie">Informação da SeriesDocs que devera ser gravada</param>
        /// <returns></returns>
        public SeriesDocs GravaSerieDocumentoVenda(out string Msg, SeriesDocs InfoSerie)
        {
            // Saves or updates a series and copies the returned id into IdExterno of the same
            // instance. On failure it returns null and Msg stays empty.
            Msg = "";
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/SaveSerie");
            SeriesDocs.SIGEcompleto dados = InfoSerie.ToSIGECompleto();
            APIResponse<SIGEResponse<long?>> apiRes = ws.POST_DadosV2<SIGEResponse<long?>>(dados);
            if (apiRes.Dados == null || !apiRes.Dados.Ok)
            {
                return null;
            }
            Msg = apiRes.Dados.Message;
            if (apiRes.Dados.Value != null)
            {
                InfoSerie.IdExterno = apiRes.Dados.Value.ToString();
            }
            return InfoSerie;
        }
        /// <summary>
        /// Função que cria uma mão ou atualiza a série de documentos de recibos
        /// </summary>
        /// <param name="Msg">Mensagem a ser retornada se ouver erros</param>
        /// <param name="InfoSerie">Informação da SeriesDocs que devera ser gravada</param>
        /// <returns></returns>
        public SeriesDocs GravaSerieDocumentoRecibo(out string Msg, SeriesDocs InfoSerie)
        {
            // Same endpoint and rules as GravaSerieDocumentoVenda.
            Msg = "";
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/SaveSerie");
            SeriesDocs.SIGEcompleto dados = InfoSerie.ToSIGECompleto();
            APIResponse<SIGEResponse<long?>> apiRes = ws.POST_DadosV2<SIGEResponse<long?>>(dados);
            if (apiRes.Dados == null || !apiRes.Dados.Ok)
            {
                return null;
            }
            Msg = apiRes.Dados.Message;
            if (apiRes.Dados.Value != null)
            {
                InfoSerie.IdExterno = apiRes.Dados.Value.ToString();
            }
            return InfoSerie;
        }
        /// <summary>
        /// Função que cria uma mão ou atualiza a série de documentos de pendentes
        /// </summary>
        /// <param name="Msg">Mensagem a ser retornada se ouver erros</param>
        /// <param name="InfoSerie">Informação da SeriesDocs que devera ser gravada</param>
        /// <returns></returns>
        public SeriesDocs GravaSerieDocumentoPendente(out string Msg, SeriesDocs InfoSerie)
        {
            Msg = "";
            WsService ws = new WsService(this._dadosAcesso, "FaturacaoAPI/Documentos/SaveSerie");
            SeriesDocs.SIGEcompleto dados = InfoSerie.ToSIGECompleto();

            // A series with no resolved type is saved as an internal document series. This covers
            // the on-the-fly series that CriaPendente creates.
            if(dados.TiposDocumento == Domain.SeriesDocs.SIGE.TiposDoc.Indefinido)
            {
                dados.TiposDocumento = Domain.SeriesDocs.SIGE.TiposDoc.DocumentoInterno;
            }

            APIResponse<SIGEResponse<long?>> apiRes = ws.POST_DadosV2<SIGEResponse<long?>>(dados);
            if (apiRes.Dados == null || !apiRes.Dados.Ok)
            {
                return null;
            }
            Msg = apiRes.Dados.Message;
            if (apiRes.Dados.Value != null)
            {
                InfoSerie.IdExterno = apiRes.Dados.Value.ToString();
            }
            return InfoSerie;
        }

        public APIResponse<bool> DocumentoExportadoSAFT(string IdDoc)
        {
            APIResponse<bool> apiResponse = new APIResponse<bool>();
            // Always reports success with the value false.
            apiResponse.SetValores(false, true, "", "", HttpStatusCode.OK);
            return apiResponse;
        }

        public APIResponse<string> DataTipoDocumentoAUL(string TipoDoc)
        {
            return new APIResponse<string>();
        }
    }
}
