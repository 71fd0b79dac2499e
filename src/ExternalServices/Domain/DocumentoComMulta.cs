/*
 * A plain data holder for one document with a fine: the person's identifiers, the document's id
 * and name, the total and outstanding amounts, the days overdue, the fine value and percentage,
 * and its pending lines. Nothing in it computes; callers set every value.
 */
using System;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class DocumentoComMulta
    {
        public string Nif { get; set; }
        public int NumProcesso { get; set; }
        public int IdAluno { get; set; }
        public string Nome { get; set; }

        public string IdDoc { get; set; }
        public string Doc { get; set; }

        public double ValorTotalDivida { get; set; }
        public double ValorEmDivida { get; set; }
        public DateTime DataDoc { get; set; }

        public int DiasAtraso { get; set; }
        public double ValorMulta { get; set; }

        public string DescricaoParaRecibo { get; set; }

        public bool TemMultaPendente { get; set; }
        public string AnoCurricular { get; set; }
        public string Turma { get; set; }
        public decimal PerMulta { get; set; }
        public string TipoMulta { get; set; }

        /// <summary>
        /// Starts null because the empty constructor sets nothing, so a caller must assign a list
        /// before adding lines to it.
        /// </summary>
        public List<LinhaPendentes> LinhasPendentes { get; set; }

        public bool selec { get; set; }


        public DocumentoComMulta()
        {
        }

 


    }
}
