/*
 * Maps an OrmLite row of the dbo.FATURACAO_LinhaDocumentoDeVenda table. Each public property
 * becomes a column of the same name, and the class derives from BaseModel.
 */
using System;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Documentos
{
    [Alias("FATURACAO_LinhaDocumentoDeVenda")]
    [Schema("dbo")]
    public class LinhaDocumentoDeVenda: BaseModel
    {

        /// <summary>
        /// The database assigns ID on insert because of AutoIncrement. A new instance that has not
        /// been saved keeps the int default of zero.
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        public int ID { get; set; }

        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// ModifiedOn and DeletedOn are nullable, so they map to columns that can hold null, unlike
        /// CreatedOn.
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public Boolean Deleted { get; set; }

        public String ExternalID { get; set; }
        public int DocumentoDeVendaID { get; set; }
        public Double Quantidade { get; set; }
        public String CodigoIva { get; set; }
        public Double Desconto { get; set; }
        public Double PrecoFinalSemDesconto { get; set; }
        public Double Valor { get; set; }
        public Double Iva { get; set; }
        public String Descricao { get; set; }
        public String ExternalIDdoc { get; set; }
        public String Referencia { get; set; }
    }
}
