/*
 * Carries a date, series and document type as strings; the constructor sets Data and Serie to
 * empty.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class DataUltimoDocumento
    {

        public string Data { get; set; }
        public string Serie { get; set; }
        public string TipoDoc { get; set; }


        public DataUltimoDocumento ()
        {

            Data = "";
            Serie = "";

        }
    }
}
