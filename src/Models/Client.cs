/*
 * Holds a client's contact and address record, stored in a local SQLite table named Client through
 * the LocalModel extensions. Its dates are plain strings, so they pass through the string case and
 * are never parsed.
 */
using System;

namespace ServiceTimesheet.App.Native.Models
{
    public class Client : LocalModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public Nullable<int> HouseNumber { get; set; }
        /// <summary>
        /// Typed as object, so the type switches in LocalExtentions have no case for it and it is
        /// neither set from a reader nor written by the insert and update builders.
        /// </summary>
        public object HouserNumberExtension { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public object Province { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string CreateDate { get; set; }
        public int CreatedBy { get; set; }
        public bool IndActive { get; set; }
        public string ModifyDate { get; set; }
        public Nullable<int> ModifiedBy { get; set; }
    }
}
