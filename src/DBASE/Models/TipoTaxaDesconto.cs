/*
 * Maps one row of dbo.FATURACAO_TipoTaxaDesconto: a meal rate and a monthly-fee rate shown as
 * percentages, tied to a school year, with an active flag and audit columns.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models
{
    [Schema("dbo")]
    [Alias("FATURACAO_TipoTaxaDesconto")]
    public class TipoTaxaDesconto : BaseModel
    {
        [AutoIncrement]
        [PrimaryKey]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public System.Nullable<System.DateTime> ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public System.Nullable<System.DateTime> DeletedOn { get; set; }
        public bool Deleted { get; set; }
        public double TaxaAlimentacao { get; set; }
        public double TaxaMensalidade { get; set; }
        public bool Ativo { get; set; }

        /// <summary>
        /// Gives the column a default of 0 in the table definition.
        /// </summary>
        [Default(typeof(int), "0")]
        public int AnoLetivo { get; set; }

        public TipoTaxaDesconto()
        {
            
        }

        public TipoTaxaDesconto(int id, double txAlimentacao, double txMensalidade, bool ativo, int anoLetivo)
        {
            ID = id;
            TaxaAlimentacao = txAlimentacao;
            TaxaMensalidade = txMensalidade;
            Ativo = ativo;
            AnoLetivo = anoLetivo;
        }

        /// <summary>
        /// Rates 10 and 25.5 yield "Alimentação 10%, Mensalidade 25.5%". Decimals follow the
        /// current culture, so a Portuguese culture shows 25,5.
        /// </summary>
        public string GetDescricao()
        {
            return string.Format("Alimentação {0}%, Mensalidade {1}%", TaxaAlimentacao, TaxaMensalidade);
        }
    }
}
