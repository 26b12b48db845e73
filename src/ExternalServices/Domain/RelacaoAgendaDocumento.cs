/*
 * Ties an IdAgenda and AnoLetivo to a student's name, EntAluno code and process number, a
 * responsible person's name, one DocumentosHistorico and a comment. The only constructor takes all
 * eight values. The setters let each value be replaced later without any checks.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class RelacaoAgendaDocumento
    {
        private int idAgenda;
        private int anoLetivo;
        private string nomeAluno;
        private string entAluno;
        private int numProcesso;
        private string nomeResponsavel;
        /// <summary>
        /// Keeps the DocumentosHistorico reference that was passed in, so changes made to that
        /// object elsewhere show through Doc.
        /// </summary>
        private DocumentosHistorico doc;
        private string comentario;

        public int IdAgenda { get => idAgenda; set => idAgenda = value; }
        public int AnoLetivo { get => anoLetivo; set => anoLetivo = value; }
        public string NomeAluno { get => nomeAluno; set => nomeAluno = value; }
        public string EntAluno { get => entAluno; set => entAluno = value; }
        public int NumProcesso { get => numProcesso; set => numProcesso = value; }
        public string NomeResponsavel { get => nomeResponsavel; set => nomeResponsavel = value; }
        public DocumentosHistorico Doc { get => doc; set => doc = value; }
        public string Comentario { get => comentario; set => comentario = value; }

        /// <summary>
        /// EntAluno is the last argument even though it is declared right after NomeAluno. Its
        /// neighbours NomeAluno, NomeResponsavel and Comentario are also strings, so a misplaced
        /// argument still compiles.
        /// </summary>
        public RelacaoAgendaDocumento(int IdAgenda, int AnoLetivo, string NomeAluno, int NumProcesso, string NomeResponsavel, DocumentosHistorico Doc, string Comentario, string EntAluno)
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
