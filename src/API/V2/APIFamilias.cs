/*
 * Reads, saves and deletes families and their subfamilies, each method opening its own session and
 * disposing it before returning. Subfamilies are linked to a family only through their Familia
 * string, and the filtered read matches on it exactly. Saves update a record when its Id already
 * exists and insert it otherwise, then return the object that was passed in. Deletes first check
 * that the Id exists, so an unknown Id does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Faturacao.ExternalServices.Domain;
using SisoDb;
using Faturacao.DAL;
using Newtonsoft.Json;

namespace Faturacao.API.V2
{
    public class APIFamilias : API
    {
        private string CnnStr = "";
        public APIFamilias(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }
        /// <summary>
        /// Devolve Lista Familias
        /// </summary>
        /// <returns></returns>
        public List<Familias> GetFamilias()
        {
            using (var db = DB.GetSession())
            {
                var lst = db.Query<Familias>().ToList();
                return lst.ToList<Familias>();
            }
        }

        /// <summary>
        /// Devolve Lista de subfamilias
        /// </summary>
        /// <returns></returns>
        public List<SubFamilias> GetSubFamilias(string familia)
        {
            using (var db = DB.GetSession())
            {
                // Exact string equality on Familia, so a family with no subfamilies gives an empty
                // list, not null.
                return db.Query<SubFamilias>().Where(x => x.Familia == familia).ToList(); ;
            }
        }

        /// <summary>
        /// Overload without a filter returns every subfamily of every family.
        /// </summary>
        public List<SubFamilias> GetSubFamilias()
        {
            using (var db = DB.GetSession())
            {
                return db.Query<SubFamilias>().ToList();
            }
        }

        public Familias SaveFamilia(Familias familia)
        {
            using (var db = DB.GetSession())
            {
                if (db.Exists<Familias>(familia.Id))
                    db.Update(familia);
                else
                    db.Insert(familia);

                return familia;
            }
        }

        public SubFamilias SaveSubFamilia(SubFamilias subfamilia)
        {
            using (var db = DB.GetSession())
            {
                if (db.Exists<SubFamilias>(subfamilia.Id))
                    db.Update(subfamilia);
                else
                    db.Insert(subfamilia);

                return subfamilia;
            }
        }

        public void ApagaSubFamilia(SubFamilias subfamilia)
        {
            using (var db = DB.GetSession())
            {
                // Deletion is by Id only; other fields of the passed object are ignored.
                if (db.Exists<SubFamilias>(subfamilia.Id))
                    db.DeleteById<SubFamilias>(subfamilia.Id);
            }
        }

        public void ApagaFamilia(Familias familia)
        {
            using (var db = DB.GetSession())
            {
                // Only the family record is removed; SubFamilias whose Familia points to it are
                // left as they are.
                if (db.Exists<Familias>(familia.Id))
                    db.DeleteById<Familias>(familia.Id);
            }
        }
    }

}
