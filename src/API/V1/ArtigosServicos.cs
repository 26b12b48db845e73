using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using SisoDb;

using ManageExcel;

using Newtonsoft.Json;
using Faturacao;


namespace Faturacao.API.V1
{
	public class ArtigosServicos : API
	{
		private string CnnStr = "";
		
        public ArtigosServicos(string identCnn)
            : base(identCnn)
        {
                CnnStr = identCnn;
        }
		/// <summary>
		/// Upsert keyed on Id. The returned Id is read after the session is disposed, so it
		/// reflects any value the insert assigned.
		/// </summary>
		public int Save(Artigos A)
        {
            using (var Dbss = DAL.DB.GetSession())
            {
                if (Dbss.Exists<Artigos>(A.Id))
                    Dbss.Update(A);
                else
                    Dbss.Insert(A);
            }
            return A.Id;
        }


        public List<Artigos> Get(Boolean ApenasAtivos)
        {
            using (var Dbss = DAL.DB.GetSession())
            {
                if (ApenasAtivos)
                {
                    // Loads every item into memory and then filters on Anulado, so the query cost
                    // does not drop when only active items are wanted. Results are ordered by
                    // Descricao.
                    return Dbss.Query<Artigos>().ToList<Artigos>().FindAll(x => x.Anulado == false).ToList<Artigos>().OrderBy(x => x.Descricao).ToList<Artigos>();
                }
                return Dbss.Query<Artigos>().ToList<Artigos>().OrderBy(x => x.Descricao).ToList<Artigos>();
            }
        }
        public Artigos Get(int IdProduto)
        {
            using (var Dbss = DAL.DB.GetSession())
            {
                return Dbss.GetById<Faturacao.Artigos>(IdProduto);
            }
        }

        public Artigos Get(string referencia)
        {
            using (var Dbss = DAL.DB.GetSession())
            {
                // When several items share a reference, only the first match is returned. When
                // none match, the result is null.
                return Dbss.Query<Faturacao.Artigos>().Where(x => x.Referencia == referencia).FirstOrDefault();
            }
        }

        public Dictionary<int, Artigos> GetDcArtigos(Boolean ApenasAtivos)
        {
            return Get(ApenasAtivos).ToDictionary(key => key.Id, v => v);
        }

        public Dictionary<string, Artigos> GetDcArtigosReferencia(Boolean ApenasAtivos)
        {
            // ToDictionary throws on duplicate keys, so two items with the same Referencia, or a
            // null Referencia, make this fail.
            return Get(ApenasAtivos).ToDictionary(key => key.Referencia, v => v);
        }

        

        /// <summary>
        /// Deletes without the PodeApagar check, so items used by payment plans are removed too.
        /// </summary>
        public void Delete(int IdProduto)
        {
            using (var Dbss = DAL.DB.GetSession())
            {
                Dbss.DeleteById<Artigos>(IdProduto);
            }
        }
        public void Delete(Artigos A)
        {
            using (var Dbss = DAL.DB.GetSession())
            {
                   Dbss.DeleteById<Artigos>(A.Id);
            }
        }


        /// <summary>
        /// The item's own Id is excluded, so re-saving an item under its current reference does not
        /// count as a clash.
        /// </summary>
        public Boolean ExisteArtigoReferencia(int IdProduto, string Referencia)
        {
            using (var Dbss = DAL.DB.GetSession())
            {
                return Dbss.Query<Artigos>().Where(x => x.Referencia == Referencia && x.Id != IdProduto).Count() > 0;
            }
        }
        
        /// <summary>
        /// An item may be deleted only when no payment plan uses it.
        /// </summary>
        public bool PodeApagar(int IdProduto)
        {
            PlanosDePagamento PP = new PlanosDePagamento(CnnStr);
            return !PP.ExitePlanosComProduto(IdProduto);
        }

        /// <summary>
        /// Deletes only the items that no payment plan uses; items still referenced by a plan are
        /// kept. PodeApagar is queried once per item.
        /// </summary>
        public void ClearTable()
        {
            List<Artigos> list = Get(false);
            using (var Dbss = DAL.DB.GetSession())
            {
                foreach (Artigos A in list)
                {
                    if (PodeApagar(A.Id)) 
                       Dbss.DeleteById<Artigos>(A.Id);
                }
            }

        }

        /// <summary>
        /// Removes every item regardless of payment plans, unlike ClearTable.
        /// </summary>
        public void ClearAll()
        {
            using (var Dbss = Faturacao.DAL.DB.GetSession())
            {
                Dbss.Clear<Faturacao.Artigos>();
            }
        }
	}
}
