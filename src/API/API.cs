/*
 * Base for the API classes: the first construction sets the production connection string and runs
 * migrations, then skips both until ResetInitialization clears the flag.
 */
using Faturacao.DAL.Migrations;
using MilaLia.Core;
using MilaLia.Core.Shared;

namespace Faturacao.API
{
    public class API
    {
        private static bool initialized;
        private static readonly object gate = new object();

        public static void ResetInitialization() => initialized = false;

        protected API(string identCnn)
        {
            // The flag is checked again inside the lock so that concurrent first constructions run
            // the migrations only once.
            if (initialized) return;
            lock (gate)
            {
                if (initialized)
                    return;
                SQL.SetConnectionString(BdItem.BD_SIGF_PROD, identCnn);
                UpdateBase.RunMigrations();
                initialized = true;
            }
        }
    }
}
