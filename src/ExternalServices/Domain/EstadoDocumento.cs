/*
 * Carries a document's name, header id, state text and cancelled flag.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class EstadoDocumento
    {
        public string Documento { get; set; }
        public string IdCabecDoc { get; set; }        
        public string Estado { get; set; }
        public bool Anulado { get; set; }

        /// <summary>
        /// Starts the three strings as empty rather than null. The other constructor stores its
        /// arguments unchanged, nulls included.
        /// </summary>
        public EstadoDocumento()
        {
            Documento = "";
            IdCabecDoc ="";            
            Estado = "";
        }

        public EstadoDocumento(string Doc, string Id,string Estado, bool Anulado)
        {
            Documento = Doc;
            IdCabecDoc = Id;            
            this.Estado = Estado;
            this.Anulado = Anulado;
        }
    }
}
