/*
 * Describes one log entry: the class name and user id it concerns, the Data timestamp, a
 * description, a data member and the menu it came from, plus audit fields and a Deleted flag. With
 * no Alias attribute, OrmLite maps it to a table named after the class.
 */
using System;
using ServiceStack.DataAnnotations;

namespace Faturacao.DBASE.Models
{
    public class LogFat : BaseModel
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ID { get; set; }
        public string ClassName { get; set; }
        public string IDUtilizador { get; set; }
        public DateTime Data { get; set; }
        public string ActionDetailsDescription { get; set; }
        public string DataMember { get; set; }
        public string FromMenu { get; set; }
        public DateTime CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string DeletedBy { get; set; }
        public DateTime? DeletedOn { get; set; }
        public bool Deleted { get; set; }
    }
}
