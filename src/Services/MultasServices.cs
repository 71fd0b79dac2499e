/*
 * Wraps the Multa records of one connection, named by cnnIdent, behind get, save and delete calls
 * on APIMultas. The constructor also loads access record 1. When that record is missing it builds
 * a blank one, so DadosAcesso and its WsUrl are not null after construction. The read methods turn
 * null results into empty objects, so callers need no null checks.
 */
using Faturacao.API.V1;
using Faturacao.API.V2;
using Faturacao.DBASE;
using Faturacao.ExternalServices.Domain;
using System.Collections.Generic;

namespace Faturacao.Services
{
    public class MultasServices
    {
        APIMultas APIMultas;
        AcessoAoServico ApiAcesso;
        AcessoServico DadosAcesso;
        string CnnIdent;
        public MultasServices(string cnnIdent)
        {
            CnnIdent = cnnIdent;
            APIMultas = new APIMultas(CnnIdent);
            ApiAcesso = new AcessoAoServico(CnnIdent);
            // A null result falls back to a blank AcessoServico with id 0 and empty strings.
            DadosAcesso = ApiAcesso.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);

            }

            // Keeps WsUrl an empty string rather than null, even when the stored record has none.
            if (DadosAcesso.WsUrl == null)
                DadosAcesso.WsUrl = "";
        }

        public List<Faturacao.ExternalServices.Domain.Multa> GetMultas()
        {
            var res = APIMultas.GetAll();
            // No records gives an empty list rather than null.
            if (res == null)
                return new List<Faturacao.ExternalServices.Domain.Multa>();
            else
                return res;
        }

        public Faturacao.ExternalServices.Domain.Multa GetMulta(int id)
        {
            var res = APIMultas.Get(id);
            // A missing id gives a new, empty Multa instead of null, so callers cannot tell it
            // from a real record by nullness.
            if (res == null)
                return new Faturacao.ExternalServices.Domain.Multa();
            else
                return res;
        }

        public Faturacao.ExternalServices.Domain.Multa SaveMulta(Faturacao.ExternalServices.Domain.Multa multa)
        {
            return APIMultas.Save(multa);
        }

        public void DeleteMulta(Faturacao.ExternalServices.Domain.Multa multa)
        {
            // Only the Id of the given object is used for the delete.
            APIMultas.Delete(multa.Id);
        }
    }
}
