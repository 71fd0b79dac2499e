using System;

namespace Faturacao.Logs.Models
{
    public class AuxInseriuDocAgenda : Documento
    {
        public int IdAgenda { get; set; }
        public string Mensagem { get; set; }
        public override string HumanName { get { return "Auxilio Inseriu documento na agenda"; } }

        /// <summary>
        /// Overrides the base text, so callers that hold the object as IDesc or Documento also get
        /// IdAgenda and Mensagem.
        /// </summary>
        public override string GetDescricaoParaLog()
        {
            return base.GetDescricaoParaLog() + Environment.NewLine +
                   "IdAgenda: " + IdAgenda + Environment.NewLine +
                   "Mensagem: " + Mensagem;
        }
    }
}
