namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Payment plan options for one student.
    /// </summary>
    public class AlunoPlanoPagamento
    {
        /// <summary>
        /// ID Aluno na Escola
        /// </summary>
        public int IdAluno { get; set; }

        /// <summary>
        /// Plano esta na agenda/calendario apenas se tiver fatura feita?
        /// </summary>
        public bool PlanoNaAgendaSoComFatura { get; set; }

        /// <summary>
        /// Both values are required, as there is no parameterless constructor.
        /// </summary>
        public AlunoPlanoPagamento(int IdAluno, bool PlanoNaAgendaSoComFatura)
        {
            this.IdAluno = IdAluno;
            this.PlanoNaAgendaSoComFatura = PlanoNaAgendaSoComFatura;
        }
    }
}
