/*
 * Holds a signed-in user: name, device id, login time, lock flag and roles as one string.
 */
using ServiceTimesheet.App.Native.Providers;
using System;

namespace ServiceTimesheet.App.Native.Models
{
    public class User : LocalModel
    {
        public string UserName { get; set; }
        public string DeviceId { get; set; }
        public DateTime LoggedIn { get; set; }
        public bool Locked { get; set; }
        public string UserRoles { get; set; }
    }
}
