/*
 * Reads and saves the general configuration through the V2 API, and orders payment methods by a
 * preferred list of codes. The constructor also loads access record 1 and replaces a missing
 * record, or a null WsUrl, with empty values. GetConfiguracoesGerais returns a new empty
 * configuration when none is stored.
 */
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using Faturacao.API.V1;

namespace Faturacao.Services
{
    public class ConfiguracoesGeraisService
    {
        private API.V2.APIConfiguracoesGerais APIConfiguracoesGerais;
        private AcessoAoServico ApiAcesso;
        AcessoServico DadosAcesso;
        string CnnIdent;

        public ConfiguracoesGeraisService(string cnnIdent)
        {
            CnnIdent = cnnIdent;
            APIConfiguracoesGerais = new API.V2.APIConfiguracoesGerais(CnnIdent);
            ApiAcesso = new AcessoAoServico(CnnIdent);
            DadosAcesso = ApiAcesso.Get(1);
            if (DadosAcesso == null)
            {
                DadosAcesso = new AcessoServico(0, "", "", "", false, false);
            }
            if (DadosAcesso.WsUrl == null)
            {
                DadosAcesso.WsUrl = "";
            }
        }

        public Faturacao.ExternalServices.Domain.ConfiguracoesGerais GetConfiguracoesGerais()
        {
            var m = APIConfiguracoesGerais.Get();
            if (m == null)
                return new Faturacao.ExternalServices.Domain.ConfiguracoesGerais()
                { };

            return m;
        }

        public Faturacao.ExternalServices.Domain.ConfiguracoesGerais SaveConfiguracoesGerais(Faturacao.ExternalServices.Domain.ConfiguracoesGerais conf)
        {
            return APIConfiguracoesGerais.Save(conf);
        }

        /// <summary>
        /// Modes whose CodMov appears in OrdemUsar come first, in that order, and the remaining
        /// modes follow in their original order. Example: order MB, NU with modes NU, CC, MB gives
        /// MB, NU, CC. Codes with no match are skipped, and Find takes only the first mode for each
        /// code.
        /// </summary>
        public static List<ModosPagamento> OrdenaModoPagamento(List<string> OrdemUsar, List<ModosPagamento> ListaModos)
        {
            List<ModosPagamento> res = new List<ModosPagamento>();

            foreach (string Cod in OrdemUsar)
            {
                ModosPagamento doc = ListaModos.Find(x => x.CodMov == Cod);
                if (doc != null)
                {
                    res.Add(doc);
                }
            }

            res.AddRange(ListaModos.Except(res));

            return res;
        }
    }
}
