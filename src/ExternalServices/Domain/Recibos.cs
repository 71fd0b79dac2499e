/*
 * Holds a receipt with its lines and a stored Total. GetTotal recomputes Total as the sum of the
 * line values and writes it back. When there is no line list, it returns 0 and leaves the stored
 * Total unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.ExternalServices.Domain
{
    public class Recibos
    {
        public string Id { get; set; }
        public string DescricaoDoc { get; set; }
        public DateTime DataDoc { get; set; }
        public double Total { get; set; }
        public string NifEntidade { get; set; }
        public List<LinhaRecibo> Linhas { get; set; }

        public string Serie { get; set; }
        public int Numero { get; set; }
        public string TipoDoc { get; set; }


        public double GetTotal()
        {
            if (this.Linhas == null)
                return 0;

            // An empty list sums to 0, and this overwrites any earlier Total.
            this.Total = this.Linhas.Sum(x => x.Valor);
            return Total;
        }
    }
}
