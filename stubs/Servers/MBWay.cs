// Stand-in for IFTHENPAY MB WAY (ifthenpaymbw.asmx: SetPedidoJSON, EstadoPedidosJSON, no Basic auth, bare JSON
// answers): it keeps the payment requests it accepted, each pending until a test records it paid with
// RegistarPagamento.
using System;
using System.Collections.Generic;
using System.Globalization;
using Faturacao;

namespace Servers
{
    public static class MBWay
    {
        private const string Servico = "ifthenpaymbw.asmx/";
        public const string Pendente = "PENDENTE";
        public const string Pago = "PAGO";

        /// <summary>What is read of the body the client posts: a request, or a status query (idsPedido).</summary>
        private class Corpo
        {
            public string mbWayKey { get; set; }
            public string valor { get; set; }
            public string nrTlm { get; set; }
            public List<string> idsPedido { get; set; }
        }

        private class PedidoMBWay
        {
            public string Chave, Estado = Pendente;
            public decimal Valor;
            public DateTime Registado, Atualizado;
        }

        private static readonly object bloqueio = new object();
        private static readonly Dictionary<string, PedidoMBWay> pedidos = new Dictionary<string, PedidoMBWay>();

        public static void Registar(Servidor s)
        {
            s.Registar("POST", Servico + "SetPedidoJSON", p => SetPedido(p.Ler<Corpo>()), false);
            s.Registar("POST", Servico + "EstadoPedidosJSON", p => EstadoPedidos(p.Ler<Corpo>()), false);
        }

        /// <summary>
        /// Records the payment of a request, as the customer's approval in the app would: the amount must be the one
        /// requested. Gives an error for an unknown request or another amount.
        /// </summary>
        public static void RegistarPagamento(string idPedido, double valor, DateTime data)
        {
            lock (bloqueio)
            {
                PedidoMBWay pedido;
                if (!pedidos.TryGetValue(idPedido, out pedido))
                    throw new ArgumentException("Pedido MB WAY inexistente: " + idPedido);
                if (pedido.Valor != Math.Round((decimal)valor, 2))
                    throw new ArgumentException("O pedido " + idPedido + " é de " + pedido.Valor.ToString("0.00", CultureInfo.InvariantCulture));
                pedido.Estado = Pago;
                pedido.Atualizado = data;
            }
        }

        private static Resposta SetPedido(Corpo corpo)
        {
            decimal valor;
            string erro = null;
            if (string.IsNullOrEmpty(corpo.mbWayKey))
                erro = "Falta a chave MB WAY";
            else if (string.IsNullOrEmpty(corpo.nrTlm))
                erro = "Falta o número de telemóvel";
            if (!decimal.TryParse(corpo.valor, NumberStyles.Number, CultureInfo.InvariantCulture, out valor) || valor <= 0)
                erro = erro ?? "Valor inválido";
            var agora = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
            if (erro != null)
                return Resposta.Json(new MBWayRespPedido { IdPedido = "", Valor = corpo.valor, CodigoMoeda = "EUR", Estado = "100", DataHora = agora, MsgDescricao = erro });

            var id = Guid.NewGuid().ToString("N");
            lock (bloqueio)
                pedidos[id] = new PedidoMBWay { Chave = corpo.mbWayKey, Valor = valor, Registado = DateTime.Now };
            return Resposta.Json(new MBWayRespPedido { IdPedido = id, Valor = corpo.valor, CodigoMoeda = "EUR", Estado = "000", DataHora = agora, MsgDescricao = "Pedido registado" });
        }

        /// <summary>The state of each request asked for; a request of another key, or none, is "INEXISTENTE".</summary>
        private static Resposta EstadoPedidos(Corpo corpo)
        {
            var resposta = new MBWayRespEstado { EstadoPedidos = new List<MBWayRespEstado.Pedido>(), DataHora = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") };
            if (string.IsNullOrEmpty(corpo.mbWayKey))
            {
                resposta.Estado = "100";
                resposta.MsgDescricao = "Falta a chave MB WAY";
                return Resposta.Json(resposta);
            }
            lock (bloqueio)
                foreach (var id in corpo.idsPedido ?? new List<string>())
                {
                    PedidoMBWay pedido;
                    if (!pedidos.TryGetValue(id, out pedido) || pedido.Chave != corpo.mbWayKey)
                    {
                        resposta.EstadoPedidos.Add(new MBWayRespEstado.Pedido { IdPedido = id, Estado = "INEXISTENTE", MsgDescricao = "Pedido inexistente" });
                        continue;
                    }
                    resposta.EstadoPedidos.Add(new MBWayRespEstado.Pedido
                    {
                        IdPedido = id, Estado = pedido.Estado, DataHoraPedidoRegistado = pedido.Registado.ToString("dd-MM-yyyy HH:mm:ss"),
                        DataHoraPedidoAtualizado = pedido.Estado == Pago ? pedido.Atualizado.ToString("dd-MM-yyyy HH:mm:ss") : "",
                        MsgDescricao = pedido.Estado == Pago ? "Pedido pago" : "Pedido pendente"
                    });
                }
            resposta.Estado = "000";
            resposta.MsgDescricao = "Consulta efetuada";
            return Resposta.Json(resposta);
        }
    }
}
