using System.Collections.Generic;
using System.Linq;
using Faturacao.Helpers;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Payment mode of the invoicing system: its code (CodMov), description and the id it has there.
    /// </summary>
    public class ModosPagamento
    {
        public string CodMov { get; set; }
        public string Desc { get; set; }
        public string IdExterno { get; set; }

        public ModosPagamento()
        {
            CodMov = "";
            Desc = "";
            IdExterno = "";
        }

        public SIGE ToSige(SIGE.ModoPagamentoTipos tipo)
        {
            return new SIGE() { ID = Utils.TryLong(IdExterno), Codigo = CodMov, Descricao = Desc, Tipo = tipo };
        }

        /// <summary>
        /// Payment mode shape for the SIGE side, with a numeric ID.
        /// </summary>
        public class SIGE
        {
            public enum ModoPagamentoTipos
            {
                Outro = 0
            }

            public long ID { get; set; }
            public string Codigo { get; set; }
            public string Descricao { get; set; }
            public ModoPagamentoTipos Tipo { get; set; }

            public static List<ModosPagamento> ToModosPagamento(List<SIGE> lista)
            {
                return lista.Select(x => new ModosPagamento() { CodMov = x.Codigo, Desc = x.Descricao, IdExterno = x.ID.ToString() }).ToList();
            }
        }
    }
}
