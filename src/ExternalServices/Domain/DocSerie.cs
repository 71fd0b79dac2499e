/*
 * Carries a document type, series and module; ComunicarSeries sends lists of these.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class DocSerie
    {
        public string TipoDoc { get; set; }
        public string TipoDocGalmelio { get; set; }
        public string Serie { get; set; }
        //Modulo 6= FAT
        public string Modulo { get; set; }
    }
}
