/*
 * Carries one student id and the PlanoNaAgendaSoComFatura flag, both set together through the
 * constructor and exposed as settable properties.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class AlunoPlanoPagamento
    {
        #region Getters/Setters

        public int IdAluno { get; set; }
        
        public bool PlanoNaAgendaSoComFatura { get; set; }

        #endregion

        public AlunoPlanoPagamento(int IdAluno, bool PlanoNaAgendaSoComFatura)
        {
            this.IdAluno = IdAluno;
            this.PlanoNaAgendaSoComFatura = PlanoNaAgendaSoComFatura;
        }

    }

}
