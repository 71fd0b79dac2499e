/*
 * Persists one payment request tied to a sales document. It records the document's id, type,
 * series and number along with the request id, phone number, amount and reference.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;

namespace Faturacao.DBASE.Models.Documentos
{
    /// <summary>
    /// OrmLite maps the class to table FATURACAO_MBWayPedidos in schema dbo.
    /// </summary>
    [Schema("dbo"), Alias("FATURACAO_MBWayPedidos")]
    public class MBWayPedidos: BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }

        //campos do pedido
        public string IDdoc { get; set; }
        public string TipoDoc { get; set; }
        public string Serie { get; set; }
        public int NumDoc { get; set; }
        public string IdPedido { get; set; }
        public string NumTelm { get; set; }
        public double Valor { get; set; }
        public string Referencia { get; set; }
        

        /// <summary>
        /// Leaves every field at its default.
        /// </summary>
        public MBWayPedidos()
        {
        }

        /// <summary>
        /// The parameters are not in property order: idPedido comes second and telem last. ID and
        /// the audit fields are not set.
        /// </summary>
        public MBWayPedidos(string idDoc,string idPedido, string tipoDoc, string serie, int numDoc, double valor, string referencia,string telem)
        {
            this.IDdoc = idDoc;
            this.IdPedido = idPedido;
            this.TipoDoc = tipoDoc;
            this.Serie = serie;
            this.NumDoc = numDoc;
            this.Valor = valor;
            this.Referencia = referencia;
            this.NumTelm = telem;
        }
    }
}
