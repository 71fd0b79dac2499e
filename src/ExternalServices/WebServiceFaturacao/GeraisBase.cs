/*
 * Wraps an IGerais proxy obtained from WsGerais.GetService and guards each call against a missing
 * proxy. With the parameterless constructor, Service starts as null. In that case the two NIF
 * access checks build and cache a proxy from the NIF they receive, TesteLigacao returns false with
 * an empty message, and CriaCampoUtilizador returns an empty APIResponse.
 */
using Faturacao.ExternalServices.Domain;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao
{
    public class GeraisBase : IGerais
    {
        private IGerais Service;

        public GeraisBase() { }
        public GeraisBase(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IGerais>(acesso);
        }

        public bool TesteLigacao(out string Msg)
        {
            Msg = "";
            if (Service == null) { return false; }
            return Service.TesteLigacao(out Msg);
        }

        public bool TemAcesso(string NIF)
        {
            // The proxy built here is stored in Service, so later calls reuse it, including calls
            // for a different NIF.
            if (Service == null) {
                AcessoServico dadosAcesso = new AcessoServico(1,NIF,"","",false,false);
                Service = WsGerais.GetService<IGerais>(dadosAcesso);
            }

            if (Service == null) { return false; }
            return Service.TemAcesso(NIF);
        }

        public bool NifTemAcessoMenuFaturacao(string Nif)
        {
            if (Service == null)
            {
                AcessoServico dadosAcesso = new AcessoServico(1, Nif, "", "", false, false);
                Service = WsGerais.GetService<IGerais>(dadosAcesso);
            }

            if (Service == null) { return false; }
            return Service.NifTemAcessoMenuFaturacao(Nif);
        }

        public APIResponse<List<CamposUtilizador>> CriaCampoUtilizador(List<CamposUtilizador> LstCampos)
        {
            if (Service == null) { return new APIResponse<List<CamposUtilizador>>(); }
            return Service.CriaCampoUtilizador(LstCampos);
        }
    }
}
