/*
 * Holds the collection state of one mandate: the collection date, the state type, and a reversal
 * code and description. The only constructor sets all five values.
 */
using System;

namespace Faturacao.ExternalServices.Domain
{
   public class EstadoCobranca
    {
       public String Mandato { get; set; }
       public DateTime DataCobranca { get; set; }
       public string EstadoTipoCobranca { get; set; }
       public string CodigoReversao { get; set; }
       public string DescricaoReversao { get; set; }

       public EstadoCobranca(string NumMandato, DateTime DataCobranca, string EstadoTipoCobranca, string CodRever, string DescriRever) 
       {
           this.Mandato = NumMandato;
           this.DataCobranca = DataCobranca;
           this.EstadoTipoCobranca = EstadoTipoCobranca;
           this.CodigoReversao = CodRever;
           this.DescricaoReversao = DescriRever;
       }
    }
}
