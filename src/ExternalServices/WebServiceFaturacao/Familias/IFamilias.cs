/*
 * A contract to read, save and delete product families and subfamilies; WsGerais.GetService
 * chooses the SIGE or ERP implementation. Each member reports problems through its out Msg.
 */
using System.Collections.Generic;

namespace Faturacao.ExternalServices.WebServiceFaturacao.Familias
{
    /// <summary>
    /// Families and subfamilies of products in the billing web service.
    /// </summary>
    public interface IFamilias
    {
        List<Domain.Familias> GetFamilias(out string Msg);

        void SaveFamilias(Domain.Familias familia, out string Msg);

        List<Domain.SubFamilias> GetSubFamilias(out string Msg);

        void SaveSubFamilias(Domain.SubFamilias subfamilia, out string Msg);

        /// <summary>
        /// Deletes also return a string besides Msg.
        /// </summary>
        string ApagarSubFamilias(Domain.SubFamilias subfamilia, out string Msg);

        string ApagarFamilias(Domain.Familias familia, out string Msg);
    }
}
