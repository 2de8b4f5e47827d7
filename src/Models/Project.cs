/*
 * Holds a project for a client and optional ship, carrying its timesheets and service reports as
 * in-memory lists that the LocalModel SQL builders do not store.
 */
using System;
using System.Collections.Generic;

namespace ServiceTimesheet.App.Native.Models
{
    public class Project : LocalModel
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public System.DateTime CreateDate { get; set; }
        public int CreatedBy { get; set; }
        public bool IndActive { get; set; }
        public Nullable<System.DateTime> ModifyDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
        public Nullable<int> ShipId { get; set; }
        /// <summary>
        /// Built from the creation year followed by Id padded to three digits. Id 7 gives the year
        /// then 007, while Id 1234 keeps all four digits. Being read-only, it is never stored.
        /// </summary>
        public string DisplayId { get { return CreateDate.Year + Id.ToString().PadLeft(3, '0'); }}
        public string VesselName { get; set; }

        public Client Client { get; set; }
        public Ship Ship { get; set; }
        public List<Timesheet> Timesheets { get; set; }
        public List<ServiceReport> ServiceReports { get; set; }
    }
}
