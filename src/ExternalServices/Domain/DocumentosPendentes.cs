/*
 * Plain data holder for one document with an amount still to pay: its totals, dates in DateTime
 * and text form, client and company data, flags and its pending lines.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Document with an amount still to pay, as the invoicing system lists it.
    /// </summary>
    public class DocumentosPendentes
    {
        public string IdDoc { get; set; }
        public string Documento { get; set; }
        public double Total { get; set; }
        /// <summary>
        /// Pendente is the part of Total still open.
        /// </summary>
        public double Pendente { get; set; }
        public DateTime DataDoc { get; set; }
        public DateTime DataVenc { get; set; }
        public string DataDocStr { get; set; }
        public string DataVencStr { get; set; }
        public string Nif { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public double ValorAPagar { get; set; }
        public string NomeCliente { get; set; }
        public string ModoPag { get; set; }
        public string NomeEmpresa { get; set; }
        public string CodEntidade { get; set; }
        public string NIFFaturacao { get; set; }
        public bool TemMultaPendente { get; set; }
        public bool Incobravel { get; set; }
        public List<LinhaPendentes> LinhasPendentes { get; set; }

        public DocumentosPendentes()
        {
            // The list starts empty, so it is not null after construction and callers can add
            // lines straight away.
            LinhasPendentes = new List<LinhaPendentes>();
        }
    }
}
