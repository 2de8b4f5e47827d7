/*
 * Describes one timesheet picture: server and local file and thumbnail paths, optional links to a
 * timesheet or service report by server or local id, and audit fields.
 */
using Android.Graphics;
using Newtonsoft.Json;
using System;
using System.IO;

namespace ServiceTimesheet.App.Native.Models
{
    public class TimesheetPicture : LocalModel
    {
        public int Id { get; set; }

        public string FilePath { get; set; }

        public string FileLocalPath { get; set; }

        public string FileLocalThumbnailPath { get; set; }

        public int? TimesheetId { get; set; }

        public int? LocalTimesheetId { get; set; }

        public int? ServiceReportId { get; set; }

        public int? LocalServiceReportId { get; set; }

        public int CreatedBy { get; set; }

        public string CreateDate { get; set; }

        public string ModifyDate { get; set; }

        public int? ModifiedBy { get; set; }

        public string Description { get; set; }

        public string ThumbnailFilePath { get; set; }

        /// <summary>
        /// Reads the whole file at FileLocalPath on each access and returns it Base64-encoded. It
        /// throws when that path is null or the file is missing.
        /// </summary>
        public string imageData
        {
            get { return Convert.ToBase64String(System.IO.File.ReadAllBytes(this.FileLocalPath)); }
        }
    }

}
