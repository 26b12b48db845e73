/*
 * Holds the entity, reference and amount of a Multibanco payment, built empty or from three given
 * values.
 */
namespace Faturacao.ExternalServices.Multibanco
{
    public class GenericMBConfig
    {
        public string Entidade { get; set; }
        public string Referencia { get; set; }
        public decimal? Valor { get; set; }
        /// <summary>
        /// Starts with empty strings and a zero amount instead of nulls.
        /// </summary>
        public GenericMBConfig()
        {
            this.Entidade = "";
            this.Referencia = "";
            this.Valor = 0;
        }
        public GenericMBConfig(string entidade, string referencia, decimal? valor)
        {
            this.Entidade = entidade;
            this.Referencia = referencia;
            this.Valor = valor;
        }


    }
}
