using System;
using System.Collections.Generic;

namespace ServiceTimesheet.App.Native.Models
{
    /// <summary>
    /// Local copy of a timesheet. New timesheets start unsubmitted.
    /// </summary>
    public class Timesheet : LocalModel
    {
        public Timesheet()
        {
            Submit = false;
        }
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public int UserId { get; set; }
        public Nullable<System.DateTime> SignedOn { get; set; }
        /// <summary>
        /// Can either be a user name, or the NULL string (as set by the database)
        /// </summary>
        public string SignedBy { get; set; }
        public string EngineTypes { get; set; }
        /// <summary>
        /// Stored as free text, unlike RunningHours on ServiceReport, which is a nullable int.
        /// </summary>
        public string RunningHours { get; set; }
        public string SerialNumber { get; set; }
        public string JobLocation { get; set; }
        public string Description { get; set; }
        public System.DateTime CreateDate { get; set; }
        public int CreatedBy { get; set; }
        public Nullable<System.DateTime> ModifyDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
        public string SheetNumber { get; set; }
        public bool SeenByManager { get; set; }
        public string ExecutedByName { get; set; }
        public string ProjectName { get; set; }

        public string ApproveName { get; set; }
        public string ApproveComment { get; set; }
        /// <summary>
        /// Signed only when SignedBy holds a real name and not the database's "NULL" text.
        /// </summary>
        public bool IsSigned { get { if (!string.IsNullOrEmpty(SignedBy) && !SignedBy.Equals("NULL")) return true; return false; } }
        public bool Submit { get; set; }
        /// <summary>
        /// Locked once signed, once SignedOn has a value, or while the status is "pending approval"
        /// in any case; a status never set leaves it editable.
        /// </summary>
        public bool Editable { get { if (!this.IsSigned && !this.SignedOn.HasValue && Status?.ToLower() != "pending approval") { return true; } return false; } }
        public string CCAdress { get; set; }
        public string Status { get; set; }
        List<TimesheetEntry> entries;
        /// <summary>
        /// Lists are not columns, so entries and pictures are loaded and saved separately.
        /// </summary>
        public List<TimesheetEntry> Entries { get { return entries; } set { entries = value; } }
        public List<TimesheetPicture> Pictures { get; set; }
    }
}
