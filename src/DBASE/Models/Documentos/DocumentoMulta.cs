/*
 * Defines the OrmLite row for table FATURACAO_DocumentoMulta in schema dbo. The row links the id
 * of a source document to the id of the penalty document generated from it, alongside created,
 * modified and deleted audit fields.
 */
namespace Faturacao.DBASE.Models.Documentos
{
    using ServiceStack.DataAnnotations;
    using ServiceStack.OrmLite;
    using System;
    using System.ComponentModel.DataAnnotations;

    [Alias("FATURACAO_DocumentoMulta")]
    [Schema("dbo")]
    public class DocumentoMulta : BaseModel
    {
        /// <summary>
        /// The database assigns ID on insert.
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public Nullable<DateTime> ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<DateTime> DeletedOn { get; set; }
        public bool Deleted { get; set; }
        public string IDdocOrigMulta { get; set; }
        public string IDdocMultaGerada { get; set; }

        public DocumentoMulta() { }

        /// <summary>
        /// Sets only the id and the two links; the audit fields keep their defaults, so CreatedOn
        /// is DateTime.MinValue and Deleted is false.
        /// </summary>
        public DocumentoMulta(int id, string idDocOrigMulta, string idDocMultaGerada)
        {
            ID = id; 
            IDdocMultaGerada = idDocMultaGerada;
            IDdocOrigMulta = idDocOrigMulta;
        }
    }
}
