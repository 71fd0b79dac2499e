/*
 * Plain data holder for one settlement document: type, series, number, date, id, description and
 * total.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{

    public class DocumentoLiquidacao
    {
        public string TipoDocumento { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public DateTime DataDoc { get; set; }
        public string IDdoc { get; set; }
        public string DescricaoDoc { get; set; }
        public double TotalDocumento { get; set; }

        public DocumentoLiquidacao()
        {
            this.TipoDocumento = "";

            Serie = "";
            IDdoc = "";
            DescricaoDoc = "";
            // The constructor gives every string "" and the date a fixed 1 January 1900, so no
            // field starts null.
            DataDoc = new DateTime(1900, 1, 1);


        }
    }
}
