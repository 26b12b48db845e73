/*
 * Reads, saves and deletes ConfProdutoCiclo rows through the inherited helpers. It also builds an
 * in-memory map from each row's cycle and meal-type key to that row.
 */
using Faturacao.DBASE.Models;
using InovarMais.Core;
using InovarMais.Core.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Services
{
    /// <summary>
    /// Classe de configuração do ciclo e tipo refeição por produto
    /// </summary>
    public class ConfProdutoCicloService : BaseService
    {
        public ConfProdutoCiclo GetId(int Id)
        {
            return Get<ConfProdutoCiclo>(Id);
        }

        public ConfProdutoCiclo SaveConf(ConfProdutoCiclo p, string Utilizador)
        {
            return Save(p, Utilizador);
        }

        public List<ConfProdutoCiclo> GetAll()
        {
            return Get<ConfProdutoCiclo>();
        }

        private static Object Semaforo = new Object();

        /// <summary>
        /// Dicionário das keysCiclo_TipoRefeicao com a sua configuração
        /// </summary>
        public Dictionary<String, ConfProdutoCiclo> GetDcIdNivelTipoRefeicaoProduto()
        {
            Dictionary<String, ConfProdutoCiclo> dc = new Dictionary<String, ConfProdutoCiclo>();
            // Loads every row on each call. Nothing is cached between calls.
            List<ConfProdutoCiclo> lst = GetAll();
            foreach (var item in lst)
            {
                // The key is whatever SetKeyCicloTipoRefeicao returns. When two rows yield the
                // same key, the row later in the list replaces the earlier one.
                dc[item.SetKeyCicloTipoRefeicao()] = item;
            }
            return dc;
        }

        public void Remove(int Id)
        {
            using (IDbConnection db = DBFactory.Open())
            {
                // Opens its own connection instead of using the inherited Delete, and reports no
                // result.
                db.DeleteById<ConfProdutoCiclo>(Id);              
            }
        }
    }
}
