using Faturacao.DBASE.Models.Documentos;
using System.Collections.Generic;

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

        /// <summary>
        /// The stored requests with the given MB WAY request ids, by request id (the last one stored wins).
        /// </summary>
        public Dictionary<string, MBWayPedidos> GetPedidos(List<string> idsPedidos)
        {
            var dc = new Dictionary<string, MBWayPedidos>();
            foreach (var p in this.Get<MBWayPedidos>(x => idsPedidos.Contains(x.IdPedido)))
                dc[p.IdPedido] = p;
            return dc;
        }
    }
}
