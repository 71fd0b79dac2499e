/*
 * Sends catalogue items one by one to an external product web service, using access settings
 * loaded once at construction, and collects the failure messages. An empty result means no failure
 * was reported.
 */
using System;
using System.Collections.Generic;
using Faturacao.DAL;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
namespace Faturacao.Services
{
    public class ProdutosService
    {

        Faturacao.API.V1.ArtigosServicos ApiProdutos;
        Faturacao.API.V1.AcessoAoServico ApiAcesso;
        AcessoServico DadosAcesso;

        public ProdutosService(string CnnIdent)
        {
            ApiProdutos = new Faturacao.API.V1.ArtigosServicos(CnnIdent);
            ApiAcesso = new Faturacao.API.V1.AcessoAoServico(CnnIdent);
            // Read only once, here, so a later Save elsewhere does not refresh this copy. A
            // missing record is replaced by an empty one with Id 0, and a null WsUrl becomes an
            // empty string.
            DadosAcesso = ApiAcesso.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false,false);
            }
            if (DadosAcesso.WsUrl == null)
            {
                DadosAcesso.WsUrl = "";
            }
        }

        public List<Artigos> GetProdutos()
        {
            return   ApiProdutos.Get(false);
        }

        public List<string> CriaProdutosNoPrimavera()
        {
            return CriaProdutosNoPrimavera(GetProdutos());
        }

        public List<string> CriaProdutosNoPrimavera(List<Artigos> LstProdutos)
        {
            List<String> lst = new List<String>();
            // An exception from building the client or from any call stops the loop and appends
            // one generic message after those already gathered.
            try {
                var wsProd = new WsFaturacaoProdutos(DadosAcesso);
                foreach (var Artigo in LstProdutos)
                {

                    var response = wsProd.GuardarProduto(Artigo);
                 
                    if (!response.Success)
                    {
                        lst.Add(response.Message);
                    }
                }
            } catch (Exception) { lst.Add("Não foi possivel guardar o produto. Verifique se as definições estão correctas em Diversos->Faturação->Serviços Externos"); }
            return lst;
        }

    }
}
