/*
 * Data holder for a bank remittance: its header values, total, collection date, its lines in
 * LinhasRem and the header response code and message, plus three flags.
 */
using System;
using System.Collections.Generic;

namespace Faturacao
{

    public class RemessaBancaria
    {
        public int Id { get; set; }
        public int IdFicheiro { get; set; }
        public int Ano { get; set; }
        public DateTime DataRemessa { get; set; }
        public double ValorTotal { get; set; }

        public DateTime DataCobranca { get; set; }

        public List<LinhasRemessasBanc> LinhasRem { get; set; }

        public string RespMsgCabecalho { get; set; }
        public string RespCodigoMsgCabecalho { get; set; }
        public bool ReExportar { get; set; }
        public bool FoiReExportado { get; set; }

        public bool TotalmenteRejeitada { get; set; }

        /// <summary>
        /// Sets the remittance date to today, the collection date to a fixed 1 January 1900, an
        /// empty line list and "" response texts.
        /// </summary>
        public RemessaBancaria()
        {
            this.DataRemessa = DateTime.Today;
            this.DataCobranca = new DateTime(1900, 1, 1);
            this.LinhasRem = new List<LinhasRemessasBanc>();
            RespCodigoMsgCabecalho = "";
            RespMsgCabecalho = "";

        }
        /// <summary>
        /// Leaves Id and IdFicheiro at 0 and all three flags false. The response texts still start
        /// as "".
        /// </summary>
        public RemessaBancaria(int Ano, DateTime DataRemessa, double ValorTotal, DateTime DataCobranca)
        {
            this.Ano = Ano;
            this.DataRemessa = DataRemessa;
            this.LinhasRem = new List<LinhasRemessasBanc>();

            this.ValorTotal = ValorTotal;
            this.DataCobranca = DataCobranca;

            RespCodigoMsgCabecalho = "";
            RespMsgCabecalho = "";

        }





    }
}
