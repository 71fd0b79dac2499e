/*
 * Implements IProdutos by forwarding every call to a service instance that WsGerais.GetService
 * returns for the given access data. Each method passes its arguments and out messages straight
 * through, with no checks, caching or translation. Results and errors therefore come from that
 * underlying service unchanged.
 */
using System.Collections.Generic;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Produtos
{
    public class ProdutosBase : IProdutos
    {
        /// <summary>
        /// Set once in the constructor; every member depends on it.
        /// </summary>
        private IProdutos Service;

        public ProdutosBase(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IProdutos>(acesso);
        }

        public List<Artigos> GetProdutosListaIds(List<string> Lids, out string Msg)
        {
            return Service.GetProdutosListaIds(Lids, out Msg);
        }

        public List<ArtigoExterno> GetLstProdutos(out string Msg)
        {
            return Service.GetLstProdutos(out Msg);
        }

        public List<Artigos> GetProdutos(out string Msg)
        {
            return Service.GetProdutos(out Msg);
        }

        public Artigos GetProduto(string Cod, out string Msg)
        {
            return Service.GetProduto(Cod, out Msg);
        }

        public APIResponse<Artigos> GuardarProduto(Artigos Produto)
        {
            return Service.GuardarProduto(Produto);
        }

        public bool RemoveProduto(string Cod, out string Msg)
        {
            return Service.RemoveProduto(Cod, out Msg);
        }

        public APIResponse<bool> ExistemDocumentosCertificadosArtigo(string Cod)
        {
            return Service.ExistemDocumentosCertificadosArtigo(Cod);
        }
    }
}
