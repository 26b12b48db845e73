/*
 * Saves generated document references (ReferenciaGeradaDocFat) through connections opened from
 * DBFactory, but only when DaReferenciaMBDoDocumento finds no reference yet for the document's
 * IDDoc.
 */
using Faturacao.DBASE.Models;
using Faturacao.ExternalServices;
using Newtonsoft.Json.Linq;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Faturacao.DBASE
{
    public partial class ReferenciasDocService : BaseService
    {
        private IEnumerable<ReferenciaGeradaDocFat> ReadAll()
        {
            using (IDbConnection db = DBFactory.Open())
            {
                // OrmLite's Select loads every row into a list before returning, so the rows can
                // still be enumerated after the using block closes the connection.
                var logs = db.Select<ReferenciaGeradaDocFat>();
                return logs;
            }
        }

        public ReferenciaGeradaDocFat Save(ReferenciaGeradaDocFat log, string Utilizador)
        {
            // verifica se ja existe referencia para este documento

            string RefCreated = DaReferenciaMBDoDocumento(log.IDDoc);

            // When a reference already exists, the caller's object is returned unchanged and
            // nothing is written.
            if (!string.IsNullOrEmpty(RefCreated)) return log;

            IDbConnection db = DBFactory.Open();
            try
            {
                return db.Save(log, Utilizador);
            }
            finally
            {
                // Runs in finally, so the connection is released even when Save throws.
                if (db != null)
                    db.Dispose();
            }
        }
    }
}
