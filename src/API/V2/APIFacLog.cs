/*
 * Saves and lists FacLog records through SisoDb, opening a separate session from DB for each call.
 */
using Faturacao.DAL;
using Faturacao.ExternalServices.Domain;
using SisoDb;
using System.Collections.Generic;
using System.Linq;

namespace Faturacao.API.V2
{
    public class APIFacLog : API
    {
        string CnnStr = "";

        public APIFacLog(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }

        public void Save(FacLog Dados)
        {
            using (ISession session = DB.GetSession())
            {                
                // Save upserts by Id, updating an existing record or inserting a new one.
                if (session.Exists<FacLog>(Dados.Id))
                    session.Update<FacLog>(Dados);
                else
                    session.Insert<FacLog>(Dados);
            }
        }

        public List<FacLog> GetAll()
        {
            using (ISession session = DB.GetSession())
            {
                // The results are listed before the session is disposed, so the returned list does
                // not depend on the session.
                return session.Query<FacLog>().ToList().ToList<FacLog>();
            }
        }


    }
}
