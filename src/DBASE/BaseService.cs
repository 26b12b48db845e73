using System.Collections.Generic;
using ServiceStack.OrmLite;
using Faturacao.DBASE.Models;
using InovarMais.Core;
using System.Data;
using InovarMais.Core.Shared;

namespace Faturacao.DBASE
{
    public class BaseService
    {
        #region "Variaveis"

        /// <summary>
        /// Set nowhere in this class.
        /// </summary>
        private static bool TabelasVerificadas = false;

        /// <summary>
        /// Built from the stored connection string when the type first loads; CheckConnection
        /// replaces it once with one built from the given identity.
        /// </summary>
        public static OrmLiteConnectionFactory DBFactory = new OrmLiteConnectionFactory(SQL.GetConnectionString(BdItem.DbAplicacao), SqlServerDialect.Provider);

        private static bool initialized;
        private static object gate = new object();

        #endregion

        #region "Funcoes Auxiliares"

        protected List<T> Get<T>() where T : BaseModel
        {
            using (IDbConnection db = DBFactory.Open())
            {

                var lstItens = db.Select<T>();

                return lstItens;
            }
        }

        protected T Save<T>(T e, string Utilizador) where T : BaseModel, new()
        {
            using (IDbConnection db = DBFactory.Open())
            {
                // Save returns the saved element, so callers read an identity assigned on insert
                // from the returned object.
                var element = db.Save(e, Utilizador);

                return element;
            }
        }

        protected bool Delete<T>(int id) where T : BaseModel, new()
        {
            using (IDbConnection db = DBFactory.Open())
            {
                db.DeleteById<T>(id);
                return true;
            }
        }

        protected bool DeleteAll<T>() where T : BaseModel, new()
        {
            using (IDbConnection db = DBFactory.Open())
            {

                db.DeleteAll<T>();

                return true;
            }
        }

        /// <summary>
        /// Runs only once per process; later calls with a different identity are ignored, because
        /// initialized is never reset.
        /// </summary>
        public static void CheckConnection(string identCnn)
        {
            // Fast check out of the lock
            if (initialized)
                return;

            // Lock now if not initialized
            lock (gate)
            {
                // Check again once inside the lock
                if (initialized)
                    return;

                SQL.SetConnectionString(BdItem.DbAplicacao, identCnn);

                DBFactory = new OrmLiteConnectionFactory(SQL.GetConnectionString(BdItem.DbAplicacao), SqlServerDialect.Provider);

                // Set last so the unlocked fast check only succeeds once the factory has been
                // replaced.
                initialized = true;
            }
        }

        #endregion
    }
}
