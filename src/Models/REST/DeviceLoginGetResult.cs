/*
 * Holds a device login reply: lock flag, user, device id and date as text.
 */
namespace ServiceTimesheet.App.Native.Models.REST
{
    public class DeviceLoginGetResult
    {
        public bool Locked { get; set; }
        public string User { get; set; }
        public string DeviceId { get; set; }
        public string Date { get; set; }
    }
}
