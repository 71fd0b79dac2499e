/*
 * Contract for the document side of the billing service. It covers printing to byte arrays or
 * streams, and creating pending, treasury, receipt and sale documents. It also covers SAF-T
 * export, annulment, reversal, and queries for pending lines, series, payment modes, VAT codes,
 * bank accounts, history and current-account data. Results and errors come back in three styles:
 * an out Msg, a ref Msg, or an APIResponse wrapper. Callers must handle whichever style each
 * method uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Faturacao.ExternalServices.Domain;


namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    public interface IDocumentosV2
    {
        /// <summary>
        /// One overload prints from the document object and the other from its id and type. Both
        /// take an IBAN, a connection identifier, IdVia and taxaEuroMetical, and report through ref
        /// Msg.
        /// </summary>
        byte[] ImprimirDocumentos(Domain.Documento Doc, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, int IdVia, double taxaEuroMetical, ref string Msg);
        
        byte[] ImprimirDocumentos(string idDocumento, string tipoDocumento, bool A5, bool ComLogotipo, string IBAN, string connIdent, int IdVia, double taxaEuroMetical, ref string Msg);
        /// <summary>
        /// IdVia is 1 when the caller omits it.
        /// </summary>
        byte[] ImprimirRecibo(Domain.Recibos Rec, bool A5, bool ComLogotipo, int IdVia = 1);

        byte[] ImprimirRecibo(string idDoc, bool A5, bool ComLogotipo, int IdVia = 1);

        Domain.Documento CriaPendente(Domain.Documento Doc, out string Msg);

        Domain.Documento CriaDocumentoTesouraria(Domain.Documento Doc, out string Msg);

        /// <summary>
        /// Returns one receipt document built from a list of documents, using the given payment
        /// mode, series, type, bank account, date, user and notes.
        /// </summary>
        Domain.Documento CriaRecibo(System.Collections.Generic.List<Domain.Documento> LstDoc, string ModoPag, string serie, string TipoDoc, out string Msg, string ContaBancaria, DateTime DataDocumento, string utilizador, string Observacoes);


        Domain.APIResponse<Domain.Documento> CriaDocumento(Domain.Documento Doc,string conIdent,string utilizador);

        /// <summary>
        /// Returns the file contents as bytes and its file name through NomeFicheiro. The
        /// saftRecibos flag and the integer Tipo shape what is exported.
        /// </summary>
        byte[] CriarSAFT(DateTime DataInicial, DateTime DataFinal, int Tipo, out string Msg, out string NomeFicheiro, bool saftRecibos);

        /// <summary>
        /// Checks a list of request GUIDs and returns one info entry per request. The Mocambique
        /// flag is passed through to the check.
        /// </summary>
        List<Domain.DocRequestInfo> VerificarPedidos(List<Domain.GuidPedidos> ListaGuids, bool Mocambique);

        byte[] ImprimirListaDocumentosVenda(List<Domain.Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN,string cnnIdent,double txaEuroMetical);
        /// <summary>
        /// Takes the same inputs as the byte-array variant above but returns a list of streams
        /// instead of one byte array.
        /// </summary>
        System.Collections.Generic.List<System.IO.Stream> ImprimirListaDocumentosVendaS(System.Collections.Generic.List<Domain.Documento> LstDocs, int IdVia, bool A5, bool ComLogotipo, string IBAN, string cnnIdent, double txaEuroMetical);
        byte[] ImprimirListaDocumentosRecibo(System.Collections.Generic.List<Domain.Recibos> LstDocs, int IdVia, bool A5, bool ComLogotipo);
        DocumentoLiquidacao RecuperaAUL_FaturaRecibo(DocumentoLiquidacao Doc, out string Msg);

        Domain.Documento GetDadosDocumento(string CodTipoDoc, string Serie, int Numero, out string Msg);

        List<ExtratoDocumentosContaCorrente> GetExtratoDocumentosContaCorrente(string NIF, DateTime DataInicio, DateTime DataFim, out string Msg);

        /// <summary>
        /// Annulling reports success as a bool plus a message, whereas EstornarRecibo returns its
        /// result inside an APIResponse.
        /// </summary>
        bool AnularRecibo(Domain.DocumentoLiquidacao Doc, out string Msg);


        Domain.APIResponse<Domain.Documento> EstornarRecibo(Domain.DocumentoLiquidacao Doc);
        

        bool AnulaDoc(string _idDoc, out string Msg);
        
        bool AnulaNotaLancamento(string _idDoc, out string Msg);

        /// <summary>
        /// Without a tax number this returns pending lines for everyone; the next overload
        /// restricts them to one Nif.
        /// </summary>
        List<LinhaPendentes> GetLinhasPendentes(out string Msg);

        List<LinhaPendentes> GetLinhasPendentes(string Nif, out string Msg);

        List<SeriesDocs> GetSeriesTipoDOC(out string Msg);

        List<SeriesDocs> GetSeriesTipoDOCRE(out string Msg);

        List<LinhasLiq> GetLinhasRecibosSemValores(DateTime DataInicio, DateTime DataFim, out string Msg);
        /// <summary>
        /// The date-range overload reports through out Msg, while the id-list overload below wraps
        /// its result in an APIResponse.
        /// </summary>
        List<LinhaPendentes> GetLinhasDocumentos(DateTime DataInicio, DateTime DataFim, out string Msg);

        Domain.APIResponse< List<LinhaPendentes>> GetLinhasDocumentos(List<string> LstIdsDoc);


        /// <summary>
        /// Returns the latest document dates for the given document and series pairs, restricted to
        /// one TipoDocumento.
        /// </summary>
        List<DataUltimoDocumento> DaUltimaDataDocumento(out string Msg, List<DocSerie> docsSeries, TipoDocumento TP);

        List<EstadoDocumento> GetDocsAnuladosOuTerminados(out string Msg);

        List<TipoDocNatureza> GetNaturezaDocs(out string Msg);

        List<string> GetCAE(out string Msg);


        /// <summary>
        /// ForceReload asks the implementation to recompute pending values for the listed ids
        /// rather than reuse earlier ones.
        /// </summary>
        List<ValorPendente> ValorPendente(List<string> Ids, bool ForceReload, out string Msg);

        List<ExtratoDocumentosContaCorrente> GetNotasLancamento(out string Msg);


        List<DocumentosPendentes> GetDocumentosPendentesParaMultas();

        /// <summary>
        /// From here most methods take Msg by ref, so the caller must assign Msg before the call,
        /// unlike the out methods above.
        /// </summary>
        List<ModosPagamento> GetModosPagamento(ref string Msg);
        List<CodigosIVA> GetCodigosIVA(ref string Msg);
        List<ContasBancarias> GetContasBancarias(ref string Msg);
        List<DocumentosHistorico> GetDocumentosHistorico(ref string Msg, DadosFiltro Filtro);
        List<ContaCorrenteEstruturadaV2> GetContaCorrente(ref string Msg, DadosFiltro Filtro);
        List<Liquidacao> GetLiquidacoes(ref string Msg);
        List<Liquidacao> GetLiquidacoes(ref string Msg, string CodEntidade);
        List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg);
        List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, string CodEntidade);
        List<DocumentosHistorico> GetListaDocumentosAgendas(ref string Msg, int AnoLetivo);

        /// <summary>
        /// Three separate save methods cover sale, receipt and pending-document series; each
        /// returns the saved SeriesDocs.
        /// </summary>
        SeriesDocs GravaSerieDocumentoVenda(out string Msg, SeriesDocs InfoSerie);
        SeriesDocs GravaSerieDocumentoRecibo(out string Msg, SeriesDocs InfoSerie);
        SeriesDocs GravaSerieDocumentoPendente(out string Msg, SeriesDocs InfoSerie);

        /// <summary>
        /// Reports through APIResponse whether the document with this id has been exported.
        /// </summary>
        APIResponse<Boolean> DocumentoExportadoSAFT(string IdDoc);
        APIResponse<string> DataTipoDocumentoAUL(string TipoDoc);
    }
}
