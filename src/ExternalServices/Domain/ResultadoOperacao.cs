/*
 * Carries the outcome of an operation as a success flag and a message; the parameterless
 * constructor leaves the flag false and the message null.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class ResultadoOperacao
    {
        bool _Sucesso;
        string _Mensagem;
        public bool Sucesso { get => _Sucesso; set => _Sucesso = value; }
        public string Mensagem { get => _Mensagem; set => _Mensagem = value; }

        public ResultadoOperacao() { }

        public ResultadoOperacao(bool sucesso, string mensagem)
        {
            Sucesso = sucesso;
            Mensagem = mensagem;
        }
    }

}
