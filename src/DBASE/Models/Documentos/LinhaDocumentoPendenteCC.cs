/*
 * Maps an OrmLite row of the dbo.FATURACAO_LinhaDocumentoPendenteCC table. It uses the same column
 * names and attributes as the other line model, with PrecoUnitario and Total in place of the
 * discount and value columns.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;

namespace Faturacao.DBASE.Models.Documentos
{
    [Alias("FATURACAO_LinhaDocumentoPendenteCC")]
    [Schema("dbo")]
    public class LinhaDocumentoPendenteCC: BaseModel
    {
        /// <summary>
        /// The order of PrimaryKey and AutoIncrement does not matter. The database generates ID
        /// when the row is inserted.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }

        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Only the modified and deleted dates are nullable, while CreatedOn always carries a
        /// DateTime value.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public Boolean Deleted { get; set; }

        public String ExternalID { get; set; }
        public int DocumentoPendenteCCID { get; set; }
        public Double Quantidade { get; set; }
        public String CodigoIva { get; set; }
        public Double PrecoUnitario { get; set; }
        public Double Total { get; set; }
        public Double Iva { get; set; }
        public String Descricao { get; set; }
        public String ExternalIDDoc { get; set; }
        public String Referencia { get; set; }
    }
}
