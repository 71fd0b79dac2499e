/*
 * Pairs one header ContaCorrente with a list of detail lines; the constructor creates both, so
 * neither is null on a new instance.
 */
using System.Collections.Generic;


namespace Faturacao.ExternalServices.Domain
{
    public class ContaCorrenteEstruturada
    {

        public ContaCorrente LinhaCabecalho { get; set; }
        public List<ContaCorrente> LinhasDetalhe { get; set; }

        public ContaCorrenteEstruturada ()
        {
            LinhaCabecalho = new ContaCorrente();
            LinhasDetalhe = new List<ContaCorrente>();
        }

    }
}
