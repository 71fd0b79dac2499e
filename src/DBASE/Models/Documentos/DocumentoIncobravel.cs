/*
 * Maps dbo.FATURACAO_DocumentoIncobravel, where each row marks one document as uncollectable by
 * its external id. DocumentosGeralService creates these rows from a sales document's
 * ExternalIDdoc.
 */
namespace Faturacao.DBASE.Models.Documentos
{
    using ServiceStack.DataAnnotations;
    using ServiceStack.OrmLite;
    using System;

    [Schema("dbo")]
    [Alias("FATURACAO_DocumentoIncobravel")]
    public class DocumentoIncobravel : BaseModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public string DeletedBy { get; set; }

        public DateTime? DeletedOn { get; set; }

        public bool Deleted { get; set; }

        public string ExternalIDdoc { get; set; }

        public DocumentoIncobravel() { }

        /// <summary>
        /// Only ExternalIDdoc is set, and the audit fields keep their defaults.
        /// </summary>
        public DocumentoIncobravel(string idDoc)
        {
            ExternalIDdoc = idDoc;
        }
    }
}
