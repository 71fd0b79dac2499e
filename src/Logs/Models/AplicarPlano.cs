/*
 * Log entry recording a plan id and the student ids it was applied to, written as two lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class AplicarPlano : IDesc
    {
        public int IDPlano { get; set; }
        public List<int> IdsAlunos { get; set; }
        [IgnoreDataMember]
        public string IDUser { get; set; }
        public string HumanName { get { return "Aplicar plano"; } }

        public string GetDescricaoParaLog() {
            var lstalunos = "";
            // A null or empty IdsAlunos leaves the line blank; otherwise the ids are joined with
            // ", ", so [3, 7] gives "IdsAlunos: 3, 7".
            if (IdsAlunos!=null && IdsAlunos.Count() > 0)
            {
                lstalunos = String.Join(", ", IdsAlunos);
            }

            return "IDPlano: " + IDPlano + Environment.NewLine +
                   "IdsAlunos: " + lstalunos;
        }
    }
}
