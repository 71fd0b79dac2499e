/*
 * Saves FacLog entries through an APIFacLog built from a connection identifier; the constructor
 * also loads access record 1 for that connection.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;


namespace Faturacao.Services
{
    public class FacLogService
    {
        private Faturacao.API.V2.APIFacLog logAPi;
        private Faturacao.API.V1.AcessoAoServico ApiAcesso;
        private AcessoServico DadosAcesso;

        public FacLogService(string CnnIdent)
        {
            this.logAPi = new Faturacao.API.V2.APIFacLog(CnnIdent);
            ApiAcesso = new Faturacao.API.V1.AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get(1);
            // A missing record is replaced by one with zero, empty strings and false flags, and a
            // null WsUrl becomes empty. As a result, DadosAcesso and its WsUrl are non-null after
            // construction.
            if (DadosAcesso == null) DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            if (DadosAcesso.WsUrl == null) DadosAcesso.WsUrl = "";
        }


        public void GravaLog(FacLog log)
        {
            this.logAPi.Save(log);

        }
    }
}
