/*
 * Pairs a Valor amount with an InfoDocGerado held as DocOriginal.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class LinhaRecibo
    {
        public double Valor { get; set; }
        public InfoDocGerado DocOriginal { get; set; }

        public LinhaRecibo()
        {
            
        }
    }
}
