/*
 * Reads, saves and removes PermissaoFuncionario records through sessions taken from DB, and each
 * public method opens and disposes its own session. DeleteAll and SaveAll are built on Get, Delete
 * and Save, so they use one session per record instead of sharing one. Save is an upsert keyed on
 * the record's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DAL;
using SisoDb;
using Faturacao.DBASE.Models;
using Faturacao.ExternalServices.Domain;

namespace Faturacao.API.V2
{
    public class APIPermissoes : API
    {
        private string CnnStr;

        public APIPermissoes(string identCnn) : base(identCnn)
        {
            CnnStr = identCnn;
        }

        public List<PermissaoFuncionario> Get()
        {
            using (ISession session = DB.GetSession())
            {
                // ToList runs the query and loads the results before the using block disposes the
                // session.
                return session.Query<PermissaoFuncionario>().ToList();
            }
        }

        /// <summary>
        /// Returns only the records whose FK_Func equals the given value. An unmatched value gives
        /// an empty list.
        /// </summary>
        public List<PermissaoFuncionario> Get(int fkFuncionario)
        {
            using (ISession session = DB.GetSession())
            {
                return session.Query<PermissaoFuncionario>().Where(x => x.FK_Func == fkFuncionario).ToList();
            }
        }

        public void Delete(int idPermissao)
        {
            using (ISession session = DB.GetSession())
            {
                session.DeleteById<PermissaoFuncionario>(idPermissao);
            }
        }


        public void DeleteAll()
        {
            // All records are loaded first, then deleted one at a time, each in its own session.
            // If one Delete throws, the records deleted before it stay deleted.
            List<PermissaoFuncionario> pf = Get();
            foreach (var item in pf)
            {
                Delete(item.Id);
            }
        }


        public List<PermissaoFuncionario> SaveAll(List<PermissaoFuncionario> Dados)
        {
            // Each element is replaced in place with what Save returns, so the caller gets back
            // the same list instance. An empty list is returned unchanged.
            for (int i = 0; i< Dados.Count();i++)
            {
                Dados[i] = Save(Dados[i]);
            }
            return Dados;
        }

        public PermissaoFuncionario Save(PermissaoFuncionario Dados)
        {
            using (ISession session = DB.GetSession())
            {
                // If a record with this Id already exists it is updated, otherwise it is inserted.
                // The same object is returned either way.
                if (session.Exists<PermissaoFuncionario>(Dados.Id))
                    session.Update<PermissaoFuncionario>(Dados);
                else
                    session.Insert<PermissaoFuncionario>(Dados);

                return Dados;
            }
        }


        public bool HaConfiguracoesGuardadas()
        {
            using (ISession session = DB.GetSession())
            {
                // True as soon as at least one record is stored.
                return session.Any<PermissaoFuncionario>();
            }
        }

    }
}
