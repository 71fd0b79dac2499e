/*
 * Holds a client's name, NIF, document, value, reference and dates as settable properties, mostly
 * strings apart from Data and the linked Documento, with no behaviour of its own.
 */
using Faturacao.ExternalServices.Domain;
using Faturacao.ExternalServices.WebServiceFaturacao;
using System;

namespace Faturacao.Services
{
    public class DadosMB
    {
        public string Processo { get; set; }
        public string NomeCliente { get; set; }
        public string NIF { get; set; }
        public string Documento { get; set; }
        public string Valor { get; set; }
        public string Referencia { get; set; }
        public string IDDocumento { get; set; }
        public string DataPagamento { get; set; }
        public DateTime Data { get; set; }
        public Documento DocumentoPrimavera { get; set; }

    }
}
