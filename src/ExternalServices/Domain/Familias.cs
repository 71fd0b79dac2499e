/*
 * Product family that converts to and from the nested SIGE shape. ToSIGE turns Familia into a long
 * through Utils.TryLong and sends no IRS sector; ToFamilia writes ID back as text.
 */
using Faturacao.Helpers;

namespace Faturacao.ExternalServices.Domain
{
    public class Familias
    {
        public int Id { get; set; }
        public string Familia { get; set; }
        public string Descricao { get; set; }

        public Familias()
        {
            Id = 0;
            Familia = "";
            Descricao = "";
        }

        public SIGE ToSIGE()
        {
            return new SIGE(Utils.TryLong(Familia), Descricao, null);
        }

        public class SIGE
        {
            public long ID { get; set; }
            public string Nome { get; set; }
            public long? refSectorIRS { get; set; }

            public SIGE(long id, string nome, long? refSectorIRS)
            {
                ID = id;
                Nome = nome;
                this.refSectorIRS = refSectorIRS;
            }

            public SIGE() { }

            public Familias ToFamilia()
            {
                // Id and refSectorIRS are not carried over, so a round trip keeps only the code
                // and the description.
                return new Familias(){ Familia=ID.ToString(), Descricao=Nome };
            }
        }
    }
}
