/*
 * Log entry describing a product record by IdTabela, Descricao and Tipo, each on its own "Name:
 * value" line; IDUser is not serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class AfirmouGravarProdutoAnoLetivoDiferente : IDesc
    {
        public int IdTabela { get; set; }
        public string Descricao { get; set; }
        public string Tipo { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        public string HumanName { get { return "Afirmou adicionar produto com data fora do ano letivo da agenda"; } }

        public string GetDescricaoParaLog()
        {
            // Unlike most log models here, this text ends with a newline after Tipo.
            return "IdTabela: " + IdTabela + Environment.NewLine +
                   "Descricao: " + Descricao + Environment.NewLine +
                   "Tipo: " + Tipo + Environment.NewLine;
        }
    }
}
