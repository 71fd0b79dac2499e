using System;

namespace Faturacao.Logs.Models
{
    public class AuxInseriuDocAgenda : Documento
    {
        public int IdAgenda { get; set; }
        public string Mensagem { get; set; }
        public new string HumanName { get { return "Auxilio Inseriu documento na agenda"; } }

        /// <summary>
        /// A hiding member: only callers that hold the object as AuxInseriuDocAgenda get IdAgenda
        /// and Mensagem; through IDesc or Documento the base text is used.
        /// </summary>
        public new string GetDescricaoParaLog()
        {
            var a = base.GetDescricaoParaLog();

            return a + Environment.NewLine +
                   "IdAgenda: " + IdAgenda + Environment.NewLine +
                   "Mensagem: " + Mensagem;
        }
    }
}
