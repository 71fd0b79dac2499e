/*
 * Log entry whose description is "Detalhes: " followed by the Detalhes entries joined with ", ".
 * IDUser is kept out of data-contract serialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class AfirmouCriarDocProdutosRepetidos : IDesc
    {
        /// <summary>
        /// Para cada componente da Lista temos o seguinte formato
        /// TipoDocGalmelio@NumAluno@Mês@Ano
        /// </summary>
        public List<string> Detalhes { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        public string HumanName { get { return "Afirmou criar documento com produtos repetidos"; } }

        public string GetDescricaoParaLog()
        {
            var lstDetalhes = "";
            // A null or empty list leaves the text as just "Detalhes: ".
            if (Detalhes != null && Detalhes.Count > 0)
            {
                lstDetalhes = string.Join(", ", Detalhes);
            }

            return "Detalhes: " + lstDetalhes;
        }
    }
}
