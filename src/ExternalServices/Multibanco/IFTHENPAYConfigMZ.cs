/*
 * Holds entity, subentity and API key settings for Multibanco payments, each defaulting to an
 * empty string instead of null.
 */
using ServiceStack;
using IFTHENPAY;

namespace Faturacao.ExternalServices.Multibanco
{
    public class IFTHENPAYConfigMZ
    {
        public string Entidade { get; set; }
        public string Subentidade { get; set; }
        public string APIKey { get; set; }
        
        public IFTHENPAYConfigMZ()
        {
            Entidade = "";
            Subentidade = "";
            APIKey = "";
        }
    }

}
