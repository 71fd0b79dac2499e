/*
 * Log entry for removing a plan from an agenda, describing plan id, agenda id and plan name on
 * three lines; IDUser is excluded from serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Faturacao.Logs.Models
{
    public class PlanoRetiradoAgenda : IDesc
    {
        public int IDPlano { get; set; }//Id Plano
        public int IdAgenda { get; set; }//Id Agenda
        public string NomePlano { get; set; }//nome do plano

        [IgnoreDataMember]
        public string IDUser { get; set; }
        public string HumanName { get { return "Plano retirado da agenda"; } }

        public string GetDescricaoParaLog() { 
            // The two ids are written as decimal text, and a null NomePlano appears as empty.
            return "ID Plano: " + IDPlano + Environment.NewLine +
                   "ID Agenda: " + IdAgenda + Environment.NewLine +
                   "Nome Plano: " + NomePlano;
        }
    }
}
