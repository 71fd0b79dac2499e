/*
 * Carries the summary of a generated document, such as entity, type, series, number, total and
 * payment mode. The constructor sets every string field to empty, Anulado to false and DataDoc to
 * 1900-01-01 rather than DateTime.MinValue. TotalDocumento and Numero stay 0.
 */
using System;
using System.ServiceModel;

namespace Faturacao
{
    public class InfoDocGerado
    {
        public string CodigoEntidade { get; set; }
        public string NifEntidade { get; set; }
        public Double TotalDocumento { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public DateTime DataDoc { get; set; }
        public string IDdoc { get; set; }
        public string NomeCliente { get; set; }
        public string ModoPag { get; set; }
        public Boolean Anulado { get; set; }

        public InfoDocGerado()
        {
            this.TipoDoc = "";
            this.Serie = "";
            this.IDdoc = "";
            this.DataDoc = new DateTime(1900, 1, 1);
            this.CodigoEntidade = "";
            this.NifEntidade = "";
            this.NomeCliente = "";
            this.ModoPag = "";
            this.Anulado = false;
        }
    }
}
