/*
 * Flat record of three strings (TipoDoc, DescTipoDoc, CodIva) and ten double amounts. It does no
 * arithmetic, so any tax or totals relating the fields must already be computed by whoever fills
 * it.
 */
namespace Faturacao.ExternalServices.Domain
{
    public class MapaIva
    {
        #region Getters/Setters
        public string TipoDoc { get; set; }
        public string DescTipoDoc { get; set; }
        public double Incidencia { get; set; }
        public string CodIva { get; set; }
        public double TaxaIva { get; set; }
        public double Servicos { get; set; }
        public double ValorIva { get; set; }
        public double ValorIvaEmCaixa { get; set; }
        public double Portes { get; set; }
        public double Outros { get; set; }
        public double Adiantamentos { get; set; }
        public double DescontoF { get; set; }
        public double Vendas { get; set; }
        #endregion

        /// <summary>
        /// Leaves the strings null and the amounts at 0, for callers or serializers that set
        /// properties one by one.
        /// </summary>
        public MapaIva() { }
            
        /// <summary>
        /// Takes all thirteen values positionally in property order. Many are adjacent doubles, so
        /// swapped arguments still compile and go unnoticed.
        /// </summary>
        public MapaIva(string TipoDoc, string DescTipoDoc, double Incidencia, string CodIva, double TaxaIva, 
            double Servicos, double ValorIva, double ValorIvaEmCaixa, double Portes, double Outros, double Adiantamentos, 
            double DescontoF, double Vendas)
        {
            this.TipoDoc = TipoDoc;
            this.DescTipoDoc = DescTipoDoc;
            this.Incidencia = Incidencia;
            this.CodIva = CodIva;
            this.TaxaIva = TaxaIva;
            this.Servicos = Servicos;
            this.ValorIva = ValorIva;
            this.ValorIvaEmCaixa = ValorIvaEmCaixa;
            this.Portes = Portes;
            this.Outros = Outros;
            this.Adiantamentos = Adiantamentos;
            this.DescontoF = DescontoF;
            this.Vendas = Vendas;
        }
    }
}
