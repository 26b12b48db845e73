/*
 * Reads, lists, deletes and saves FicheiroSEPA records, and each method opens its own session from
 * DB and disposes it before returning. Constructing it goes through the base API constructor, so
 * the first instance also sets the connection and runs migrations.
 */
using System.Collections.Generic;
using System.Linq;
using Faturacao.DAL;

namespace Faturacao.API.V2
{
    public class FichSEPA : API
    {
        private readonly string CnnStr;

        public FichSEPA(string identCnn) : base(identCnn) => this.CnnStr = identCnn;

        public FicheiroSEPA Get(int id)
        {
            using (var session = DB.GetSession())
            {
                return session.GetById<FicheiroSEPA>(id);
            }
        }

        public List<FicheiroSEPA> Get()
        {
            using (var session = DB.GetSession())
            {
                return session.Query<FicheiroSEPA>().ToList();
            }
        }

        public int GetMaxId()
        {
            int lastId = 0;
            using (var session = DB.GetSession())
            {
                List<FicheiroSEPA> fichs = session.Query<FicheiroSEPA>().ToList();
                // Loads every record and takes the highest Id, so ids 3 and 7 give 7; with no
                // records it returns 0.
                if (fichs.Count>0) lastId = fichs.Max(x => x.Id);
            }
            return lastId;
        }

        public void Delete(int IdFicheiro)
        {
            using (var session = DB.GetSession())
            {
                session.DeleteById<FicheiroSEPA>(IdFicheiro);
            }
        }

        public FicheiroSEPA Save(FicheiroSEPA Dados)
        {
            using (var session = DB.GetSession())
            {
                if (session.Exists<FicheiroSEPA>(Dados.Id))
                    session.Update(Dados);
                else
                {
                    // A new record is inserted first, then SetMsgId runs on it, and a second
                    // Update stores the result.
                    session.Insert(Dados);
                    Dados.SetMsgId();
                    session.Update(Dados);
                }
                return Dados;
            }
        }


    }
}
