/*
 * A simple line made of a document id, an amount and a description. The empty constructor leaves
 * the numbers at zero and Descricao null.
 */
namespace Faturacao.ExternalServices.Domain.SIGE
{
    public class LinhaCC
    {
        public long DocumentoID { get; set; }
        public decimal Valor { get; set; }
        public string Descricao { get; set; }

        public LinhaCC(long docID, decimal valor, string descricao)
        {
            DocumentoID = docID;
            Valor = valor;
            Descricao = descricao;
        }
        public LinhaCC()
        {

        }
    }
}
