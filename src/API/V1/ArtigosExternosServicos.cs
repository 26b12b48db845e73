/*
 * Stores and reads ArtigoExterno documents through SisoDb, opening and disposing a separate
 * session inside every method, so no two calls share a session or unit of work. Besides saving,
 * fetching, deleting and clearing, it checks that a reference is not used by another article. It
 * also asks PlanosDePagamento whether an article may be deleted.
 */
#region << Uses >>

using System;
using System.Collections.Generic;
using System.Linq;
using Faturacao.DAL;
using SisoDb;
using System.Linq.Expressions;

#endregion

namespace Faturacao.API.V1
{
    public class ArtigosExternosServicos : API
    {
        #region << Prop V1 >>

        /// <summary>
        /// Kept so PodeApagar can build PlanosDePagamento with the same connection identifier that
        /// is given to the base class.
        /// </summary>
        private string CnnStr;

        #endregion

        #region << Construtor >>

        public ArtigosExternosServicos(string identCnn)
            : base(identCnn)
        {
            CnnStr = identCnn;
        }

        #endregion

        public int Save(ArtigoExterno A)
        {
            using (ISession SdbSession = DB.GetSession())
            {
                // Acts as an upsert: an Id already stored is updated and any other is inserted;
                // the Id returned is read from A after the write.
                if (SdbSession.Exists<ArtigoExterno>(A.Id))
                {
                    SdbSession.Update(A);
                }
                else
                {
                    SdbSession.Insert(A);
                }
                return A.Id;
            }
        }

        public List<ArtigoExterno> Get()
        {
            using (ISession SdbSession = DB.GetSession())
            {
               return SdbSession.Query<ArtigoExterno>().ToList().ToList();               
            }
        }

        public ArtigoExterno Get(int IdProduto)
        {
            using (ISession SdbSession = DB.GetSession())
            {
                return SdbSession.GetById<ArtigoExterno>(IdProduto);                
            }
        }

        public Dictionary<int, ArtigoExterno> GetDcArtigos()
        {
           // Keys are article Ids; ToDictionary throws if two returned articles share one.
           return Get().ToDictionary(key => key.Id, v => v);            
        }

        public void Delete(int IdProduto)
        {
            using (ISession SdbSession = DB.GetSession())
            {
                SdbSession.DeleteById<ArtigoExterno>(IdProduto);
            }
        }

        public void Delete(ArtigoExterno A)
        {
            using (ISession SdbSession = DB.GetSession())
            {
                SdbSession.DeleteById<ArtigoExterno>(A.Id);
            }
        }

        public bool ExisteArtigoReferencia(int IdProduto, string Referencia)
        {
            using (ISession SdbSession = DB.GetSession())
            {
                // The article's own Id is excluded so an edit that keeps its reference passes:
                // article 5 with reference R gives false unless another article also has R.
                return SdbSession.Query<ArtigoExterno>().Where(x => x.Referencia == Referencia && x.Id != IdProduto).Count() > 0;
            }
            
        }

        /// <summary>
        /// Verifica se pode apagar o produto porque não estar definido nos planos de pagamento
        /// </summary>
        public bool PodeApagar(int IdProduto)
        {
            PlanosDePagamento PP = new PlanosDePagamento(CnnStr);
            return !PP.ExitePlanosComProduto(IdProduto);
        }

        public void ClearTable()
        {
            using (ISession SdbSession = DB.GetSession())
            {
                // Removes every stored ArtigoExterno, not a single one.
                SdbSession.Clear<ArtigoExterno>();
            }
        }
        
    }
}
