/*
 * Products web-service client that passes the access data to ProdutosBase and keeps its own
 * reference to it as well.
 */
using Faturacao.ExternalServices.Domain;
using RestSharp;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Produtos
{
    public class WsFaturacaoProdutos : ProdutosBase
    {
        AcessoServico DadosAcesso;

        public WsFaturacaoProdutos(AcessoServico DadosAcesso)
            : base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }


    }

}
