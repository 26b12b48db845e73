/*
 * Stores and reads Multa records through a SisoDb session: lookup by id, full listing,
 * insert-or-update, deletion by id and a check for whether any record exists. Each method opens
 * its own session inside a using block. No session or state is shared between calls, and query
 * results are materialised before the session is disposed.
 */
using Faturacao.DAL;
using Faturacao.ExternalServices.Domain;
using Faturacao.Services;
using SisoDb;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.API.V2
{
    public class APIMultas : API
    {
        private string CnnStr;

        public APIMultas(string identCnn) : base(identCnn) {
            this.CnnStr = identCnn;
        }

        public Multa Get(int id)
        {
            using (var dbConn = DB.GetSession())
            {
                // FirstOrDefault returns null when no Multa has this id.
                return dbConn.Query<Multa>()
                    .Where(x => x.Id == id)
                    .FirstOrDefault();
            }        
        }
               
        public List<Multa> GetAll() {
            using (var dbConn = DB.GetSession())
            {
                // ToList runs the query while the session is still open, before the using block
                // disposes it.
                return dbConn.Query<Multa>()
                 .ToList();

            }
        }

        public Multa Save(Multa multa) {

            using (var dbConn = DB.GetSession())
            {
                // Chooses update or insert from an existence check on the id. The same instance
                // that was passed in is returned.
                if (dbConn.Exists<Multa>(multa.Id))
                    dbConn.Update(multa);
                else
                    dbConn.Insert(multa);
                return multa;
            }

        }

        public void Delete(int id) {
            using (var dbConn = DB.GetSession()) {
                dbConn.DeleteById<Multa>(id);
            }
        }


        public bool ExisteConfig()
        {
            using (var dbConn = DB.GetSession())
            {
               
                  // Reports whether at least one Multa is stored at all; it does not look at any
                  // particular record.
                  return dbConn.Query<Multa>()
                  .Any();   
            }
        }



    }
}
