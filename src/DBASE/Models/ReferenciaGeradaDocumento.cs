/*
 * Two OrmLite row models for references generated for documents. One links a document id to a
 * single reference. The other stores a main reference and two auxiliary ones, each with its own
 * optional total, plus an optional exchange rate and a payment id. Neither class has Schema or
 * Alias attributes, so OrmLite uses the class names as table names.
 */
using System;

using ServiceStack.OrmLite;
using ServiceStack.DataAnnotations;

namespace Faturacao.DBASE.Models
{
    public class ReferenciaGeradaDocumento : BaseModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string IDDocumento { get; set; }
        public string Referencia { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
    }

    public class ReferenciaGeradaDocFat : BaseModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Serie and Numero are text here, unlike the integer document number in
        /// DocumentoDeLiquidacao.
        /// </summary>
        public string IDDoc { get; set; }
        public string Serie { get; set; }
        public string Numero { get; set; }
        public DateTime Data { get; set; }
        public string ReferenciaGerada { get; set; }
        public string ReferenciaGeradaAuxUm { get; set; }
        public string ReferenciaGeradaAuxDois { get; set; }
        /// <summary>
        /// Nullable, so a reference can be saved with no total recorded.
        /// </summary>
        public decimal? ValorTotalReferenciaGerada { get; set; }
        public decimal? ValorTotalReferenciaGeradaAuxUm { get; set; }
        public decimal? ValorTotalReferenciaGeradaAuxDois { get; set; }
        public decimal? TaxaDeCambio { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
        public string IdIZIPay { get; set; }
    }
}
