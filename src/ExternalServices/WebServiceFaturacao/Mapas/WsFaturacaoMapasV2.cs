/*
 * Provides the MapasBase map listings and service calls under its own type. It hands the access
 * data to the base constructor, which resolves the service, and also keeps its own copy in
 * DadosAcesso.
 */
using System.ServiceModel;
using RestSharp;
using Faturacao.ExternalServices.WebServiceFaturacao;
using ServiceStack.Text;
using Faturacao.Helpers;
using ServiceStack.OrmLite;
using Faturacao.DAL;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Mapas
{
    /// <summary>
    /// Classe que faz acesso aos métodos que retornam MAPAS
    /// </summary>
    public class WsFaturacaoMapasV2 : MapasBase
    {
        private AcessoServico DadosAcesso; 
       

        public WsFaturacaoMapasV2(AcessoServico DadosAcesso): base (DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;           
        }
    }

    
}
