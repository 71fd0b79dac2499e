/*
 * Implements IProdutos against the remote FaturacaoAPI through WsService, using the AcessoServico
 * passed to the constructor for every call. Listing and lookup calls hit Produtos/GetProdutos and
 * turn each SIGE item into an Artigos whose external id is its ProdutoID. They return null instead
 * of an empty list when nothing comes back. Saving first fetches the financial profile for "71 -
 * Vendas Normal" and attaches its ID. Removal looks the product up by code before deleting it by
 * its IdExterno. Failures show up in the out Msg or in the APIResponse message and status code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Faturacao.ExternalServices.WebServiceFaturacao.Produtos;
using Faturacao.ExternalServices.Domain;
using Faturacao.Helpers;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class ProdutosService : IProdutos
    {
        public const string COD_PROD_GENERICO = "PROD. GENERICO";
        private AcessoServico _dadosAcesso;

        public ProdutosService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// Fetches the full list and filters it in memory by Referencia. A null from GetProdutos is
        /// passed straight through, with Msg holding its message.
        /// </summary>
        public List<Artigos> GetProdutosListaIds(List<string> Lids, out string Msg)
        {
            Msg = "";
            List<Artigos> Lst = GetProdutos(out Msg);
            if(Lst != null)
            {
                Lst = Lst.FindAll(x => Lids.Contains(x.Referencia));
                return Lst;
            }
            return Lst;
        }
        /// <summary>
        /// Método para ir buscar a lisgta de produtos externos
        /// </summary>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public List<ArtigoExterno> GetLstProdutos(out string Msg)
        {            
            // Sends the same request as GetProdutos, but wraps each Artigos in an ArtigoExterno;
            // null, not an empty list, means no data.
            var Lst = new List<ArtigoExterno>();
            WsService Service = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetProdutos");
            APIResponse<SIGEResponse<List<Artigos.SIGE>>> R = Service.GET_GeralV2<SIGEResponse<List<Artigos.SIGE>>>();
            Msg = R.Message;
            if (R.Dados == null || R.Dados.Value == null || R.Dados.Value.Count == 0) return null;
            
            foreach(Artigos.SIGE p in R.Dados.Value)
            {
                Artigos P = p.ToArtigo(p.ProdutoID.ToString());
                Lst.Add(new ArtigoExterno(P));
            }
            return Lst;
        }
        public List<Artigos> GetProdutos(out string Msg)
        {
            var Lst = new List<Artigos>();
            WsService Service = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetProdutos");
            APIResponse<SIGEResponse<List<Artigos.SIGE>>> R = Service.GET_GeralV2<SIGEResponse<List<Artigos.SIGE>>>();
            Msg = R.Message;
            // Only a non-empty Value yields a list; a missing body and an empty result both return
            // null.
            if (R.Dados != null && R.Dados.Value != null && R.Dados.Value.Count > 0)
            {
                foreach (Artigos.SIGE p in R.Dados.Value)
                {
                    Lst.Add(p.ToArtigo(p.ProdutoID.ToString()));
                }
                return Lst;
            }
            return null;
        }
        /// <summary>
        /// Método para ir buscar um produto atraves da descrição que é igual ao código.
        /// </summary>
        /// <param name="Cod"></param>
        /// <param name="Msg"></param>
        /// <returns></returns>
        public Artigos GetProduto(string Cod, out string Msg)
        {
            // Cod is encoded, so characters such as & or # in it stay part of the code sent.
            WsService Service = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetProdutos?codigo=" + Uri.EscapeDataString(Cod ?? ""));
            APIResponse<SIGEResponse<List<Artigos.SIGE>>> R = Service.GET_GeralV2<SIGEResponse<List<Artigos.SIGE>>>();
            Msg = R.Message;
            if (R.Dados != null && R.Dados.Value != null && R.Dados.Value.Count > 0)
            {
                // When several products come back, only the first is used.
                var p = R.Dados.Value.First();
                Artigos Artigo = p.ToArtigo(p.ProdutoID.ToString());
                return Artigo;
            }
            return null;
        }
        /// <summary>
        /// Método para guardar um produto no SIGE        
        /// </summary>
        /// <param name="Produto">Artigo a Guardar</param>
        /// <returns>Retorna o Artigo com o IdExterno preenchido</returns>
        public APIResponse<Artigos> GuardarProduto(Artigos Produto)
        {
            var R = new APIResponse<Artigos>();
            var LstIdPlano = GetPerfilParaProdutos(new List<string>() { "71 - Vendas Normal" });
            // Without the profile ID the product is not posted, and a BadRequest carrying this
            // message is returned.
            if (LstIdPlano.Count == 0)
            {
                R.SetValores(null, false, "Não foi possivel gravar o produto. Conta necessária para associar não foi encontrada", "", HttpStatusCode.BadRequest);
                return R;                
            }
            Artigos.SIGE Artigo = Produto.ToSIGE(0);
            Artigo.RefProdutoPlanoProfile = LstIdPlano.First().ID;
            WsService Service = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/SaveProduto");
            // The API takes a list, so the single product is posted as a one-item list.
            APIResponse<SIGEResponse<List<string>>> Rt = Service.POST_DadosV2<SIGEResponse<List<string>>>(new List<Artigos.SIGE>() { Artigo });
            // A response with no body is a failure with the transport message.
            if (Rt.Dados == null)
            {
                R.SetValores(null, false, Rt.Message, "", Rt.StatusCode);
                return R;
            }
            if (Rt.Dados.Ok == false)//Se correu mal
            {
                // Error lines in Value are joined by newlines, so ["A", "B"] gives "A" and "B" on
                // separate lines. When Value is null or empty, Dados.Message is used instead.
                string MsgErro = string.Join(Environment.NewLine, Rt.Dados.Value ?? new List<string>());
                if (MsgErro == "")
                    MsgErro = Rt.Dados.Message;
                R.SetValores(null, false, MsgErro, "", HttpStatusCode.BadRequest);
                return R;
            }
            // On success the Produto passed in is returned as is; the Value list from the response
            // is not read.
            R.SetValores(Produto, true, "", "", HttpStatusCode.OK);
            return R;
        }
        private List<NamedItem> GetPerfilParaProdutos(List<string> lstDescricao)
        {
            WsService Service = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/GetPerfilFinanceiro");
            APIResponse<SIGEResponse<List<NamedItem>>> Rt = Service.POST_DadosV2<SIGEResponse<List<NamedItem>>>(lstDescricao);
            // Any failure, whether a missing body, a null Value or Ok false, collapses into an
            // empty list. GuardarProduto treats that the same as no matching profile.
            if (Rt.Dados == null || Rt.Dados.Value == null || !Rt.Dados.Ok) { return new List<NamedItem>(); }
            return Rt.Dados.Value;
        }

        public bool RemoveProduto(string Cod, out string Msg)
        {
            Msg = "";
            Artigos A = GetProduto(Cod, out Msg);
            if (A == null)
                return true;//Se nao existir no SIGE é OK, não existe.

            WsService Service = new WsService(_dadosAcesso, "FaturacaoAPI/Produtos/DeleteProduto");
            // IdExterno is parsed with Utils.TryLong and posted as an object with a single ID
            // property.
            var idArtigo = new { ID = Utils.TryLong(A.IdExterno) };
            APIResponse<SIGEResponse<long>> R = Service.POST_DadosV2<SIGEResponse<long>>(idArtigo);

            // Msg first takes the transport message, then the API's own message when a body came
            // back.
            Msg = R.Message;
            if (R.Dados == null)
                return false;

            Msg = R.Dados.Message;
            return R.Dados.Ok;
        }
        public APIResponse<bool> ExistemDocumentosCertificadosArtigo(string Cod)
        {
            return new APIResponse<bool>();
        }
    }
}
