/*
 * Holds the ClientId and ClientSecret credentials and the Entidade and SubEntidade codes for
 * IZIpay, each starting as an empty string rather than null.
 */
namespace Faturacao.ExternalServices.Multibanco {
    public class IZIpayConfig {

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Entidade { get; set; }
        public string SubEntidade { get; set; }

        public IZIpayConfig() {
            ClientId = "";
            ClientSecret = "";
            Entidade = "";
            SubEntidade = "";
        }
    }
}
