/*
 * Maps a row of the dbo.FATURACAO_ClienteContacto table that links an email address to an entity
 * code, alongside audit and deletion-marker columns.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System;
using System.ComponentModel.DataAnnotations;

namespace Faturacao.DBASE.Models.Cliente
{
    /*
    Classe representa informação de apoio ao cliente relativo aos seus contatos electronicos 
    */
    
    [Schema("dbo")]
    [Alias("FATURACAO_ClienteContacto")]
    public class ClienteContacto : BaseModel
    {
        /// <summary>
        /// An ID of 0 marks an unsaved row, which the Save extension inserts instead of updating.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public Boolean Deleted { get; set; }
        /// <summary>
        /// Stored lengths are capped at 300 characters for the email and 20 for the entity code.
        /// </summary>
        [StringLength(300)]
        public string Email { get; set; }
        [StringLength(20)]
        public string CodEntidade { get; set; } /*NifEntidade*/

        /// <summary>
        /// Creates an empty contact with both text fields set to empty strings rather than null.
        /// </summary>
        public ClienteContacto()
        {
            CodEntidade = "";
            Email = "";
        }

        /// <summary>
        /// Sets only the key and the two text fields; audit fields keep their defaults.
        /// </summary>
        public ClienteContacto(int id, string entidade, string email)
        {
            ID = id;
            CodEntidade = entidade;
            Email = email;
        }
    }
}
