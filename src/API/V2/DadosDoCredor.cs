/*
 * Reads and upserts creditor data records by integer id, each call in its own session from
 * DB.GetSession. Save checks existence by Id, updates or inserts accordingly, and returns the same
 * object it was given.
 */
using System;
using System.Linq.Expressions;
using System.Reflection.Emit;
using SisoDb;


using Newtonsoft.Json;
using Faturacao;
using Faturacao.DAL;

namespace Faturacao.API.V2
{
    public class DadosDoCredor : API
    {
        private string CnnStr = "";
        
        public DadosDoCredor(string identCnn)
            : base(identCnn) {
                CnnStr = identCnn;
        }

        public DadosCredor Get(Int32 id)
        {
            using (var Dbss = DB.GetSession())
            {
                return Dbss.GetById<DadosCredor>(id);
            }
        }

        public DadosCredor Save(DadosCredor Dados)
        {
            using (var Dbss = DB.GetSession())
            {
                if (Dbss.Exists<DadosCredor>(Dados.Id))
                    Dbss.Update(Dados);
                else
                {
                    Dbss.Insert(Dados);
                }

                // The object is returned from inside the using block, so the session is disposed
                // after the update or insert.
                return Dados;                
            }
        }
    }
}
