/*
 * Carries one row of either a sales analysis or a settlement analysis in a single shape, with no
 * logic of its own. The default constructor gives every string field empty text, both report dates
 * 1 January 1900 and an empty date list. The long constructor copies each argument as given, so
 * nulls passed in stay null.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class AnaliseVendasLiq
    {
        // produto da analise de vendas
        public string Referencia { get; set; }
        public DateTime Data { get; set; }
        /// <summary>
        /// Dias is stored as given; nothing here derives it from the dates.
        /// </summary>
        public int Dias { get; set; }
        public string Produto { get; set; }
        public decimal Valor { get; set; }
        public string Documento { get; set; }
        // produto da análise de liquidação
        public string Aluno { get; set; }
        public string Ano { get; set; }
        public string Turma { get; set; }
        public decimal TotalDoc { get; set; }
        /// <summary>
        /// Liquidado and PorLiquidar are stored as given; nothing here keeps them summing to
        /// TotalDoc.
        /// </summary>
        public decimal Liquidado { get; set; }
        public decimal PorLiquidar { get; set; }
        public DateTime DataLiq { get; set; }
        // comuns as duas analises
        public string NIF { get; set; }
        public int IdAluno { get; set; }
        public string Serie { get; set; }
        public string TipoDoc { get; set; }
        public bool NC { get; set; }
        public bool Anulado { get; set; }
        public string IdDoc { get; set; }
        public int NumeroDoc { get; set; }

        public string NumeroProcesso { get; set; }
        public List<DateTime> LstDataRec { get; set; }

        public string CAE { get; set; }
        /// <summary>
        /// These two are double while the money fields above are decimal, so combining them needs
        /// an explicit conversion.
        /// </summary>
        public double TaxaIvaProd { get; set; }
        public double ValorIvaProd { get; set; }

        /// <summary>
        /// The default constructor leaves this false.
        /// </summary>
        public bool Incobravel { get; set; }

        /// <summary>
        /// Numeric fields and flags stay at 0 and false. Code that checks for a missing date must
        /// compare with 1900-01-01, not DateTime.MinValue.
        /// </summary>
        public AnaliseVendasLiq()
        {
            Referencia = "";
            Data = new DateTime(1900, 1, 1);
            Produto = "";
            Documento = "";
            Aluno = "";
            Ano = "";
            Turma = "";
            DataLiq = new DateTime(1900, 1, 1);
            NIF = "";
            Serie = "";
            TipoDoc = "";
            NumeroProcesso = "";
            IdDoc = "";
            LstDataRec = new List<DateTime>();
            CAE = "";
        }

        /// <summary>
        /// NumProcesso fills NumeroProcesso. LstDataRec keeps the caller's list itself, so later
        /// changes to that list show up here.
        /// </summary>
        public AnaliseVendasLiq(string Referencia, DateTime Data, int Dias, 
                                string Produto, decimal Valor, string Documento, 
                                string Aluno, string Ano, string Turma, 
                                decimal TotalDoc, decimal Liquidado, decimal PorLiquidar, 
                                DateTime DataLiq, string NIF, int IdAluno, string Serie, 
                                string TipoDoc, bool NC, bool Anulado, string IdDoc, int NumeroDoc,
                                string NumProcesso, List<DateTime> LstDataRec, string CAE, 
                                double TaxaIvaProd, double ValorIvaProd, bool incobravel)
        {
            this.Referencia = Referencia;
            this.Data = Data;
            this.Dias = Dias;
            this.Produto = Produto;
            this.Valor = Valor;
            this.Documento = Documento;
            this.Aluno = Aluno;
            this.Ano = Ano;
            this.Turma = Turma;
            this.TotalDoc = TotalDoc;
            this.Liquidado = Liquidado;
            this.PorLiquidar = PorLiquidar;
            this.DataLiq = DataLiq;
            this.IdAluno = IdAluno;
            this.NIF = NIF;
            this.Serie = Serie;
            this.TipoDoc = TipoDoc;
            this.NC = NC;
            this.Anulado = Anulado;
            this.IdDoc = IdDoc;
            this.NumeroDoc = NumeroDoc;
            this.NumeroProcesso = NumProcesso;
            this.LstDataRec = LstDataRec;
            this.CAE = CAE;
            this.TaxaIvaProd = TaxaIvaProd;
            this.ValorIvaProd = ValorIvaProd;
            Incobravel = incobravel;
        }
    }
}
