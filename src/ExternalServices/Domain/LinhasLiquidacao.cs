/*
 * Describes one settlement line that links a receipt to the document it pays. It holds the
 * receipt's type, series, number, date and amounts next to the paid document's type, series,
 * number and id. Both constructors set every string property, and the two GetNome methods format
 * either side as "Tipo Serie/Num". The nested SIGE type holds a smaller record keyed by Int64 ids
 * and turns it into a LinhasLiquidacao that has only the ids, the origin fields and the value
 * filled in.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
    public class LinhasLiquidacao
    {
        public string IdLinha { get; set; }//Id linha no servidor
        public string IdRecibo { get; set; }//Id Historico do recibo (IdHistRecibo)
        public string IdHistorico { get; set; }//Id Historico do recibo (IdHistRecibo)
        //CabList.IdEntidade
        public string Entidade { get; set; }
        //Faturacao.TipoHistorico.Tipo do recibo
        public string TipoDoc { get; set; }
        //Faturacao.TipoHistorico.Serie do recibo
        public string Serie { get; set; }
        //CabList.NumDoc do recibo
        public int NumDoc { get; set; }
        //Datadc do recibo
        public DateTime DataRecibo { get; set; }
        //(LinList.Valor do recibo * -1)
        public double ValorRecibo { get; set; }
        //(LinList.Valor do recibo * -1) - LinList.Pendente do recibo
        public double ValorRecebido { get; set; }
        //LinList.Pendente do recibo
        public double ValorPendente { get; set; }

        //CabList.TipoDocOrigem
        public string TipoDocOrig { get; set; }
        //CabList.Serie do recibo
        public string SerieOrig { get; set; }
        //CabList.NumDocOrig
        public int NumDocOrig { get; set; }

        //Faturacao.IdHistorico que tenha o Tipo igual a TipoDocOrig e a Serie igual a SerieOrig e o Numdoc igual a NumDocOrig
        public string IdDoc { get; set; }

        //Faturacao.TipoHistorico.DataActualizacao do recibo
        public DateTime DataActualizacao { get; set; }

        /// <summary>
        /// Sets every string property to "" so code reading them never sees null; NumDoc,
        /// NumDocOrig and the doubles stay 0, and both dates stay DateTime.MinValue, the default
        /// for DateTime.
        /// </summary>
        public LinhasLiquidacao()
        {
            IdLinha = "";
            IdRecibo = "";
            IdHistorico = "";
            Entidade = "";
            TipoDoc = "";
            Serie = "";
            TipoDocOrig = "";
            SerieOrig = "";
            IdDoc = "";
        }

        /// <summary>
        /// Assigns each argument to the property of the same name. Argument order matters because
        /// neighbours share types: six strings come first and three doubles sit together, so a swap
        /// compiles silently.
        /// </summary>
        public LinhasLiquidacao(
            string IdLinha,
            string IdRecibo,
            string IdHistorico,
            string Entidade,
            string TipoDoc,
            string Serie,
            int NumDoc,
            DateTime DataRecibo,
            double ValorRecibo,
            double ValorRecebido,
            double ValorPendente,
            string TipoDocOrig,
            string SerieOrig,
            int NumDocOrig,
            string IdDocOrig,
            DateTime DataActualizacao
                                )
        {
            this.IdLinha = IdLinha;
            this.IdRecibo = IdRecibo;
            this.IdHistorico = IdHistorico;
            this.Entidade = Entidade;
            this.TipoDoc = TipoDoc;
            this.Serie = Serie;
            this.NumDoc = NumDoc;
            this.DataRecibo = DataRecibo;
            this.ValorRecibo = ValorRecibo;
            this.ValorRecebido = ValorRecebido;
            this.ValorPendente = ValorPendente;
            this.TipoDocOrig = TipoDocOrig;
            this.SerieOrig = SerieOrig;
            this.NumDocOrig = NumDocOrig;
            // The parameter is named IdDocOrig but is stored in IdDoc, the id of the paid
            // document.
            this.IdDoc = IdDocOrig;
            this.DataActualizacao = DataActualizacao;
        }

        //nome do documento do recibo
        public string GetNomeDocRecibo()
        {
            // Example: TipoDoc "FT", Serie "A" and NumDoc 12 give "FT A/12"; an object built with
            // the parameterless constructor gives " /0".
            return TipoDoc + " " + Serie + "/" + NumDoc;
        }
        //nome do documento a pagar
        public string GetNomeDocOrig()
        {
            // Same layout for the paid document, built from the three Orig fields.
            return TipoDocOrig + " " + SerieOrig + "/" + NumDocOrig;
        }

        /// <summary>
        /// A compact record whose ids are Int64; ToLinhasLiquidacao writes each id as decimal text.
        /// </summary>
        public class SIGE
        {
            public Int64 DocumentoReciboID { get; set; }
            public Int64 refRecibo { get; set; }
            public double Valor { get; set; }
            //TipoDocumentoOrigem
            public string CodigoTipoDocumentoOrigem { get; set; }
            //SerieOrigem
            public string SiglaSerieOrigem { get; set; }
            //NumOrigem
            public int NumOrigem { get; set; }
            public Int64 refDocumento { get; set; }

            /// <summary>
            /// DocumentoReciboID becomes IdLinha, refRecibo becomes IdRecibo and refDocumento
            /// becomes IdDoc. Valor goes into ValorRecebido, the tenth argument. IdHistorico,
            /// Entidade, TipoDoc and Serie are "", NumDoc, ValorRecibo and ValorPendente are 0, and
            /// both dates are DateTime.MinValue. As a result, GetNomeDocRecibo on the result gives
            /// " /0", while GetNomeDocOrig uses the origin fields copied here.
            /// </summary>
            public LinhasLiquidacao ToLinhasLiquidacao()
            {
                return new LinhasLiquidacao(
                                            DocumentoReciboID.ToString(),
                                            refRecibo.ToString(),
                                            "",
                                            "",
                                            "",
                                            "",
                                            0,
                                            DateTime.MinValue,
                                            0,
                                            Valor,
                                            0,
                                            CodigoTipoDocumentoOrigem,
                                            SiglaSerieOrigem,
                                            NumOrigem,
                                            refDocumento.ToString(),
                                            DateTime.MinValue
                                            );
            }
        }
    }
}
