/*
 * Records the outcome of processing one document for a schedule. It holds the run and user that
 * produced it, the document's identity, date and total, the client, and a success flag with a
 * message.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class RelatorioProcessamentoDocs
    {
        public int IdAgenda { get; set; }
        public DateTime DataProcessamento { get; set; }
        public string GUIDProcessamento { get; set; }
        public string IDDoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public string Mensagem { get; set; }
        public string NomeCli { get; set; }
        public string NIF { get; set; }
        public bool Sucesso { get; set; }
        public DateTime DataDoc { get; set; }
        public string IDUtilizador { get; set; }
        public double TotalDocumento { get; set; }

        /// <summary>
        /// Assigns each argument to the property of the same name. DataDoc comes fourth, right
        /// after GUIDProcessamento, not in property order.
        /// </summary>
        public RelatorioProcessamentoDocs(
            int IdAgenda,
            DateTime DataProcessamento,
            string GUIDProcessamento,
            DateTime DataDoc,
            string IDDoc,
            string TipoDoc,
            string Serie,
            int NumDoc,
            string Mensagem,
            string NomeCli,
            string NIF,
            bool Sucesso,
            string IDUtilizador,
            double TotalDocumento
            )
        {
            this.IdAgenda = IdAgenda;
            this.DataProcessamento = DataProcessamento;
            this.GUIDProcessamento = GUIDProcessamento;
            this.DataDoc = DataDoc;
            this.IDDoc = IDDoc;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.Mensagem = Mensagem;
            this.NomeCli = NomeCli;
            this.NIF = NIF;
            this.Sucesso = Sucesso;
            this.IDUtilizador = IDUtilizador;
            this.TotalDocumento = TotalDocumento;
        }

        /// <summary>
        /// Builds "type series/number". Example: TipoDoc "T1", Serie "S" and NumDoc 7 give "T1
        /// S/7". Null strings join as empty, so a null TipoDoc gives " S/7".
        /// </summary>
        public string GetNomeDoc()
        {
            return TipoDoc + " " + Serie + "/" + NumDoc;
        }
    }
}
