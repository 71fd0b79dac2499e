using Faturacao.DBASE.Services;
using System.Data.SqlClient;

namespace Faturacao.DAL.Migrations
{
    /// <summary>
    /// First schema migration; later versions build on the structure it creates.
    /// </summary>
    class V1 : UpdateBase
    {
        protected override string Description { get { return "Migração inicial, cria a estrutura da versão 1 do componente de faturacao."; } }

        // número deste ficheiro (tem de ser incrementado por cada ficheiro criado)
        protected override int VersionNumber { get { return 1; } }

        /// <summary>
        /// Structural changes for version 1 go here and run before any higher-numbered migration.
        /// </summary>
        protected override void Run()
        {
        }
    }
}
