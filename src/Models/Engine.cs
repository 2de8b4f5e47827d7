/*
 * Holds an engine record tied to a ship by ShipId and stored in a local Engine table through the
 * LocalModel SQL extensions.
 */
using System;

namespace ServiceTimesheet.App.Native.Models
{
    public class Engine : LocalModel
    {
        public int Id { get; set; }
        public int ShipId { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string EngineType { get; set; }
        public string EngineNumber { get; set; }
        public string CreateDate { get; set; }
        public int CreatedBy { get; set; }
        public string ModifyDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
    }
}
