/*
 * Maps one row of dbo.FATURACAO_Agenda through ServiceStack OrmLite, linking a school year, a
 * student id and a NIF, with audit and deletion columns and a Periodicidade column that defaults
 * to 0. Both constructors give the instance a fresh GUID string as ConcurrencyToken.
 * VerificaAlterouNifAlunoComDocumentos compares the stored NIF with a new one, but reports a
 * change only when the caller says documents exist.
 */
namespace Faturacao.DBASE.Models.Agenda
{
    using ServiceStack.DataAnnotations;
    using ServiceStack.OrmLite;
    using System;

    [Schema("dbo")]
    [Alias("FATURACAO_Agenda")]
    public class Agenda : BaseModel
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

        public int AnoLetivo { get; set; }

        public string NIF { get; set; }

        public int IdAluno { get; set; }

        public string ConcurrencyToken { get; set; }

        [Default(typeof(int), "0")]
        public int Periodicidade { get; set; }

        public Agenda()
        {
            // Each new instance gets a distinct token, and no other member here changes it.
            ConcurrencyToken = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Sets only ID, AnoLetivo, IdAluno and NIF, with NIF last in the parameter list, unlike
        /// the field order.
        /// </summary>
        public Agenda(int ID, int AnoLetivo, int IdAluno, string NIF)
        {
            this.ID = ID;
            this.AnoLetivo = AnoLetivo;
            this.NIF = NIF;
            this.IdAluno = IdAluno;

            ConcurrencyToken = System.Guid.NewGuid().ToString();
        }


        /// <summary>
        /// Verifica se alterou nif com documentos ativos
        /// </summary>
        /// <param name="TemDocumentos">true se tiver documentos, false se não tiver</param>
        public bool VerificaAlterouNifAlunoComDocumentos(string Nif, string CnnIdent, bool TemDocumentos)
        {
            if (TemDocumentos == false)
                return false;

            // This is an ordinal comparison, so null against a value, or a change only in case or
            // spacing, also counts as a different NIF and gives true when documents exist.
            if (this.NIF != Nif)
            {
                //HÁ DOCUMENTOS DO ALUNO
                return true;
            }
            return false;
        }
    }
}
