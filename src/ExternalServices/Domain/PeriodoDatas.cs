/*
 * Holds a date range as DataInicio and DataFim; the constructor stores both as given and does not
 * check that the start comes before the end.
 */
namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    ///  Periodo de Datas
    /// </summary>
    public class PeriodoDatas
    {
        public System.DateTime DataInicio { get; set; }
        public System.DateTime DataFim { get; set; }
        public PeriodoDatas(System.DateTime DataInicio, System.DateTime DataFim)
        {
            this.DataInicio = DataInicio;
            this.DataFim = DataFim;
        }
    }
}
