using Faturacao.DBASE.Models.Documentos;

namespace Faturacao.DBASE.Services.Documentos
{
    public class MBWayPedidosService : BaseService
    {
        /// <summary>
        /// Stores the payment request under the given user through the base Save, returning the
        /// saved object.
        /// </summary>
        public MBWayPedidos SavePedido(MBWayPedidos p, string utilizador)
        {
            return this.Save<MBWayPedidos>(p, utilizador);
        }
    }
}
