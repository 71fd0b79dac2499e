/*
 * Holds one collection-status record for a mandate: the collection date, a status string, and a
 * reversal code and description, all set by its single constructor.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
public class EstadoCobranca
{
    public string Mandato { get; set; }
    public DateTime DataCobranca { get; set; }
    public string EstadoTipoCobranca { get; set; }
    public string CodigoReversao { get; set; }
    public string DescricaoReversao { get; set; }

    public EstadoCobranca(string NumMandato, DateTime DataCobranca, string EstadoTipoCobranca, string CodRever,
        string DescriRever)
    {
        Mandato = NumMandato;
        this.DataCobranca = DataCobranca;
        this.EstadoTipoCobranca = EstadoTipoCobranca;
        CodigoReversao = CodRever;
        DescricaoReversao = DescriRever;
    }
}
}
