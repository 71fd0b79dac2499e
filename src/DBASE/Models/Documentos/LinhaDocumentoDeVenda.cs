/*
 * Maps one line of a sales document to the table FATURACAO_LinhaDocumentoDeVenda in schema dbo
 * through ServiceStack OrmLite attributes. DocumentoDeVendaID ties the line to its parent
 * document. The Created, Modified and Deleted fields, with Deleted as a flag, record who changed
 * the row and when.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Documentos
{
    [Alias("FATURACAO_LinhaDocumentoDeVenda")]
    [Schema("dbo")]
    public class LinhaDocumentoDeVenda : BaseModel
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

        public int DocumentoDeVendaID { get; set; }

        public double Quantidade { get; set; }

        public string CodigoIva { get; set; }

        public double Desconto { get; set; }

        public double PrecoFinalSemDesconto { get; set; }

        public double Valor { get; set; }
        
        public double Iva { get; set; }

        public string Descricao { get; set; }

        public string ExternalIDdoc { get; set; } 
        
        public string Referencia { get; set; }
    }
}
