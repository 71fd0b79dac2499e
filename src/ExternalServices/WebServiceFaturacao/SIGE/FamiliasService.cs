using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao.Familias;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.SIGE
{
    public class FamiliasService : IFamilias
    {
        private AcessoServico _dadosAcesso;
        /// <summary>
        /// This is a family name constant exposed to callers.
        /// </summary>
        public const string FAMILIA_GERAL = "Geral";

        public FamiliasService(AcessoServico dadosAcesso)
        {
            _dadosAcesso = dadosAcesso;
        }

        /// <summary>
        /// Obtem a lista de Familias na Fatura SIGE
        /// </summary>
        /// <param name="Msg">Menságem de erro</param>
        /// <returns></returns>
        public List<Domain.Familias> GetFamilias(out string Msg)
        {
            WsService wsService = new WsService(_dadosAcesso, $"FaturacaoAPI/Produtos/GetFamilia");
            var resp = wsService.GET_GeralV2<SIGEResponse<List<NamedItem>>>();
            Msg = resp.Message;

            List<Faturacao.ExternalServices.Domain.Familias> familias = new List<ExternalServices.Domain.Familias>();

            // A null response or a null value list gives an empty list. Msg still carries the
            // server message.
            if (resp.Dados == null || resp.Dados.Value == null)
                return familias;

            Faturacao.ExternalServices.Domain.Familias novaFamillia;
            foreach (var familia in resp.Dados.Value)
            {
                novaFamillia = new ExternalServices.Domain.Familias();
                // The numeric family ID from SIGE becomes the Familia code as a string.
                novaFamillia.Familia = familia.ID.ToString();
                novaFamillia.Descricao = familia.Name;
                familias.Add(novaFamillia);
            }
            return familias;
        }

        /// <summary>
        /// Grava as familias na fatura SIGE
        /// </summary>
        /// <param name="familia">Familias</param>
        /// <param name="Msg">Mensagem</param>
        public void SaveFamilias(Domain.Familias familia, out string Msg)
        {
            Msg = "";
            // Each family needs the IRS sector id for "Outros". If that id cannot be fetched,
            // nothing is saved, Msg says so and familia is left untouched.
            var idSectorIRS = GetIDSectorIRSOutros();
            if (!idSectorIRS.HasValue)
            {               
                Msg = "Não foi possivel gravar a familia. Sector de IRS não foi encontrado";
                return;
            }

            WsService wsService = new WsService(_dadosAcesso, $"FaturacaoAPI/Produtos/SaveOrUpdateFamilia");

            var data = familia.ToSIGE();
            data.refSectorIRS = idSectorIRS;
            var resp = wsService.POST_DadosV2<SIGEResponse<long?>>(data);            
            // The id returned by the server is written back into familia.Familia. When no id comes
            // back, Msg carries the server message and familia.Familia is left as it was.
            Msg = resp.Dados != null ? resp.Dados.Message : resp.Message;
            if (resp.Dados == null || resp.Dados.Value == null)
                return;
            familia.Familia = resp.Dados.Value.Value.ToString();

        }

        /// <summary>
        /// Obtem a lista de SubFamilias na Fatura SIGE
        /// </summary>
        /// <param name="Msg">Menságem de erro</param>
        /// <returns></returns>
        public List<Domain.SubFamilias> GetSubFamilias(out string Msg)
        {
            Msg = "";
            return new List<SubFamilias>();
        }

        /// <summary>
        /// Grava as subfamilias na fatura SIGE
        /// </summary>
        /// <param name="subfamilia">SubFamilias</param>
        /// <param name="Msg">Mensagem</param>
        public void SaveSubFamilias(SubFamilias subfamilia, out string Msg)
        {
            Msg = "";
        }

        /// <summary>
        /// Apaga a subfamilia na fatura SIGE
        /// </summary>
        /// <param name="subfamilia">SubFamilias</param>
        /// <param name="Msg">Mensagem</param>
        public string ApagarSubFamilias(SubFamilias subfamilia, out string Msg)
        {
            Msg = "";
            return "";
        }

        /// <summary>
        /// Apaga a familia na fatura SIGE
        /// </summary>
        /// <param name="familia">Familias</param>
        /// <param name="Msg">Mensagem</param>
        public string ApagarFamilias(Domain.Familias familia, out string Msg)
        {
            Msg = "";
            return "";
        }


        public int? GetIDSectorIRSOutros()
        {
            WsService wsService = new WsService(_dadosAcesso, $"FaturacaoAPI/Produtos/GetIDSectorIRSOutros");            
            var resp = wsService.GET_GeralV2<SIGEResponse<int?>>();            
            
            // A null Dados gives null, which makes SaveFamilias skip the save and say so in Msg.
            if (resp.Dados == null)
                return null;
            
            return resp.Dados.Value;
        }        

    }
}
