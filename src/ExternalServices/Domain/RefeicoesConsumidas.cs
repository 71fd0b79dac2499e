/*
 * Records how many meals of one type were consumed under a process number, and whether a fine
 * applies. It is plain data, set through the constructor or the properties.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class RefeicoesConsumidas
    {
        public long processo { get; set; }
        public int consumidas { get; set; }

        public long TipoRefeicaoID { get; set; }

        public bool ComMulta { get; set; }

        public RefeicoesConsumidas()
        {

        }

        public RefeicoesConsumidas(long processo, int consumidas, long TipoRefeicaoID, bool comMulta)
        {
            this.processo = processo;
            this.consumidas = consumidas;
            this.TipoRefeicaoID = TipoRefeicaoID;
            this.ComMulta = comMulta;
        }
    }
}
