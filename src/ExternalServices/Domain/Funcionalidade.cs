/*
 * Links a numeric identifier to a feature type value.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class Funcionalidade
    {
        public int Id { get; set; }

        public TipoFuncionalidade TipoFuncionalidade { get; set; }

    }
}
