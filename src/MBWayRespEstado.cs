/*
 * Mirrors the JSON returned by the MB WAY state query: an overall state, timestamp and message,
 * plus one Pedido per payment request. All timestamps are kept as strings. PedidoRecibo ties a
 * returned Pedido to a billing document and a message about it.
 */
using System.Collections.Generic;

namespace Faturacao
{
    /// <summary>
    /// Used as the target type of client.Execute in WsMBwayService.GetEstadoPedidos, so its
    /// property names are what RestSharp matches against the response fields.
    /// </summary>
    public class MBWayRespEstado
    {
        public class Pedido
        {
            string idPedido;
            string estado;
            string dataHoraPedidoRegistado;
            string dataHoraPedidoAtualizado;
            string msgDescricao;

            public string IdPedido { get => idPedido; set => idPedido = value; }
            public string Estado { get => estado; set => estado = value; }
            public string DataHoraPedidoRegistado { get => dataHoraPedidoRegistado; set => dataHoraPedidoRegistado = value; }
            public string DataHoraPedidoAtualizado { get => dataHoraPedidoAtualizado; set => dataHoraPedidoAtualizado = value; }
            public string MsgDescricao { get => msgDescricao; set => msgDescricao = value; }
        }

        /// <summary>
        /// Has no parameterless constructor; the only constructor shown sets all three values.
        /// </summary>
        public class PedidoRecibo
        {
 
            public Pedido DadosPedido { get; set; }
            public Faturacao.ExternalServices.Domain.Documento Doc { get; set; }
            public string MsgDoc { get; set; }

            public PedidoRecibo(Pedido dadosPedido, Faturacao.ExternalServices.Domain.Documento doc, string msg)
            {
                this.DadosPedido = dadosPedido;
                this.Doc = doc;
                this.MsgDoc = msg;
            }
        }


        List<Pedido> estadoPedidos;
        string estado;
        string dataHora;
        string msgDescricao;

        public List<Pedido> EstadoPedidos { get => estadoPedidos; set => estadoPedidos = value; }
        public string Estado { get => estado; set => estado = value; }
        public string DataHora { get => dataHora; set => dataHora = value; }
        public string MsgDescricao { get => msgDescricao; set => msgDescricao = value; }
    }
}
