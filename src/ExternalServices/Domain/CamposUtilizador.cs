namespace Faturacao.ExternalServices.Domain
{
    /// <summary>
    /// Guarda a informaçao do campo do utilizador
    /// </summary>
    public class CamposUtilizador
    {
        /// <summary>
        /// Name of the user field, as it is identified in Tabela.
        /// </summary>
        public string NomeCampo { get; set; }

        /// <summary>
        /// Tabela a que pertence
        /// </summary>
        public string Tabela { get; set; }

        /// <summary>
        /// Para saber se e numerico ou texto
        /// </summary>
        public string TipoDados { get; set; }
               
        /// <summary>
        /// Descriçao dos campos por aparecer no PDF
        /// </summary>
        public string DescricaoCampo { get; set; }
        
        /// <summary>
        /// Valor do campo
        /// </summary>
        public object Valor { get; set; }

        /// <summary>
        /// The parameterless constructor allows the properties to be filled after construction.
        /// </summary>
        public CamposUtilizador()
        {

        }

        /// <summary>
        /// Valor is an object, so how it is read depends on TipDados being numeric or text.
        /// </summary>
        public CamposUtilizador(string NomeCampo, string Tabela, string TipoDados, string DescricaoCampo, object Valor)
        {
            this.NomeCampo = NomeCampo;
            this.Tabela = Tabela;
            this.TipoDados = TipoDados;

            this.DescricaoCampo = DescricaoCampo;

            this.Valor = Valor;
        }
    }
}
