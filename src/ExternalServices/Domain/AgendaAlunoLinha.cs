/*
 * Groups one agenda line for a student with the agenda it belongs to, plus the student's process
 * number, school year, class, a fine flag, a requisition document and warning text. The
 * constructor fills every property from its arguments.
 */
using Faturacao.DBASE.Models.Agenda;

namespace Faturacao.ExternalServices.Domain
{
    public class AgendaAlunoLinha
    {
        // Agenda
        public Agenda Ag { get; set; }
        public LinhaAgenda Linha { get; set; }
        public long Processo { get; set; }
        public string NomeAluno { get; set; }
        public string AnoEscolar { get; set; }
        public string Turma { get; set; }
        public bool ComMulta { get; set; }
        public DocRequisicoes Requisicao { get; set; }
        public string Avisos { get; set; }
        

        /// <summary>
        /// The parameter order differs from the property order: processo comes first, and ag and
        /// linha come after turma.
        /// </summary>
        public AgendaAlunoLinha(long processo, string nomeAluno, string anoEscolar, string turma, Agenda ag, LinhaAgenda linha,bool comMulta, DocRequisicoes requisicao, string avisos)
        {
            this.NomeAluno = nomeAluno;
            this.Processo = processo;
            this.Ag = ag;
            this.Linha = linha;
            this.AnoEscolar = anoEscolar;
            this.Turma = turma;
            this.ComMulta = comMulta;
            this.Requisicao = requisicao;
            this.Avisos = avisos;
        }

    }
}
