/*
 * Lazily builds one shared SisoDb database on the Sql2005 provider from the connection string for
 * BdItem.BD_SIGF_PROD. Every entry point calls Init first, so the first caller pays the setup
 * cost.
 */
using SisoDb;
using SisoDb.Sql2005;
using SisoDb.Dac;
using MilaLia.Core;
using MilaLia.Core.Shared;

namespace Faturacao.DAL
{
    internal static class DB
    {
        private static bool Created;
        private static ISisoDatabase Connection;

        internal static ISession GetSession()
        {
            DB.Init();
            return Connection.BeginSession();
        }


        internal static ISisoDatabase GetConnection()
        {
            Init();

            return Connection;
        }

        internal static void ResetData()
        {
            DB.Init();
            DB.Connection.Maintenance.Reset();
        }

        /* ================================= */

        static object InitLock = new object();

        static void Init()
        {
            // The unlocked check skips the lock once setup is done. The second check inside the
            // lock stops two racing threads from both creating the database.
            if (Created) return;

            lock (InitLock)
            {
                if (Created) return;

                var factory = new SQL2005ComTimeout();
                // Raises the command timeout from the subclass default of 15 to 60 for every
                // driver this database obtains.
                factory.TimeOut = 60;

                var connectionInfo = new Sql2005ConnectionInfo(SQL.GetConnectionString(BdItem.BD_SIGF_PROD));
                DB.Connection = new Sql2005DbFactory().CreateDatabase(connectionInfo, factory);

                DB.Connection.InitializeExisting();
                // Set only after InitializeExisting succeeds, so a throwing setup leaves Created
                // false and the next call retries.
                Created = true;
            }
        }

        /* ================================= */
        class SQL2005ComTimeout : Sql2005ProviderFactory
        {
            public int TimeOut { get; set; }

            public SQL2005ComTimeout()
                : base()
            {
                this.TimeOut = 15;
            }

            public override IAdoDriver GetAdoDriver()
            {
                var driver = base.GetAdoDriver();
                driver.CommandTimeout = this.TimeOut;
                return driver;
            }
        }

    }
}
