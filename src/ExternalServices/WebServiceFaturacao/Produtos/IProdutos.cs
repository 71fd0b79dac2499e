/*
 * Contract for products: list, fetch by code or id list, save with an APIResponse result, remove,
 * and check whether certified documents reference an article code.
 */
namespace Faturacao.ExternalServices.WebServiceFaturacao.Produtos{
	public interface IProdutos
	{
        System.Collections.Generic.List<Artigos> GetProdutosListaIds(System.Collections.Generic.List<string> Lids, out string Msg);

        System.Collections.Generic.List<ArtigoExterno> GetLstProdutos(out string Msg);

		System.Collections.Generic.List<Artigos> GetProdutos(out string Msg);
		
		Artigos GetProduto(string Cod, out string Msg);
		
        Domain.APIResponse<Artigos> GuardarProduto(Artigos Produto);
		
		bool RemoveProduto(string Cod, out string Msg);

		Domain.APIResponse<bool> ExistemDocumentosCertificadosArtigo(string Cod);
	}
}
