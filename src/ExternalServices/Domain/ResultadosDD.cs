/*
 * Flat record of one direct-debit result. It holds group header data, header and payment batch
 * status codes with their descriptions, the transaction's service and reversal codes, and
 * collection, mandate and debtor details. Every field is text except DataHoraReport, so totals and
 * counts must be parsed before arithmetic.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class ResultadosDD
    {
        public string CreDtTm { get; set; }

        public string GrpMsgId { get; set; }

        public string GrpNumeroTansacoes { get; set; }
        public string GrpTotal { get; set; }


        public string CodigoCabecalho { get; set; }
        public string DescricaoCodigoCabecalho { get; set; }


        public string CodigoLotePagamento { get; set; }
        public string DescricaoCodigoLotePagamento { get; set; }


        public string ReferenciaDoc { get; set; }
        public string CodigoMensagemServico { get; set; }
        public string MensagemCodigoMensagemServico { get; set; }

        public string CodigoMotivoReversao { get; set; }
        public string MensagemCodigoMotivoReversao { get; set; }

        public string TotalLotePagto { get; set; }

        public string DataCobranca { get; set; }
        public string TipoCobranca { get; set; }
        public string Mandato { get; set; }
        public string NomeDevedor { get; set; }
        public string IBANDev { get; set; }
        public string BICDev { get; set; }

        //informações DCClientesServico
        public DateTime DataHoraReport { get; set; }

    }
}
