/*
 * Holds one row of MapaIva data: a TipoDoc code with its description, a CodIva with its rate, and
 * double amounts such as Incidencia, ValorIva and Vendas.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class MapaIva
    {
        public string TipoDoc { get; set; }

        public string DescTipoDoc { get; set; }

        public double Incidencia { get; set; }

        public string CodIva { get; set; }

        public double TaxaIva { get; set; }

        public double Servicos { get; set; }

        public double ValorIva { get; set; }

        public double ValorIvaEmCaixa { get; set; }

        public double Portes { get; set; }

        public double Outros { get; set; }

        public double Adiantamentos { get; set; }

        public double DescontoF { get; set; }

        public double Vendas { get; set; }

        /// <summary>
        /// The parameterless form leaves the strings null and every amount at 0, for callers that
        /// set properties one by one.
        /// </summary>
        public MapaIva() { }
        /// <summary>
        /// Copies each argument to the property of the same name without checks or rounding; eleven
        /// of the thirteen arguments are doubles, so the compiler cannot catch arguments passed in
        /// the wrong order.
        /// </summary>
        public MapaIva(string TipoDoc, string DescTipoDoc, double Incidencia, string CodIva, double TaxaIva, double Servicos, double ValorIva, double ValorIvaEmCaixa, double Portes, double Outros, double Adiantamentos, double DescontoF, double Vendas)
        {
            this.TipoDoc = TipoDoc;
            this.DescTipoDoc = DescTipoDoc;
            this.Incidencia = Incidencia;
            this.CodIva = CodIva;
            this.TaxaIva = TaxaIva;
            this.Servicos = Servicos;
            this.ValorIva = ValorIva;
            this.ValorIvaEmCaixa = ValorIvaEmCaixa;
            this.Portes = Portes;
            this.Outros = Outros;
            this.Adiantamentos = Adiantamentos;
            this.DescontoF = DescontoF;
            this.Vendas = Vendas;
        }
    }
}
