/*
 * Holds an integer id and a description; the parameterless constructor gives zero and an empty
 * string, and the other copies its arguments.
 */
using Faturacao.ExternalServices.WebServiceFaturacao;

namespace Faturacao
{
    public class TaxaIVA
    {
        public int ID { get; set; }
        public string Descricao { get; set; }

        public TaxaIVA()
        {
            this.ID = 0;
            this.Descricao = "";
        }

        public TaxaIVA(int _id, string _descricao)
        {
            this.ID = _id;
            this.Descricao = _descricao;
        }
    }
}
