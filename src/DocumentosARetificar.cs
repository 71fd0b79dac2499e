using System;
using System.Collections.Generic;
using Faturacao.ExternalServices;
using Faturacao.Helpers;
using Faturacao;
using Faturacao.ExternalServices.Domain;

namespace Faturacao
{
    /// <summary>
    /// Document whose issued receipts must be corrected, with the receipt lines fetched from the
    /// ERP.
    /// </summary>
    public class DocumentosARetificar
    {
        /// <summary>
        /// Número interno da cabeçalho documento que deu origem aos recibos já emitidos e que serão Retificados
        /// </summary>
        public int NumDoc { get; set; }
        public string Serie { get; set; }
        public Faturacao.ExternalServices.TipoDocumento TipoDoc { get; set; }
        public string NIF { get; set; }
        public string Nome { get; set; }
        public DateTime Data { get; set; }

        /// <summary>
        /// Número interno do cabeçalho liquidação a retificar
        /// </summary>
        public string idCabLiq { get; set; }

        public float ValorDoRecibo { get; set; }

        public List<LinhasLiq> lstLinhasRecibosPrimavera;

        /// <summary>
        /// Defaults to an invoice with no series and number 0, and an empty line list so it is
        /// never null.
        /// </summary>
        public DocumentosARetificar()
        {
            this.NumDoc = 0;
            this.Serie = "";
            this.TipoDoc = TipoDocumento.Fatura;
            lstLinhasRecibosPrimavera = new List<LinhasLiq>();
        }

        public string DescDocumento()
        {
            string desc = this.TipoDoc.GetEnumDescription();
            // Produces, for example, "<type description> A/12" from series "A" and number 12.
            return desc + " " + this.Serie + "/" + this.NumDoc.ToString();
        }

    }
}
