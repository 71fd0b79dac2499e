/*
 * A pass-through implementation of IDocumentosV2. The constructor asks WsGerais.GetService for an
 * IDocumentosV2 built from the given AcessoServico and stores it. Each method then forwards its
 * arguments unchanged to that instance and returns its result. No method adds checks, conversions
 * or error handling, so null handling, exceptions and the Msg text all come from the underlying
 * implementation. The only state is the Service field, which is assigned only in the constructor
 * and used by every method.
 */
using Faturacao.ExternalServices.Domain;
using System;
using System.Collections.Generic;
using System.IO;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    /// <summary>
    /// Because it implements the same interface it forwards to, it can be used anywhere an
    /// IDocumentosV2 is expected, and subclasses such as WsFaturacaoDocumentosV2 inherit the
    /// forwarding unchanged.
    /// </summary>
    public class DocumentosBaseV2 : IDocumentosV2
    {
        /// <summary>
        /// Target of all forwarded calls; if GetService returns null, the first method called
        /// throws NullReferenceException.
        /// </summary>
        private IDocumentosV2 Service;

        /// <summary>
        /// Each new object makes its own GetService call with its own access data and keeps the
        /// result for its lifetime.
        /// </summary>
        public DocumentosBaseV2(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IDocumentosV2>(acesso);
        }

        /// <summary>
        /// Prints from a Documento object, while the overload below takes an id and document type
        /// instead. Msg is passed by ref, so the caller must assign it first and then reads back
        /// whatever the service leaves in it.
        /// </summary>
        public byte[] ImprimirDocumentos(Documento Doc, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            return Service.ImprimirDocumentos(Doc, A5, ComLogotipo, IBAN, cnnIdent, IdVia, taxaEuroMetical, ref Msg);
        }

        public byte[] ImprimirDocumentos(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg)
        {
            return Service.ImprimirDocumentos(idDocumento, tipoDocumento, A5, ComLogotipo, IBAN, connIdent, IdVia, taxaEuroMetical, ref Msg);
        }

        /// <summary>
        /// A caller whose variable is typed as DocumentosBaseV2 gets IdVia 1 when it leaves the
        /// argument out. A caller typed as IDocumentosV2 gets whatever default the interface
        /// declares, because C# takes defaults from the compile-time type.
        /// </summary>
        public byte[] ImprimirRecibo(Domain.Recibos Rec, bool A5, bool ComLogotipo, int IdVia = 1)
        {
            return Service.ImprimirRecibo(Rec, A5, ComLogotipo, IdVia);
        }

        public byte[] ImprimirRecibo(string idDoc, bool A5, bool ComLogotipo, int IdVia = 1)
        {
            return Service.ImprimirRecibo(idDoc, A5, ComLogotipo, IdVia);
        }

        /// <summary>
        /// Reports its outcome through an APIResponse rather than an out Msg, so callers read
        /// errors from the response object.
        /// </summary>
        public APIResponse<Documento> CriaDocumento(Documento Doc, string conIdent, string utilizador)
        {
            return Service.CriaDocumento(Doc, conIdent, utilizador);
        }

        public Documento CriaPendente(Documento Doc, out string Msg)
        {
            return Service.CriaPendente(Doc, out Msg);
        }

        public Documento CriaDocumentoTesouraria(Documento Doc, out string Msg)
        {
            return Service.CriaDocumentoTesouraria(Doc, out Msg);
        }

        /// <summary>
        /// The out Msg sits in the middle of the list, between TipoDoc and ContaBancaria, so
        /// positional callers must keep exactly this order.
        /// </summary>
        public Documento CriaRecibo(List<Documento> LstDoc, string ModoPag, string serie, string TipoDoc, out string Msg, string ContaBancaria, DateTime DataDocumento, string utilizador, string Observacoes)
        {
            return Service.CriaRecibo(LstDoc, ModoPag, serie, TipoDoc, out Msg, ContaBancaria, DataDocumento, utilizador, Observacoes);
        }

        /// <summary>
        /// Returns the file bytes and two out values, the message and the file name. saftRecibos is
        /// passed through untouched, and its effect is decided by the service.
        /// </summary>
        public byte[] CriarSAFT(DateTime DataInicial, DateTime DataFinal, int Tipo, out string Msg, out string NomeFicheiro, bool saftRecibos)
        {
            return Service.CriarSAFT(DataInicial, DataFinal, Tipo, out Msg, out NomeFicheiro, saftRecibos);
        }

        public List<DocRequestInfo> VerificarPedidos(List<GuidPedidos> ListaGuids, bool Mocambique)
        {
            return Service.VerificarPedidos(ListaGuids, Mocambique);
        }

        public byte[] ImprimirListaDocumentosVenda(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            return Service.ImprimirListaDocumentosVenda(LstDocs, IdVia, A5, ComLogotipo, IBAN, cnnIdent, txaEuroMetical);
        }

        /// <summary>
        /// Same inputs as the byte-array version above, but the result is a list of Stream objects,
        /// which are disposable, so whoever consumes them has to dispose them.
        /// </summary>
        public List<Stream> ImprimirListaDocumentosVendaS(List<Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical)
        {
            return Service.ImprimirListaDocumentosVendaS(LstDocs, IdVia, A5, ComLogotipo, IBAN, cnnIdent, txaEuroMetical);
        }

        public byte[] ImprimirListaDocumentosRecibo(List<Domain.Recibos> LstDocs, int IdVia, bool A5, bool ComLogotipo)
        {
            return Service.ImprimirListaDocumentosRecibo(LstDocs, IdVia, A5, ComLogotipo);
        }

        public DocumentoLiquidacao RecuperaAUL_FaturaRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            return Service.RecuperaAUL_FaturaRecibo(Doc, out Msg);
        }

        public Documento GetDadosDocumento(string CodTipoDoc, string Serie, int Numero, out string Msg)
        {
            return Service.GetDadosDocumento(CodTipoDoc, Serie, Numero, out Msg);
        }

        public List<ExtratoDocumentosContaCorrente> GetExtratoDocumentosContaCorrente(string NIF, DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            return Service.GetExtratoDocumentosContaCorrente(NIF, DataInicio, DataFim, out Msg);
        }

        /// <summary>
        /// AnularRecibo returns a bool plus an out Msg, whereas EstornarRecibo below returns an
        /// APIResponse&lt;Documento&gt;. Both take a DocumentoLiquidacao but report results
        /// differently.
        /// </summary>
        public bool AnularRecibo(DocumentoLiquidacao Doc, out string Msg)
        {
            return Service.AnularRecibo(Doc, out Msg);
        }

        public APIResponse<Documento> EstornarRecibo(DocumentoLiquidacao Doc)
        {
            return Service.EstornarRecibo(Doc);
        }

        public bool AnulaDoc(string _idDoc, out string Msg)
        {
            return Service.AnulaDoc(_idDoc, out Msg);
        }

        public bool AnulaNotaLancamento(string _idDoc, out string Msg)
        {
            return Service.AnulaNotaLancamento(_idDoc, out Msg);
        }

        public List<LinhaPendentes> GetLinhasPendentes(out string Msg)
        {
            return Service.GetLinhasPendentes(out Msg);
        }

        public List<LinhaPendentes> GetLinhasPendentes(string Nif, out string Msg)
        {
            return Service.GetLinhasPendentes(Nif, out Msg);
        }

        public List<SeriesDocs> GetSeriesTipoDOC(out string Msg)
        {
            return Service.GetSeriesTipoDOC(out Msg);
        }

        public List<SeriesDocs> GetSeriesTipoDOCRE(out string Msg)
        {
            return Service.GetSeriesTipoDOCRE(out Msg);
        }

        public List<LinhasLiq> GetLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            return Service.GetLinhasRecibosSemValores(DataInicio, DataFim, out Msg);
        }

        public List<LinhaPendentes> GetLinhasDocumentos(DateTime DataInicio, DateTime DataFim, out string Msg)
        {
            return Service.GetLinhasDocumentos(DataInicio, DataFim, out Msg);
        }

        /// <summary>
        /// Shares its name with the date-range overload above, but it is keyed by document ids and
        /// reports through an APIResponse instead of an out Msg.
        /// </summary>
        public APIResponse<List<LinhaPendentes>> GetLinhasDocumentos(List<string> LstIdsDoc)
        {
            return Service.GetLinhasDocumentos(LstIdsDoc);
        }

        /// <summary>
        /// Msg comes first here, before the inputs, so positional calls must start with the out
        /// argument.
        /// </summary>
        public List<DataUltimoDocumento> DaUltimaDataDocumento(out string Msg, List<DocSerie> docsSeries, TipoDocumento TP)
        {
            return Service.DaUltimaDataDocumento(out Msg, docsSeries, TP);
        }

        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(out string Msg)
        {
            return Service.GetDocsAnuladosOuTerminados(out Msg);
        }

        public List<TipoDocNatureza> GetNaturezaDocs(out string Msg)
        {
            return Service.GetNaturezaDocs(out Msg);
        }

        public List<string> GetCAE(out string Msg)
        {
            return Service.GetCAE(out Msg);
        }

        /// <summary>
        /// Ids and ForceReload go through unchanged; this class holds no state of its own that
        /// ForceReload could affect.
        /// </summary>
        public List<ValorPendente> ValorPendente(List<string> Ids, bool ForceReload, out string Msg)
        {
            return Service.ValorPendente(Ids, ForceReload, out Msg);
        }

        public List<ExtratoDocumentosContaCorrente> GetNotasLancamento(out string Msg)
        {
            return Service.GetNotasLancamento(out Msg);
        }

        public List<DocumentosPendentes> GetDocumentosPendentesParaMultas()
        {
            return Service.GetDocumentosPendentesParaMultas();
        }

        /// <summary>
        /// From here to GetListaDocumentosAgendas, Msg is taken by ref instead of out. The variable
        /// must be assigned before the call, and the service can read the value passed in as well
        /// as replace it.
        /// </summary>
        public List<ModosPagamento> GetModosPagamento(ref string Msg)
        {
            return Service.GetModosPagamento(ref Msg);
        }

        public List<CodigosIVA> GetCodigosIVA(ref string Msg)
        {
            return Service.GetCodigosIVA(ref Msg);
        }

        public List<ContasBancarias> GetContasBancarias(ref string Msg)
        {
            return Service.GetContasBancarias(ref Msg);
        }

        public List<DocumentosHistorico> GetDocumentosHistorico(ref string Msg, DadosFiltro Filtro)
        {
            return Service.GetDocumentosHistorico(ref Msg, Filtro);
        }

        public List<ContaCorrenteEstruturadaV2> GetContaCorrente(ref string Msg, DadosFiltro Filtro)
        {
            return Service.GetContaCorrente(ref Msg, Filtro);
        }

        public List<Liquidacao> GetLiquidacoes(ref string Msg)
        {
            return Service.GetLiquidacoes(ref Msg);
        }

        public List<Liquidacao> GetLiquidacoes(ref string Msg, string CodEntidade)
        {
            return Service.GetLiquidacoes(ref Msg, CodEntidade);
        }

        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg)
        {
            return Service.GetLinhasLiquidacoes(ref Msg);
        }

        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, string CodEntidade)
        {
            return Service.GetLinhasLiquidacoes(ref Msg, CodEntidade);
        }

        public List<DocumentosHistorico> GetListaDocumentosAgendas(ref string Msg, int AnoLetivo)
        {
            return Service.GetListaDocumentosAgendas(ref Msg, AnoLetivo);
        }

        /// <summary>
        /// The three Grava methods share one shape: out Msg, then a SeriesDocs. Each returns the
        /// object the service hands back, which is not necessarily InfoSerie itself.
        /// </summary>
        public SeriesDocs GravaSerieDocumentoVenda(out string Msg, SeriesDocs InfoSerie)
        {
            return Service.GravaSerieDocumentoVenda(out Msg, InfoSerie);
        }

        public SeriesDocs GravaSerieDocumentoRecibo(out string Msg, SeriesDocs InfoSerie)
        {
            return Service.GravaSerieDocumentoRecibo(out Msg, InfoSerie);
        }

        public SeriesDocs GravaSerieDocumentoPendente(out string Msg, SeriesDocs InfoSerie)
        {
            return Service.GravaSerieDocumentoPendente(out Msg, InfoSerie);
        }

        /// <summary>
        /// Like DataTipoDocumentoAUL below, this wraps its single result in an APIResponse, so both
        /// success and value are read from the response.
        /// </summary>
        public APIResponse<bool> DocumentoExportadoSAFT(string IdDoc)
        {
            return Service.DocumentoExportadoSAFT(IdDoc);
        }
        
        public APIResponse<string> DataTipoDocumentoAUL(string TipoDoc)
        {
            return Service.DataTipoDocumentoAUL(TipoDoc);
        }

    }

}
