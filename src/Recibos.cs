using System;


namespace Faturacao {
    /// <summary>
    /// Modelo que representa a relacao de um recibo com o doc de origem
    /// </summary>
    public class Recibos {

        public string Recibo { get; set; }//recibo a ser analisado
        public string Id { get; set; } // Id do documento de origem
        public double ValorPago { get; set; }//montante pago do doc ORIGEM, recibo escolhido para ver montante desse recibo
        public DateTime Data { get; set; }

        public string Serie { get; set; }
        public int Numero { get; set; }
        public string TipoDoc { get; set; }

        /// <summary>
        /// 1900-01-01 serves as the "no date" value instead of DateTime.MinValue; Numero and
        /// ValorPago remain 0.
        /// </summary>
        public Recibos() {

            Id = "";
            Data = new DateTime(1900,1,1);
            Recibo = "";
            Serie = "";
            TipoDoc = "";
        }

        public Recibos(string Id, string Recibo, double ValorPago, DateTime Data, string TipoDoc, string Serie, int Numero ) {

            // A DateTime.MinValue date is replaced by 1900-01-01 so both constructors use the same
            // empty date.
            if (Data == DateTime.MinValue)
                Data = new DateTime(1900,1,1);

            this.Id = Id;
            this.Recibo = Recibo;
            this.ValorPago = ValorPago;
            this.Data = Data;
            this.Serie = Serie;
            this.TipoDoc = TipoDoc;
            this.Numero = Numero;

        }

        /// <summary>
        /// Goes through the full constructor, so the copy gets the same MinValue-to-1900 date
        /// replacement; all fields are strings or value types, so the copy shares no mutable state.
        /// </summary>
        public  Recibos Clone()
        {

            return new Recibos(this.Id,
                               this.Recibo,
                               this.ValorPago,
                               this.Data,
                               this.TipoDoc,
                               this.Serie, 
                               this.Numero);
        }
    }
}
