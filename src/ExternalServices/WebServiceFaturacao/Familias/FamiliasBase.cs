/*
 * Implements IFamilias by handing each family and subfamily read, save and delete straight to
 * another IFamilias obtained for the given access data, passing results and out messages through
 * unchanged.
 */
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Familias
{
    public class FamiliasBase : IFamilias
    {
        IFamilias Service;
        public FamiliasBase(AcessoServico acesso)
        {
            // The concrete service is chosen once here by WsGerais.GetService from the access
            // data; every later call goes to that instance.
            Service = WsGerais.GetService<IFamilias>(acesso);
        }

        public List<Domain.Familias> GetFamilias(out string Msg)
        {
            return Service.GetFamilias(out Msg);
        }

        public void SaveFamilias(Domain.Familias familia, out string Msg)
        {
            Service.SaveFamilias(familia, out Msg);
        }

        public List<Domain.SubFamilias> GetSubFamilias(out string Msg)
        {
            return Service.GetSubFamilias(out Msg);
        }

        public void SaveSubFamilias(Domain.SubFamilias subfamilia, out string Msg)
        {
            Service.SaveSubFamilias(subfamilia, out Msg);
        }

        public string ApagarSubFamilias(Domain.SubFamilias subfamilia, out string Msg)
        {
            return Service.ApagarSubFamilias(subfamilia, out Msg);
        }

        public string ApagarFamilias(Domain.Familias familia, out string Msg)
        {
            return Service.ApagarFamilias(familia, out Msg);
        }
    }
}
