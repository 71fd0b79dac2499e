/*
 * Forwards every IDocumentosV3 call unchanged to a service proxy. WsGerais.GetService builds that
 * proxy once from the AcessoServico given to the constructor. The class implements the same
 * interface it wraps, so callers can hold it as IDocumentosV3 and subclasses inherit all the
 * forwarding. No method alters arguments or results: ref and out message strings pass straight
 * through, so whatever the proxy writes into Msg is what the caller sees, and APIResponse values
 * come back exactly as the proxy returned them.
 */
using Faturacao.ExternalServices.Domain;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    public class DocumentosBaseV3 : IDocumentosV3
    {
        /// <summary>
        /// Assigned only in the constructor; every method below reads it and none of them tests it
        /// for null.
        /// </summary>
        private IDocumentosV3 Service;
        public DocumentosBaseV3(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IDocumentosV3>(acesso);
        }

        /// <summary>
        /// Takes a list of receipt ids; the next method does the same lookup keyed by document ids
        /// instead.
        /// </summary>
        public List<LinhasLiquidacao> GetLinhasLiquidacoes(ref string Msg, List<string> LstIdsRecibo)
        {
            return Service.GetLinhasLiquidacoes(ref Msg, LstIdsRecibo);
        }

        public List<LinhasLiquidacao> GetLinhasLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            return Service.GetLinhasLiquidacoesDocumento(ref Msg, LstIdsDocs);
        }

        public List<DocumentoRecibo> GetLiquidacoesDocumento(ref string Msg, List<string> LstIdsDocs)
        {
            return Service.GetLiquidacoesDocumento(ref Msg, LstIdsDocs);
        }

        /// <summary>
        /// Here Msg is an out parameter placed after the list, unlike the ref Msg methods around
        /// it, so callers need not initialize it before the call.
        /// </summary>
        public List<EstadoDocumento> GetDocsAnuladosOuTerminados(List<string> LstIdsDocs, out string Msg)
        {
            return Service.GetDocsAnuladosOuTerminados(LstIdsDocs, out Msg);
        }

        /// <summary>
        /// Returns the proxy's bool as given, along with whatever message it writes into Msg.
        /// </summary>
        public bool VerificarSeEstaAProcessarDocumentosVenda(ref string Msg)
        {
            return Service.VerificarSeEstaAProcessarDocumentosVenda(ref Msg);
        }

        public APIResponse<TipoDocNatureza> GravaTipoDocContaCorrente(TipoDocNatureza Dados)
        {
            return Service.GravaTipoDocContaCorrente(Dados);
        }

        public APIResponse<List<LinhaPendentes>> GetLinhasForamTranformadas(List<string> LstIdsDoc)
        {
            return Service.GetLinhasForamTranformadas(LstIdsDoc);
        }

        public APIResponse<Dictionary<string,string>> GetMotivosEstorno()
        {
            return Service.GetMotivosEstorno();
        }

        public APIResponse<DeclaracaoRendimentos> GetDeclaracaoRendimentosAnual(DadosFiltro Dados)
        {
            return Service.GetDeclaracaoRendimentosAnual(Dados);
        }

        public APIResponse<ModosPagamento> GravaModoPagamento(ModosPagamento Dados)
        {
            return Service.GravaModoPagamento(Dados);
        }

        public APIResponse<Dictionary<string, string>> GetPaises()
        {
            return Service.GetPaises();
        }

        /// <summary>
        /// The tipoDoc text is passed as given and nothing here checks or normalizes it.
        /// </summary>
        public APIResponse<List<SeriesDocs>> GetSeriesTesouraria(string tipoDoc)
        {
            return Service.GetSeriesTesouraria(tipoDoc);
        }

        public APIResponse<int> GetCasasDecimaisArredondamento()
        {
            return Service.GetCasasDecimaisArredondamento();
        }

        public APIResponse<Dictionary<string, string>> GetTiposParaDocumentosContaCorrente()
        {
            return Service.GetTiposParaDocumentosContaCorrente();
        }

        public APIResponse<TipoDocNatureza> GetTipoDocContaCorrente(string tipo)
        {
            return Service.GetTipoDocContaCorrente(tipo);
        }

        public APIResponse<string> SaveCredenciasComunicacaoSerie(Credenciais info)
        {
            return Service.SaveCredenciasComunicacaoSerie(info);
        }

        /// <summary>
        /// Sends the DocSerie list as given; the series list that comes back is the proxy's result.
        /// </summary>
        public APIResponse<List<SeriesDocs>> ComunicarSeries(List<DocSerie> lst)
        {
            return Service.ComunicarSeries(lst);
        }

        public APIResponse<List<SeriesDocs>> GetComunicacaoSeries(System.DateTime datainicio, System.DateTime datafim)
        {
            // The two dates are passed through as given and no range check is made here.
            return Service.GetComunicacaoSeries(datainicio,datafim);
        }

        public APIResponse<List<DocRequisicoes>> GetRequisicoes(DadosFiltro filtro)
        {
            return Service.GetRequisicoes(filtro);
        }
    }
}
