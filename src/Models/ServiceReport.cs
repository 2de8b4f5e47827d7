/*
 * Holds a service report on a project, with its materials and pictures, and is stored in a local
 * ServiceReport table through the LocalModel extensions. A new report starts with empty lists,
 * Submit false and Status "Open". ServiceNumber and Editable are computed and read-only, so they
 * are never stored. The lists and related models are not stored with the report either.
 */
using System;
using System.Collections.Generic;

namespace ServiceTimesheet.App.Native.Models
{
    public class ServiceReport : LocalModel
    {
        public ServiceReport()
        {
            this.Materials = new List<Materials>();
            this.TimesheetPicture = new List<TimesheetPicture>();
            Submit = false;
            Status = "Open";
        }
        public int Id { get; set; }
        public int CreatedBy { get; set; }
        public System.DateTime CreateDate { get; set; }
        public bool IndAssembly { get; set; }
        public bool IndMaintenance { get; set; }
        public bool IndWarranty { get; set; }
        public string WorkDescription { get; set; }
        public string Comments { get; set; }
        public string Comments2 { get; set; }
        public bool WorkReady { get; set; }
        public string EngineData { get; set; }
        public string Type { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// The builders write a null RunningHours or TimesheetId as 0, so after a local round trip
        /// these read back as 0 and not null.
        /// </summary>
        public Nullable<int> RunningHours { get; set; }
        public Nullable<System.DateTime> ModifyDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
        public int ProjectId { get; set; }
        public int UserId { get; set; }
        /// <summary>
        /// Built from "S", the creation year and Id formatted to at least three digits; Id 42 gives
        /// S, the year, then 042.
        /// </summary>
        public string ServiceNumber { get { return "S" + CreateDate.Year + Id.ToString("000"); } }
        public Nullable<System.DateTime> ReportDate { get; set; }
        public Nullable<System.DateTime> SignedOn { get; set; }
        public string SignedBy { get; set; }
	    /// <summary>
	    /// Editable only while the report is not submitted and SignedBy is empty or holds the text
	    /// NULL.
	    /// </summary>
	    public bool Editable { get { return  (string.IsNullOrEmpty(SignedBy) || SignedBy.Equals("NULL")) && Submit == false; } }

        public bool Submit { get; set; }

        public int? TimesheetId { get; set; }
        /// <summary>
        /// Links to the timesheet's local row, alongside the nullable server TimesheetId.
        /// </summary>
        public int TimesheetLocalId { get; set; }

        public virtual List<Materials> Materials { get; set; }
        public virtual List<TimesheetPicture> TimesheetPicture { get; set; }

        public bool SeenByManager { get; set; }
    

        public virtual User CreatedByUser { get; set; }
        public virtual User ModifiedByUser { get; set; }
        public virtual Project Project { get; set; }
        public virtual User User { get; set; }

        public virtual Timesheet Timesheet { get; set; }

        public string CCAdress { get; set; }
        public string Status { get; set; }

        public string ApproveName { get; set; }
        public string ApproveComment { get; set; }
    }
}
