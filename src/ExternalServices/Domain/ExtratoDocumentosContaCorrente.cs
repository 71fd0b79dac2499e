/*
 * One document line of a customer's current-account statement: amounts, dates, customer data and
 * status flags, with no logic. The default constructor only creates an empty date list. The long
 * constructor copies its arguments and sets ReferenciaMB to empty text.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ExtratoDocumentosContaCorrente
    {
        public string IdDoc { get; set; }
        public string Documento { get; set; }
        /// <summary>
        /// Money values are double here, while AnaliseVendasLiq uses decimal.
        /// </summary>
        public double Total { get; set; }
        public double Pendente { get; set; }
        /// <summary>
        /// These dates are non-nullable, so after the default constructor they hold
        /// DateTime.MinValue until set.
        /// </summary>
        public DateTime DataDoc { get; set; }
        public DateTime DataVenc { get; set; }
        public DateTime DataLiq { get; set; }  
        public string Nif { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public string NomeCliente { get; set; }
        public string ModoPag { get; set; }
        public string Filial { get; set; }
        /// <summary>
        /// ValorDesconto is stored as given; Total and Pendente are not adjusted by it here.
        /// </summary>
        public double ValorDesconto { get; set; }
        public bool Anulado { get; set; }
        public List<DateTime> LstDataRec { get; set; } 
        public string IdUtilizador { get; set; }
        public string ReferenciaMB { get; set; }

        public string CodEntidade { get; set; }
        public string NIFFaturacao { get; set; }
        public bool Incobravel { get; set; }

        /// <summary>
        /// String fields stay null here, unlike the long constructor, which at least sets
        /// ReferenciaMB.
        /// </summary>
        public ExtratoDocumentosContaCorrente()
        {
            LstDataRec = new List<DateTime>();
        }

        /// <summary>
        /// Id fills IdDoc. IdUtilizador and Incobravel are not parameters and keep their defaults.
        /// LstDataRec keeps the caller's list itself, or null if null is passed.
        /// </summary>
        public ExtratoDocumentosContaCorrente(string Id, DateTime DataDoc, DateTime DataVenc, DateTime DataLiq, 
                                                string Documento, double Total, double Pendente, 
                                                string Nif, int Numero, string TipoDoc, string Serie,
                                                string NomeCliente, string ModoPag, string Filial, double ValorDesconto,
                                                bool Anulado, List<DateTime> LstDataRec, string CodEntidade, string NIFFaturacao)
        {
            IdDoc = Id;
            this.DataDoc = DataDoc;
            this.DataVenc = DataVenc;
            this.DataLiq = DataLiq;
            this.Documento = Documento;
            this.Total = Total;
            this.Pendente = Pendente;
            this.Nif = Nif;
            this.Numero = Numero;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NomeCliente = NomeCliente;
            this.ModoPag = ModoPag;
            this.Filial = Filial;
            this.ValorDesconto = ValorDesconto;
            this.Anulado = Anulado;
            this.LstDataRec = LstDataRec;
            this.CodEntidade = CodEntidade;
            this.NIFFaturacao = NIFFaturacao;
            ReferenciaMB = "";
        }
    }
}
