/*
 * Maps one row of dbo.FATURACAO_SerieConfig, which holds settings per document type and series:
 * whether email sending is allowed and whether the series shows in the current account. The row
 * also has audit columns for creation, change and soft deletion. GetChave and the static CriaChave
 * build the same text key, so a lookup can use an instance or raw type and series values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace Faturacao.DBASE.Models.Documentos
{
    [Schema("dbo")]
    [Alias("FATURACAO_SerieConfig")]
    public class SerieConfig : BaseModel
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
        public Boolean Deleted { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string TipoDoc { get; set; }

        [System.ComponentModel.DataAnnotations.StringLength(10)]
        public string Serie { get; set; }
        public bool PermiteEnvioPorEmail { get; set; }
        public bool MostrarNaContaCorrente { get; set; }

        /// <summary>
        /// Both flags default to true. The other constructor sets them explicitly and leaves the
        /// audit fields at their type defaults.
        /// </summary>
        public SerieConfig()
        {
            PermiteEnvioPorEmail = true;
            MostrarNaContaCorrente = true;
        }

        public SerieConfig(int id, string tipoDoc, string serie, bool permiteEnvioPorEmail, bool mostrarNaContaCorrente)
        {
            ID = id;
            TipoDoc = tipoDoc;
            Serie = serie;
            PermiteEnvioPorEmail = permiteEnvioPorEmail;
            MostrarNaContaCorrente = mostrarNaContaCorrente;
        }

        public string GetChave()
        {
            return CriaChave(TipoDoc, Serie);
        }

        /// <summary>
        /// For tipoDoc "FT" and serie "A" this gives "FT/A". A null part formats as empty, so a
        /// null type gives "/A".
        /// </summary>
        public static string CriaChave(string tipoDoc, string serie)
        {
            return String.Format("{0}/{1}", tipoDoc, serie);
        }
    }
}
