/*
 * Holds one material line of a service report. It is linked to its report both by the server
 * ServiceReportId and by ServiceReportLocalId, and it is stored in a local Materials table.
 */
using System;

namespace ServiceTimesheet.App.Native.Models
{
    public class Materials : LocalModel
    {
        public int Id { get; set; }
        public int ServiceReportId { get; set; }
        public int Quantity { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public int CreatedBy { get; set; }
        public System.DateTime CreateDate { get; set; }
        public Nullable<System.DateTime> ModifyDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
        /// <summary>
        /// Costs are written with the invariant culture, and a null cost is stored as 0, so it
        /// reads back as 0 and not null.
        /// </summary>
        public Nullable<decimal> InternalCost { get; set; }
        public Nullable<decimal> ExternalCost { get; set; }
    
        /// <summary>
        /// Navigation properties have no case in the SQL builders or the reader, so they are never
        /// stored; only the id columns persist these links.
        /// </summary>
        public virtual User CreatedByUser { get; set; }
        public virtual User ModifiedByUser { get; set; }

        public int ServiceReportLocalId { get; set; }

        public virtual ServiceReport ServiceReport { get; set; }
    }
}
