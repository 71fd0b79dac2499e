/*
 * Pairs a year string with a Guid string; the parameterless constructor leaves both null.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class GuidPedidos
    {
        public string Ano { get; set; }
        public string Guid { get; set; }

        public GuidPedidos() { }

        public GuidPedidos(string Ano, string Guid)
        {
            this.Ano = Ano;
            this.Guid = Guid;
        }
    }
}
