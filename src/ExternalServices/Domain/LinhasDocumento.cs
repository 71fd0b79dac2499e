/*
 * Represents one line of a document being built, with price, VAT, discount and quantity, and an
 * optional link back to the schedule line it came from.
 */
using Faturacao.DBASE.Models.Agenda;

namespace Faturacao.ExternalServices.Domain
{
    public class LinhasDocumento
    {
        public string Referencia { get; set; }
        public string Descricao { get; set; }
        public double Valor { get; set; }
        public int Iva { get; set; }
        public double Desconto { get; set; }
        public double Quantidade { get; set; }
        //assume que os valores passados já têm o iva incluido no cálculo
        public bool IvaIncluido { get; set; }
        public string IDDoc { get; set; }
        public LinhaAgenda RefLinhaAgenda { get; set; }
        public string CodigoIva { get; set; }
        public double PrSD { get; set; }
        public bool LinhaComentario { get; set; }
        public double TaxaIva { get; set; }
        public double PrecoUnitario { get; set; }
        public bool QuantVariavel { get; set; }

        /// <summary>
        /// Sets IvaIncluido to true and IDDoc, CodigoIva and Descricao to empty strings; Referencia
        /// stays null and numeric fields stay 0.
        /// </summary>
        public LinhasDocumento()
        {
            this.IvaIncluido = true;
            this.IDDoc = "";
            this.CodigoIva = "";
            this.Descricao = "";
        }

        /// <summary>
        /// Quantidade arrives as a float and is widened to double, and PrecoSemDesconto fills PrSD.
        /// TaxaIva, PrecoUnitario, QuantVariavel, LinhaComentario and RefLinhaAgenda keep their
        /// defaults.
        /// </summary>
        public LinhasDocumento(string Referencia, string Descricao, double Valor, int Iva, double Desconto, float Quantidade, bool IvaIncluido, double PrecoSemDesconto)
        {
            this.Referencia = Referencia;
            this.Descricao = Descricao;
            this.Valor = Valor;
            this.Iva = Iva;
            this.Desconto = Desconto;
            this.Quantidade = Quantidade;
            this.IvaIncluido = IvaIncluido;
            this.IDDoc = "";
            this.CodigoIva = "";
            this.PrSD = PrecoSemDesconto;
        }

        /// <summary>
        /// Copies only the price, VAT, discount, quantity, text and PrSD fields. The parameterless
        /// constructor runs first, so the copy has an empty IDDoc, a null RefLinhaAgenda, TaxaIva
        /// and PrecoUnitario at 0, and QuantVariavel and LinhaComentario false.
        /// </summary>
        public LinhasDocumento Clone()
        {
            return new LinhasDocumento
            {
                Referencia = this.Referencia,
                Descricao = this.Descricao,
                Valor = this.Valor,
                Iva = this.Iva,
                Desconto = this.Desconto,
                Quantidade = this.Quantidade,
                IvaIncluido = this.IvaIncluido,
                CodigoIva = this.CodigoIva,
                PrSD=this.PrSD
            };
        }
    }
}
