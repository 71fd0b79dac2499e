/*
 * Maps a student's institutional-email setting to dbo.FATURACAO_AlunoEmailInstitucional, and only
 * IdAluno, EnvAmbos and the audit and deletion columns are stored. The full constructor also fills
 * display fields marked [Ignore], which OrmLite neither writes nor reads, so they live only in
 * memory.
 */
namespace Faturacao.DBASE.Models.Cliente
{
    using Faturacao.DBASE.Models.Cliente;
    using ServiceStack.DataAnnotations;
    using ServiceStack.OrmLite;
    using System;

    [Schema("dbo")]
    [Alias("FATURACAO_AlunoEmailInstitucional")]
    public class AlunoEmailInstitucional : BaseModel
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

        /// <summary>
        /// This field is not mapped to a column, so it is not saved with the row and is left unset
        /// when the row is read back.
        /// </summary>
        [Ignore]
        public string EmailInstitucional { get; set; }

        [Ignore]
        public string NomeAluno { get; set; }

        [Ignore]
        public int NumProcesso { get; set; }

        public int IdAluno { get; set; }
        public bool EnvAmbos { get; set; }

        public AlunoEmailInstitucional() { }
        public AlunoEmailInstitucional(int ID, int IdAluno, bool EnvAmbos, int NumProcesso, string NomeAluno, string EmailInstitucional)
        {
            this.ID = ID;
            this.EnvAmbos = EnvAmbos;
            this.IdAluno = IdAluno;
            this.NomeAluno = NomeAluno;
            this.EmailInstitucional = EmailInstitucional;
            this.NumProcesso = NumProcesso;
        }
    }
}
