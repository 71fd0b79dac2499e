/*
 * Passes the AcessoServico to FamiliasBase, also keeps it in a private field, and adds no members.
 */
using Faturacao.DBASE;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Familias
{
    public class WsFamiliasService : FamiliasBase
    {
        private AcessoServico DadosAcesso;

        public WsFamiliasService(AcessoServico DadosAcesso) : base(DadosAcesso)
        {
            this.DadosAcesso = DadosAcesso;
        }


    }
}
