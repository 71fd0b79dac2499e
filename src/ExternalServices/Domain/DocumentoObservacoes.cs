/*
 * Holds the notes text for one document id; the constructor sets Id to zero and both strings to
 * empty rather than null.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class DocumentoObservacoes
    {
        public int Id { get; set; }
        public string IdDoc { get; set; }
        public string Observacao { get; set; }

        public DocumentoObservacoes()
        {
            Id = 0;
            IdDoc = "";
            Observacao = "";
        }
    }
}
