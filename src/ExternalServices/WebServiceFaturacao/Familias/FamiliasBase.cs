/*
 * Forwards each family and subfamily read, save and delete call to an IFamilias implementation
 * that WsGerais.GetService builds from the access data, and returns its results and out messages
 * unchanged.
 */
namespace Faturacao.ExternalServices.WebServiceFaturacao.Familias
{
    public class FamiliasBase: IFamilias
    {
        /// <summary>
        /// Assigned once in the constructor and used by every method below, none of which adds
        /// logic of its own.
        /// </summary>
        IFamilias Service = null;

        public FamiliasBase(AcessoServico acesso)
        {
            Service = WsGerais.GetService<IFamilias>(acesso);
        }

        #region Familias/SubFamilias

        public System.Collections.Generic.List<Domain.Familias> GetFamilias(out string Msg)
        {
            return Service.GetFamilias(out Msg);
        }

        public void SaveFamilias(Domain.Familias familia, out string Msg)
        {
            Service.SaveFamilias(familia, out Msg);
        }

        public System.Collections.Generic.List<Domain.SubFamilias> GetSubFamilias(out string Msg)
        {
            return Service.GetSubFamilias(out Msg);
        }
            
        public void SaveSubFamilias(Domain.SubFamilias subfamilia, out string Msg)
        {
            Service.SaveSubFamilias(subfamilia, out Msg);
        }

        /// <summary>
        /// Both the returned string and Msg come straight from the underlying service.
        /// </summary>
        public string ApagarSubFamilias(Domain.SubFamilias subfamilia, out string Msg)
        {
            return Service.ApagarSubFamilias(subfamilia, out Msg);
        }

        public string ApagarFamilias(Domain.Familias familia, out string Msg)
        {
            return Service.ApagarFamilias(familia, out Msg);
        }

        #endregion
    }
}
