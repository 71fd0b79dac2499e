using Faturacao.DBASE.Services;
using System.Data.SqlClient;

namespace Faturacao.DAL.Migrations
{
    /// <summary>
    /// Schema migration step whose number places it after V1 in the update sequence.
    /// </summary>
    class V2 : UpdateBase
    {
        protected override string Description { get { return "Cria a estrutura para envio do ficheiro SEPA"; } }

        // número deste ficheiro (tem de ser incrementado por cada ficheiro criado)
        protected override int VersionNumber { get { return 2; } }

        /// <summary>
        /// Structural changes for this version go here and run once when the schema is brought up
        /// to version 2.
        /// </summary>
        protected override void Run()
        {
        }
    }
}
