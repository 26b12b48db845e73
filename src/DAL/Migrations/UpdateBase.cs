/*
 * Runs pending schema migrations. Every type in the running assembly that derives from UpdateBase
 * is created through its parameterless constructor. Those above the last recorded version run in
 * ascending order, and each one is recorded in the history registry right after its Run.
 */
using InovarMais.Core;
using System;
using System.Linq;
using System.Reflection;

namespace Faturacao.DAL.Migrations
{
	abstract class UpdateBase
	{
		protected abstract string Description { get; }
		protected abstract int VersionNumber { get; }
		protected abstract void Run();

		internal static void RunMigrations()
		{
			VersionedHistoryRegistry history = new VersionedHistoryRegistry("SistemaDeFaturacao");
            var last = history.GetLastVersion();
            var myassembly = Assembly.GetExecutingAssembly();

            var baseType = typeof(UpdateBase);
            if (last == null)
                last = new VersionedHistoryRegistry.History();
            

            var migrations = myassembly.GetTypes()
                .Where(t => t != baseType && baseType.IsAssignableFrom(t))
                .Select(t => (UpdateBase)Activator.CreateInstance(t))
                .Where(m => m.VersionNumber > last.Version)
                .OrderBy(m => m.VersionNumber);

            var migrationCount = migrations.Select(m => m.VersionNumber).Distinct().Count();

            // Only pending migrations are checked. Versions 5, 6, 6 give 2 distinct values against
            // 3 items, so it throws before any Run.
            if (migrationCount != migrations.Count())
            {
                throw new Exception("Há migrações com numeros de versão repetidos.");
            }

            foreach (var update in migrations)
            {
                // If Run throws, its version is not recorded and later migrations do not run.
                update.Run();
                history.CreateVersion(update.Description, update.VersionNumber, "Inovar +AZ");
            }

		}
	}
}
