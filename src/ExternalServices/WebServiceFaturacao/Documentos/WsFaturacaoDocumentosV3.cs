/*
 * Inherits all forwarding from DocumentosBaseV3 and also keeps the access data given to its
 * constructor.
 */
namespace Faturacao.ExternalServices.WebServiceFaturacao.Documentos
{
    public class WsFaturacaoDocumentosV3 : DocumentosBaseV3
    {
        AcessoServico DadosAcesso;
        public WsFaturacaoDocumentosV3(AcessoServico DadosAcesso): base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }
        
    }
}
