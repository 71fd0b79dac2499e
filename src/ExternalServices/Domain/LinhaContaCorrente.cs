/*
 * Represents one line of a current-account statement, with credit, debit and balance as decimals
 * plus the document's type, series, number and id. ToLinhaContaCorrente turns a line into a
 * ContaCorrente, adding the client name and tax number that the line itself does not carry.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class LinhaContaCorrente
    {
        public decimal Credito { get; set; }
        public decimal Debito { get; set; }
        public decimal Saldo { get; set; }
        public string Documento { get; set; }
        public DateTime DataDoc { get; set; }

        public string TipoDoc { get; set; }

        public string Serie { get; set; }

        public int Numero { get; set; }

        public string IdDoc { get; set; }

        public double Pendente { get; set; }

        public bool Incobravel { get; set; }

        public LinhaContaCorrente()
        {
        }

        public LinhaContaCorrente(decimal credito, decimal debito, decimal saldo,string documento, DateTime dataDoc, string tipoDoc, string serie, int numero, string idDoc, double pendente, bool incobravel)
        {
            this.Credito = credito;
            this.Debito = debito;
            this.Saldo = saldo;
            this.Documento = documento;
            this.DataDoc = dataDoc;
            this.TipoDoc = tipoDoc;
            this.Serie = serie;
            this.Numero = numero;
            this.IdDoc = idDoc;
            this.Pendente = pendente;
            this.Incobravel = incobravel;
        }

        /// <summary>
        /// Decimal amounts are cast to double in the conversion. Pendente and Incobravel are not
        /// carried over to the ContaCorrente.
        /// </summary>
        public static ContaCorrente ToLinhaContaCorrente(LinhaContaCorrente Linha,string Nome,string NIF)
        {
            return new ContaCorrente { Documento = Linha.Documento, DataDoc = Linha.DataDoc, Credito = (double)Linha.Credito, Debito = (double)Linha.Debito, IdDoc = Linha.IdDoc, NifCliente = NIF, Numero = Linha.Numero, Saldo = (double)Linha.Saldo, Serie = Linha.Serie, TipoDoc = Linha.TipoDoc, NomeCliente = Nome};
        }
    }
}
