/*
 * Stores one configuration as a row of dbo.FATURACAO_ConfigMultibanco. The row holds the
 * configuration object's type name, a service name, the object itself serialized to JSON with
 * ServiceStack.Text, an Ativo flag and audit fields. The typed constructor and SerializeModel fill
 * JsonModel from any object, so one table can hold configurations of different types.
 */
#region Usings

using System;
using System.ComponentModel.DataAnnotations;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using ServiceStack.Text;

#endregion Usings

namespace Faturacao.DBASE.Models.Multibanco
{
    [Schema("dbo")]
    [Alias("FATURACAO_ConfigMultibanco")]
    public class ConfigMultibanco : BaseModel
    {
        #region Properties

        /// <summary>
        /// For ServiceStackDataBase Auto Increment
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

        public string ModifiedBy { get; set; }

        public DateTime? ModifiedOn { get; set; }

        public string DeletedBy { get; set; }

        public DateTime? DeletedOn { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// String with Configuration Object Typed
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(100)]
        public string Classname { get; set; }

        /// <summary>
        /// Service name of Configuration provider
        /// </summary>
        [System.ComponentModel.DataAnnotations.StringLength(150)]
        public string Servicename { get; set; }

        /// <summary>
        /// JSON with class configuration
        /// </summary>
        public string JsonModel { get; set; }

        public bool Ativo { get; set; }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Text fields start empty rather than null, so an unfilled instance saves empty strings.
        /// </summary>
        public ConfigMultibanco()
            : base()
        {
            Classname = "";
            JsonModel = "";
            Servicename = "";
            Ativo = false;
        }

        public ConfigMultibanco(int id, object info, string serviceName)
            : this()
        {
            ID = id;
            // Name is the short type name without its namespace; a null info throws here.
            Classname = info.GetType().Name;       //set class name
            Servicename = serviceName;             //set service name
            Ativo = false;
            JsonModel = JsonSerializer.SerializeToString(info);
        }

        #endregion Constructors

        /// <summary>
        /// Only JsonModel changes and Classname keeps its old value, so serializing an object of
        /// another type leaves the two out of step.
        /// </summary>
        public void SerializeModel(object info)
        {
            JsonModel = JsonSerializer.SerializeToString(info);
        }
    }
}
