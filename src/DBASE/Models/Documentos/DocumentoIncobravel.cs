/*
 * Maps rows of the dbo.FATURACAO_DocumentoIncobravel table through ServiceStack OrmLite
 * attributes, each row holding audit fields, a soft-delete flag and an external document
 * identifier.
 */
namespace Faturacao.DBASE.Models.Documentos
{
    #region << Uses >>

    using ServiceStack.DataAnnotations;
    using System;
    using ServiceStack.OrmLite;

    #endregion




    [Schema("dbo")]
    [Alias("FATURACAO_DocumentoIncobravel")]
    public class DocumentoIncobravel : BaseModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
        public string ExternalIDdoc { get; set; }


        public DocumentoIncobravel()
        {

        }

        /// <summary>
        /// Sets only the external identifier; ID stays zero and the audit fields stay unset.
        /// </summary>
        public DocumentoIncobravel(string idDoc)
        {
            ExternalIDdoc = idDoc;
        }
    }
}
