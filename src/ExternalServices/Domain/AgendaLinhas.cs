/*
 * Bundles one agenda and its lines with a process number and a student name, all set at once by
 * the constructor. The list reference is stored as given, so later changes the caller makes to
 * that list show through Linhas.
 */
using Faturacao.DBASE.Models.Agenda;
using System.Collections.Generic;

namespace Faturacao.ExternalServices.Domain
{
    public class AgendaLinhas
    {
        private Agenda ag;
        private List<LinhaAgenda> linhas;
        private long processo;
        private string nomeAluno;

        public Agenda Ag { get => ag; set => ag = value; }
        public List<LinhaAgenda> Linhas { get => linhas; set => linhas = value; }
        public long Processo { get => processo; set => processo = value; }
        public string NomeAluno { get => nomeAluno; set => nomeAluno = value; }

        public AgendaLinhas(long Processo, string NomeAluno, Agenda Ag, List<LinhaAgenda> Linhas)
        {
            this.NomeAluno = NomeAluno;
            this.Processo = Processo;
            this.Ag = Ag;
            this.Linhas = Linhas;
        }
    }
}
