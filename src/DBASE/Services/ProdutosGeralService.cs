/*
 * Saves discount rate types, either one at a time or as a list.
 */
using Faturacao.DBASE.Models;
using InovarMais.Core;
using InovarMais.Core.Shared;
using System.Collections.Generic;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Services
{
    public class ProdutosGeralService: BaseService
    {
        public TipoTaxaDesconto SaveTipoTaxaDesconto(TipoTaxaDesconto info, string utilizador)
        {
            return Save(info, utilizador);
        }


        public void SaveTipoTaxaDesconto(List<TipoTaxaDesconto> lstInfo, string utilizador)
        {
            // Items are saved one by one in list order with no shared transaction, so a failure
            // leaves the earlier items saved.
            foreach (TipoTaxaDesconto info in lstInfo)
            {
                SaveTipoTaxaDesconto(info, utilizador);
            }
        }
    }
}
