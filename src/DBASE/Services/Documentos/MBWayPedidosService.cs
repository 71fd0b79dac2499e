/*
 * Stores and looks up MBWay request records through the generic save and query methods that it
 * inherits from BaseService.
 */
namespace Faturacao.DBASE.Services.Documentos
{
	public class MBWayPedidosService : BaseService
	{
        public Models.Documentos.MBWayPedidos SavePedido(Faturacao.DBASE.Models.Documentos.MBWayPedidos p, string utilizador)
		{		   			
			return base.Save(p,utilizador);
		}				

		/// <summary>
		/// Request id -> stored request, for the requests of the list.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, Models.Documentos.MBWayPedidos> GetPedidos(System.Collections.Generic.List<string> idsPedidos)
		{
			var dic = new System.Collections.Generic.Dictionary<string, Models.Documentos.MBWayPedidos>();
			// Ids with no stored request are left out of the result, and if several stored rows
			// share an id, the one read last overwrites the earlier ones.
			foreach (var pedido in Get<Models.Documentos.MBWayPedidos>(x => idsPedidos.Contains(x.IdPedido)))
				dic[pedido.IdPedido] = pedido;
			return dic;
		}
	}
}
