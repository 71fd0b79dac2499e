/*
 * Maps one line of a DocumentoPendenteCC document to the table FATURACAO_LinhaDocumentoPendenteCC
 * in schema dbo through ServiceStack OrmLite attributes. It has the same layout as the sales
 * document line, with DocumentoPendenteCCID as the parent link and PrecoUnitario and Total as its
 * amounts.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Documentos
{
    [Alias("FATURACAO_LinhaDocumentoPendenteCC")]
    [Schema("dbo")]
    public class LinhaDocumentoPendenteCC : BaseModel
    {
        /// <summary>
        /// The database assigns this key on insert.
        /// </summary>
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

        public string ExternalID { get; set; }

        public int DocumentoPendenteCCID { get; set; }

        public double Quantidade { get; set; }

        public string CodigoIva { get; set; }

        public double PrecoUnitario { get; set; }

        public double Total { get; set; }

        public double Iva { get; set; }

        public string Descricao { get; set; }

        public string ExternalIDDoc { get; set; } 

        public string Referencia { get; set; }
    }
}
