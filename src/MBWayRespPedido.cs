/*
 * Holds six string properties with no parsing or validation, so Valor and DataHora arrive as text
 * and callers must convert them.
 */
namespace Faturacao
{
    public class MBWayRespPedido
    {

        public string IdPedido { get; set; }
        public string Valor { get; set; }
        public string CodigoMoeda { get; set; }
        public string Estado { get; set; }
        public string DataHora { get; set; }
        public string MsgDescricao { get; set; }
    }
}
