/*
 * Holds one line of a bank remittance identified by IdRemessa. It records the origin document's
 * id, type, series, number and total, and the customer's NIF, name, mandate, IBAN and SWIFT/BIC.
 * It also records the collection state, authorisation date and collection type, plus a reversal
 * code and description. Neither constructor sets any reversal data, and only the full constructor
 * derives Referencia from the origin document.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao
{
    public class LinhasRemessasBanc
    {
        public int IdRemessa { get; set; }
        public string IDDocOrig { get; set; }
        public string TipoDocOrig { get; set; }
        public string SerieOrig { get; set; }
        public int NumeroOrig { get; set; }
        public double TotalDocumento { get; set; } 
        public string NIF { get; set; }
        public string NomeCliente { get; set; }
        public string Mandato { get; set; }
        public string IBAN { get; set; }
        public string SwiftBIC { get; set; }
        public string Referencia { get; set; }
        public string EstadoCobranca { get; set; }
        public DateTime DataAutorizacao { get; set; }
        public string TipoCobranca { get; set; }
        public string CodigoReversao { get; set; }
        public string DescricaoReversao { get; set; }
        
        public LinhasRemessasBanc()
        {
            IDDocOrig = "";
            TipoDocOrig = "";
            SerieOrig = "";
            NIF = "";
            IBAN = "";
            Mandato = "";
            SwiftBIC = "";
            NomeCliente = "";
            Referencia = "";
            EstadoCobranca = "";
            DataAutorizacao = new DateTime(1900, 1, 1);
            // New lines default to collection type "FRST"; the full constructor takes the type
            // from its caller.
            TipoCobranca = "FRST";
            CodigoReversao = "";
            DescricaoReversao = "";
        }
        public LinhasRemessasBanc(int IdRemessa, string IDDocOrig, string TipoDocOrig, string SerieOrig, int NumeroOrig, string Nif, 
            string Mandato, string NomeCliente, string IBAN, string SwiftBIC, double TotalDocumento, 
            string EstadoCobranca, DateTime DataAutorizacao, string TipoCobranca)
        {
            this.IdRemessa = IdRemessa;
            this.IDDocOrig = IDDocOrig;
            this.TipoDocOrig = TipoDocOrig;
            this.SerieOrig = SerieOrig;
            this.NumeroOrig = NumeroOrig;
            this.TotalDocumento = TotalDocumento;
            NIF = Nif;
            this.IBAN = IBAN;
            this.Mandato = Mandato;
            this.SwiftBIC = SwiftBIC;
            this.NomeCliente = NomeCliente;
            // Referencia puts type, series and number after the letters T, S and N, so type FT,
            // series A and number 12 give "TFTSAN12".
            Referencia = "T" + TipoDocOrig + "S" + SerieOrig + "N" + NumeroOrig;
            this.EstadoCobranca = EstadoCobranca;
            this.DataAutorizacao = DataAutorizacao;
            this.TipoCobranca = TipoCobranca;
            CodigoReversao = "";
            DescricaoReversao = "";
        }
        /// <summary>
        /// Builds a readable document name, so FT, A and 12 give "FT A/12".
        /// </summary>
        public string GetNomeDocOrigem()
        {
            return TipoDocOrig + " " + SerieOrig + "/" + NumeroOrig;
        }
    }
}
