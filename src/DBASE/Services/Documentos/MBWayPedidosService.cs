namespace Faturacao.DBASE.Services.Documentos
{
	public class MBWayPedidosService : BaseService
	{
        /// <summary>
        /// The user name is passed through so the base save can record who saved it.
        /// </summary>
        public Models.Documentos.MBWayPedidos SavePedido(Faturacao.DBASE.Models.Documentos.MBWayPedidos p, string utilizador)
		{		   			
			return base.Save(p,utilizador);
		}				
	}
}
