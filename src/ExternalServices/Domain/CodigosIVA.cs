/*
 * Describes a VAT code with its rate and exemption data. The nested SIGE class converts an
 * external id/name/value record into this form.
 */
using System.Collections.Generic;
namespace Faturacao.ExternalServices.Domain{
	public class CodigosIVA
	{
        public string CodIva { get; set; }
        public string Descricao { get; set; }
        public double Taxa { get; set; }
        public string MotivoIsencao { get; set; }
        public string TipoTaxa { get; set; }
        public string CodigoMotivoIsencao { get; set; }
	
        /// <summary>
        /// Every string starts empty and the rate zero, so a default instance has no null fields.
        /// </summary>
        public CodigosIVA()
        {
            this.CodIva = "";
            this.Descricao = "";
            this.Taxa = 0;
            this.MotivoIsencao = "";
            this.TipoTaxa = "";
            this.CodigoMotivoIsencao = "";
        }

        public CodigosIVA(string CodIVA, string Descricao, double Taxa, string MotivoIsencao, string TipoTaxa, string CodigoMotivoIsencao)
        {
            this.CodIva = CodIVA;
            this.Descricao = Descricao;
            this.Taxa = Taxa;
            this.MotivoIsencao = MotivoIsencao;

            this.TipoTaxa = TipoTaxa;
            this.CodigoMotivoIsencao = CodigoMotivoIsencao;
        }

        public class SIGE
        {
            public double Value { get; set; }
            public long ID { get; set; }
            public string Name { get; set; }

            public CodigosIVA ToCodigosIVA()
            {
                // The numeric ID becomes the text code, so ID 23 gives CodIva "23". Name fills
                // Descricao and Value fills Taxa, and the exemption and type fields are left
                // empty.
                return new CodigosIVA(ID.ToString(), Name, Value, "", "", "");
            }

            public static List<CodigosIVA> ToCodigosIVA(List<SIGE> lst)
            {
                List<CodigosIVA> ret = new List<CodigosIVA>();
                // A null input list yields an empty list rather than null. A null element inside
                // the list would throw when it is converted.
                if (lst == null) return ret;
                foreach (SIGE c in lst)
                    ret.Add(c.ToCodigosIVA());
                return ret;
            }
        }
	}
}
