/*
 * Holds a text id and a description; the parameterless constructor sets both to empty strings
 * instead of null, and the other copies its arguments.
 */
using Faturacao.ExternalServices.WebServiceFaturacao;

namespace Faturacao
{
    public class MotivosIsencaoIVA
    {
        public string ID { get; set; }
        public string Descricao { get; set; }

        public MotivosIsencaoIVA()
        {
            this.ID = "";
            this.Descricao = "";
        }

        public MotivosIsencaoIVA(string _id, string _descricao) 
        {
            this.ID = _id;
            this.Descricao = _descricao;
        }
    }
}
