/*
 * Sets the audit fields a stored model carries: an integer ID, creation, modification and deletion
 * details, and a Deleted flag.
 */
using System;

namespace Faturacao.DBASE.Models
{
    public interface BaseModel
    {
        int ID { get; set; }
        string CreatedBy { get; set; }
        DateTime CreatedOn { get; set; }
        string ModifiedBy { get; set; }
        Nullable<DateTime> ModifiedOn { get; set; }
        string DeletedBy { get; set; }
        Nullable<DateTime> DeletedOn { get; set; }
        bool Deleted { get; set; }
    }
}
