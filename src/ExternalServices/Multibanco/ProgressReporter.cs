namespace Faturacao.ExternalServices.Multibanco
{
    /// <summary>
    /// Progress of a batch (CriaReferencias): the bar's range, the step reached and the last message, for the host
    /// to show.
    /// </summary>
    public class ProgressReporter
    {
        public int Minimo { get; private set; }
        public int Maximo { get; private set; }
        public int Valor { get; private set; }
        public string Titulo { get; private set; }
        public string Mensagem { get; private set; }

        public void SetMinMaxProgressBar(int minimo, int maximo)
        {
            Minimo = minimo;
            Maximo = maximo;
            Valor = minimo;
        }

        public void ReportProgress(int valor, string titulo, string mensagem)
        {
            Valor = valor;
            Titulo = titulo;
            Mensagem = mensagem;
        }
    }
}
