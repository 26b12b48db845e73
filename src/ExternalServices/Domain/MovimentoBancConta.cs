/*
 * Holds a movement code paired with a bank account, set either through the properties or through
 * the two-argument constructor.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class MovimentoBancConta
    {
        public string CodMov { get; set; }
        public string ContaBanc { get; set; }

        public MovimentoBancConta()
        {
        }

        public MovimentoBancConta( string codMov, string contabanco )
        {
            this.CodMov = codMov;
            this.ContaBanc = contabanco;
        }
    }
}
