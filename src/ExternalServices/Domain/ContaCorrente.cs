/*
 * Holds one current-account entry of a customer: the debit, credit, balance and pending amounts of
 * a document, the client's code, tax number and name, and the document's identity with its pending
 * lines. Both constructors start ListaPen as an empty list, so callers can add pending lines
 * without a null check.
 */
using Faturacao.DBASE.Models.Documentos;
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class ContaCorrente
    {
        public double Credito { get; set; }
        public double Debito { get; set; }
        public double Saldo { get; set; }
        public string Documento { get; set; }
        public DateTime? DataDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int Numero { get; set; }
        public string IdDoc { get; set; }
        public double Pendente { get; set; }
        public string NifCliente { get; set; }
        public string NomeCliente { get; set; }
        public string Obs { get; set; }
        public DateTime? DataModificacao { get; set; }
        public string CodEntidade { get; set; }
        public IdentDocumento IdentDoc { get; set; }
        public List<LinhaPendentes> ListaPen { get; set; }
        public bool Incobravel { get; set; }

        public ContaCorrente() {
            ListaPen = new List<LinhaPendentes>();
        }

        /// <summary>
        /// Fills the amounts, dates and client data from its arguments; TipoDoc, Serie, Numero,
        /// IdDoc, Pendente, Obs and Incobravel keep their default values.
        /// </summary>
        public ContaCorrente(IdentDocumento IdentDoc, DateTime? DataDoc, double Debito, double Credito, string CodEntidade, string NifCliente, string NomeCliente, double Saldo, DateTime? DataModificacao)
        {
            this.IdentDoc = IdentDoc;
            this.DataDoc = DataDoc;
            this.Credito = Credito;
            this.Debito = Debito;
            this.CodEntidade = CodEntidade;
            this.NifCliente = NifCliente;
            this.NomeCliente = NomeCliente;
            this.Saldo = Saldo;
            this.DataModificacao = DataModificacao;
            // Documento is derived from IdentDoc at construction and is not refreshed if IdentDoc
            // is reassigned later.
            this.Documento = IdentDoc.GetNomeDoc();
            ListaPen = new List<LinhaPendentes>();
        }
    }
}
