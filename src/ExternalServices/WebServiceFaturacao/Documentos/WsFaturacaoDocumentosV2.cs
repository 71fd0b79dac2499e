/*
 * Adds no behaviour. It passes the access data to DocumentosBaseV2, which resolves the forwarding
 * target, and keeps its own copy in a private field.
 */
using Faturacao.ExternalServices.WebServiceFaturacao.Documentos;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    public class WsFaturacaoDocumentosV2 : DocumentosBaseV2
    {
        private AcessoServico DadosAcesso;
        public WsFaturacaoDocumentosV2(AcessoServico DadosAcesso)
            : base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }
    }

}
