/*
 * Adds a generic save to database connections that inserts a model when its ID is 0 and otherwise
 * updates it, stamping audit fields with the given user and current time.
 */
using Faturacao.DBASE.Models;
using ServiceStack.OrmLite;
using System;
using System.Data;

namespace Faturacao.DBASE
{
    public static class ExtensionMethods
    {
        public static T Save<T>(this IDbConnection db, T e, string Utilizador) where T : BaseModel, new()
        {
            T original;

            if (e.ID == 0)
            {
                e.CreatedOn = DateTime.Now;
                e.ModifiedOn = DateTime.Now;
                e.CreatedBy = Utilizador;
                db.Insert(e);
                // Writes the generated key back, so saving the returned object again takes the
                // update branch.
                e.ID = (int)db.GetLastInsertId();
            }
            else
            {
                original = db.GetById<T>(e.ID);
                e.CreatedOn = original.CreatedOn;
                e.ModifiedOn = DateTime.Now;
                e.ModifiedBy = Utilizador;
                db.Update(e);
            }
            return e;
        }
    }
}
