/*
 * Reads and writes LogFat rows through OrmLite, each method opening its own connection from
 * DBFactory and disposing it before returning. Users and Logs load the whole table and reduce it
 * in memory to distinct user ids or class names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Faturacao.DBASE.Models;
using ServiceStack.OrmLite;
using ServiceStack.Text;


namespace Faturacao.DBASE
{
    public class LogDBService : BaseService
    {
        #region Queries

        private IEnumerable<LogFat> ReadAll()
        {
            using (IDbConnection db = DBFactory.Open())
            {
                var list = db.Select<LogFat>();
                return list;
            }
        }
        #endregion

        #region Methods

        public IEnumerable<string> Users()
        {
            using (IDbConnection db = DBFactory.Open())
            {
                var list = db.Select<LogFat>();
                // The rows are already in memory, so the deferred Distinct still runs after the
                // connection closes.
                return list.ToArray().Select(x => x.IDUtilizador).Distinct();
            }
        }

        public IEnumerable<string> Logs()
        {
            using (IDbConnection db = DBFactory.Open())
            {
                var list = db.Select<LogFat>();
                return list.ToArray().Select(x => x.ClassName).Distinct();
            }
        }

        public LogFat Save(LogFat log, string Utilizador)
        {
            using (IDbConnection db = DBFactory.Open())
            {
                return db.Save<LogFat>(log, Utilizador);
            }
        }

        #endregion
    }
}
