/*
 * Log entry whose description is only "Detalhes: " followed by the free text in Detalhes; IDUser
 * is not serialized.
 */
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class RefeicoesConsumidas : IDesc
    {
        public string Detalhes { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        public string HumanName { get { return "Sinc. Refeicoes Consumidas SIGE"; } }

        public string GetDescricaoParaLog()
        {
            return "Detalhes: " + Detalhes;
        }
    }
}
