/*
 * Shapes the JSON answer to an MB WAY status query: an overall state, time and message, plus one
 * Pedido for each queried request. PedidoRecibo pairs one such request with a document and a
 * message, all set by its constructor.
 */
using System.Collections.Generic;

namespace Faturacao
{
    public class MBWayRespEstado
    {
        public class Pedido
        {
            public string IdPedido { get; set; }
            public string Estado { get; set; }
            public string DataHoraPedidoRegistado { get; set; }
            public string DataHoraPedidoAtualizado { get; set; }
            public string MsgDescricao { get; set; }
        }

        public class PedidoRecibo {
            public Pedido DadosPedido { get; set; }
            public Faturacao.ExternalServices.Domain.Documento Doc { get; set; }
            public string MsgDoc { get; set; }

            public PedidoRecibo(Pedido dadosPedido, ExternalServices.Domain.Documento doc, string msg) {
                DadosPedido = dadosPedido;
                Doc = doc;
                MsgDoc = msg;
            }
        }

        /// <summary>
        /// Nothing here initialises this list, so it stays null when the response carries none.
        /// </summary>
        public List<Pedido> EstadoPedidos { get; set; }

        public string Estado { get; set; }
        public string DataHora { get; set; }
        public string MsgDescricao { get; set; }
    }
}
