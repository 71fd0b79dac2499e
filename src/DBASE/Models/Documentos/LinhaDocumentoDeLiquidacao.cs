/*
 * Holds one line of a settlement document, mapped by OrmLite to table
 * FATURACAO_LinhaDocumentoDeLiquidacao in schema dbo. It records the amount received and the
 * amount still pending against an original document, identified by type, series, number and id.
 */
using System;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack.Common;
using ServiceStack.DataAnnotations;

namespace Faturacao.DBASE.Models.Documentos
{
    [Schema("dbo")]
    [Alias("FATURACAO_LinhaDocumentoDeLiquidacao")]
    public class LinhaDocumentoDeLiquidacao : BaseModel
    {
        [AutoIncrement]
        [PrimaryKey]
        public int ID { get; set; }
        public String CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public String ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public String DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Links the line to its parent settlement document by that document's ID.
        /// </summary>
        public int DocumentoDeLiquidacaoID { get; set; }

        public string ExternalID { get; set; }
        public string ExternalIDRecibo { get; set; }
        /// <summary>
        /// Both amounts are stored as Double exactly as given; nothing here checks that they add
        /// up.
        /// </summary>
        public Double ValorRecebido { get; set; }
        public Double ValorPendente { get; set; }
        public String TipoDocOrig { get; set; }
        public String SerieOrig { get; set; }
        public int NumDocOrig { get; set; }
        public String IdDocOrig { get; set; }

        public LinhaDocumentoDeLiquidacao() { }

        /// <summary>
        /// Sets only the settlement fields and leaves the audit fields at their defaults. ID is
        /// auto-incremented, so the database assigns it on insert.
        /// </summary>
        public LinhaDocumentoDeLiquidacao(int ID, string ExternalID, string ExternalIDRecibo, int DocumentoDeLiquidacaoID, 
            Double ValorRecebido, Double ValorPendente, string TipoDocOrig, string SerieOrig, int NumDocOrig, string IdDocOrig)            
        {
            this.ID = ID;
            this.ExternalID = ExternalID;
            this.ExternalIDRecibo = ExternalIDRecibo;
            this.DocumentoDeLiquidacaoID = DocumentoDeLiquidacaoID;
            this.ValorRecebido = ValorRecebido;
            this.ValorPendente = ValorPendente;
            this.TipoDocOrig = TipoDocOrig;
            this.SerieOrig = SerieOrig;
            this.NumDocOrig = NumDocOrig;
            this.IdDocOrig = IdDocOrig;
        }
    }
}
