/*
 * A second document contract with batch queries over lists of document or receipt ids, and
 * settings operations. These cover current-account types, payment modes, rounding decimals and
 * series communication. Most methods wrap results in APIResponse. A few still return a message
 * through ref or out Msg. It does not inherit IDocumentosV2, so a class offering both contracts
 * implements each separately.
 */
using System;
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    public interface IDocumentosV3
    {
        /// <summary>
        /// Filters settlement lines by receipt ids, while the next method filters them by document
        /// ids.
        /// </summary>
        List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, List<string> LstIdsRecibo);

        List<LinhasLiquidacao> GetLinhasLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs);

        List<DocumentoRecibo> GetLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs);

        List<EstadoDocumento> GetDocsAnuladosOuTerminados(List<string> LstIdsDocs, out string Msg);

        /// <summary>
        /// Msg is passed by ref, so the caller must assign it first.
        /// </summary>
        Boolean VerificarSeEstaAProcessarDocumentosVenda( ref string Msg);

        APIResponse<TipoDocNatureza> GravaTipoDocContaCorrente(TipoDocNatureza Dados);

        APIResponse<List<LinhaPendentes>> GetLinhasForamTranformadas(List<string> LstIdsDoc);

        APIResponse<Dictionary<String, String>> GetMotivosEstorno();

        APIResponse<DeclaracaoRendimentos> GetDeclaracaoRendimentosAnual(DadosFiltro Dados);

        APIResponse<ModosPagamento> GravaModoPagamento(ModosPagamento Dados);

        APIResponse<Dictionary<string, string>> GetPaises();

        APIResponse<List<SeriesDocs>> GetSeriesTesouraria(string tipoDoc);

        APIResponse<int> GetCasasDecimaisArredondamento();

        APIResponse<Dictionary<string, string>> GetTiposParaDocumentosContaCorrente();

        APIResponse<TipoDocNatureza> GetTipoDocContaCorrente(string tipo);

        /// <summary>
        /// Stores the credentials that ComunicarSeries and GetComunicacaoSeries below work with.
        /// </summary>
        APIResponse<string> SaveCredenciasComunicacaoSerie(Credenciais info);

        APIResponse<List<SeriesDocs>> ComunicarSeries(List<DocSerie> lst);

        APIResponse<List<SeriesDocs>> GetComunicacaoSeries(DateTime datainicio, DateTime datafim);

        APIResponse<List<DocRequisicoes>> GetRequisicoes(DadosFiltro filtro);
    }
}
