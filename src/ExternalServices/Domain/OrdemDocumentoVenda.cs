namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Identifies a sales document and one of its lines by their ids, held as strings.
    /// </summary>
    public class OrdemDocumentoVenda 
    {
        /// <summary>
        ///  Id do documento
        /// </summary>
        public string IdDoc { get; set; }

        /// <summary>
        /// Id da linha do documento
        /// </summary>
        public string IdOrdem { get; set; }

        public OrdemDocumentoVenda()
        {

        }
        public OrdemDocumentoVenda(string IdDoc, string IdOrdem)
        {
            this.IdDoc = IdDoc;
            this.IdOrdem = IdOrdem;
        }
    }
}
