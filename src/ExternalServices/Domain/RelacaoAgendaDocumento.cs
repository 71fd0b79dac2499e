/*
 * Links an agenda entry and school year to a historical document. It also holds the student's
 * name, entity and process number, the name of the responsible person, and a comment. Only the
 * full constructor exists, so each instance is built with all eight values.
 */
using ServiceStack.OrmLite;
using ServiceStack.DataAnnotations;

namespace Faturacao.ExternalServices.Domain
{
    public class RelacaoAgendaDocumento
    {
        public int IdAgenda { get; set; }

        public int AnoLetivo { get; set; }

        public string NomeAluno { get; set; }

        public string EntAluno { get; set; }
        public int NumProcesso { get; set; }

        public string NomeResponsavel { get; set; }
        public DocumentosHistorico Doc { get; set; }

        public string Comentario { get; set; }

        public RelacaoAgendaDocumento(int IdAgenda, int AnoLetivo, string NomeAluno, int NumProcesso, string NomeResponsavel, DocumentosHistorico Doc, string Comentario,string EntAluno)
        {
            this.IdAgenda = IdAgenda;
            this.AnoLetivo = AnoLetivo;
            this.NomeAluno = NomeAluno;
            this.NumProcesso = NumProcesso;
            this.NomeResponsavel = NomeResponsavel;
            this.Doc = Doc;
            this.Comentario = Comentario;
            this.EntAluno = EntAluno;

        }
    }
}
