/*
 * Maps to the dbo.FATURACAO_ConfProdutoCiclo table through OrmLite. For a product and level it
 * holds a maximum value, a meal type id and an optional penalty (ComMulta, ValorMulta), plus audit
 * fields and a Deleted flag. A text key built from IdNivel and TipoRefeicaoID lets callers group
 * or look up rows by that pair.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models
{
    [Schema("dbo")]
    [Alias("FATURACAO_ConfProdutoCiclo")]
    public class ConfProdutoCiclo : BaseModel
    {
        [AutoIncrement]
        [PrimaryKey]
        public int ID { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public string DeletedBy { get; set; }

        public DateTime? DeletedOn { get; set; }

        public bool Deleted { get; set; }

        public int IdProduto { get; set; }

        public int IdNivel { get; set; }

        public double ValorMaximo { get; set; }

        /// <summary>
        /// Default gives the database column a default of 0 when OrmLite creates the table; the C#
        /// property is 0 anyway.
        /// </summary>
        [Default(typeof(long), "0")]
        public long TipoRefeicaoID { get; set; }


        [Default(typeof(bool), "0")]
        public bool ComMulta { get; set; }

        [Default(typeof(double), "0")]
        public double ValorMulta { get; set; }

        public ConfProdutoCiclo()
            : base()
        {
        }

        public ConfProdutoCiclo(int ID, int IdProduto, int IdNivel, double ValorMaximo, long TipoRefeicaoID, bool comMulta, double valorMulta)
            : this()
        {
            this.ID = ID;
            this.IdProduto = IdProduto;
            this.IdNivel = IdNivel;
            this.ValorMaximo = ValorMaximo;
            this.TipoRefeicaoID = TipoRefeicaoID;
            this.ComMulta = comMulta;
            this.ValorMulta = valorMulta;
        }

        /// <summary>
        /// Despite its name it changes nothing and only returns the key for this instance's own
        /// values.
        /// </summary>
        public string SetKeyCicloTipoRefeicao() 
        {
            return GetKeyCicloTipoRefeicao(IdNivel, TipoRefeicaoID);
        }

        /// <summary>
        /// Joins the two ids with a comma, e.g. IdNivel 3 and TipoRefeicaoID 12 give "3,12"; the
        /// product id is not part of the key.
        /// </summary>
        public static string GetKeyCicloTipoRefeicao(int IdNivel, long TipoRefeicaoID) 
        {
            return IdNivel + "," + TipoRefeicaoID;
        }

    }
}
