/*
 * Holds the client id, client secret, API key and entity for the Multibanco payment service, all
 * starting as empty strings rather than null.
 */
namespace Faturacao.ExternalServices.Multibanco
{
    public class EupagoConfig
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string APIKey { get; set; }
        public string Entidade { get; set; }

        public EupagoConfig()
        {
            ClientId = "";
            ClientSecret = "";
            APIKey = "";
            Entidade = "";
        }
    }
}
