/*
 * Applies pending migrations in version order. Every non-base subclass of UpdateBase in this
 * assembly is instantiated, those numbered above the last recorded version are run, and each is
 * recorded right after it runs.
 */
using InovarMais.Core;
using System;
using System.Linq;

namespace Faturacao.DAL.Migrations
{
    internal abstract class UpdateBase
    {
        protected abstract string Description { get; }
        protected abstract int VersionNumber { get; }
        protected abstract void Run();
        
        internal static void RunMigrations()
        {
            VersionedHistoryRegistry versioning = new VersionedHistoryRegistry("SistemaDeFaturacao");
            VersionedHistoryRegistry.History lastVersion = versioning.GetLastVersion();
            
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Type baseType = typeof(UpdateBase);

            // Without recorded history a new History is used, so the filter below has a version to
            // compare against.
            if (lastVersion == null)
                lastVersion = new VersionedHistoryRegistry.History();

            // The query is lazy, so the distinct count, Count and foreach each re-create the
            // instances through their parameterless constructors.
            var list = assembly.GetTypes()
                                .Where(t => t != baseType && baseType.IsAssignableFrom(t))
                                .Select(t => (UpdateBase)Activator.CreateInstance(t))
                                .Where(m => m.VersionNumber > lastVersion.Version)
                                .OrderBy(m => m.VersionNumber);

            int countDistinctV = list.Select(m => m.VersionNumber).Distinct().Count();

            // Two pending migrations that share a number stop the run before any of them executes.
            if (countDistinctV != list.Count())
            {
                throw new Exception("Há migrações com numeros de versão repetidos.");
            }

            foreach (var updateRow in list)
            {
                // If Run throws, its version is not recorded and later migrations do not run;
                // earlier ones stay recorded.
                updateRow.Run();
                versioning.CreateVersion(updateRow.Description, updateRow.VersionNumber, "Inovar +AZ");
            }
        }
    }
}
