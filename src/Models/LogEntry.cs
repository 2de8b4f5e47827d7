/*
 * Stores a timestamped message locally; having no Id, it is selected by LocalId.
 */
using System;

namespace ServiceTimesheet.App.Native.Models
{
    public class LogEntry : LocalModel
    {
        public DateTime Date { get; set; }
        public string Message { get; set; }
    }
}
