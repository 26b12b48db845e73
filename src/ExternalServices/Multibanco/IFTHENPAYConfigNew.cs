/*
 * Holds the entity, sub-entity and API key settings for the IFTHENPAY Multibanco service as
 * strings, which the constructor starts empty rather than null.
 */
namespace Faturacao.ExternalServices.Multibanco
{
    public class IFTHENPAYConfigNew
    {
        string _entidade;
        string _subentidade;
        string _aPIKey;

        public string Entidade { get => _entidade; set => _entidade = value; }
        public string Subentidade { get => _subentidade; set => _subentidade = value; }
        public string APIKey { get => _aPIKey; set => _aPIKey = value; }
        public IFTHENPAYConfigNew()
        {
            Entidade = "";
            Subentidade = "";
            APIKey = "";
        }

    }


}
