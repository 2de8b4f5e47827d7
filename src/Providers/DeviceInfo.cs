/*
 * Holds a user name and password together with identifying details of the device, all as plain
 * settable strings with no validation or defaults.
 */
namespace ServiceTimesheet.App.Native.Providers
{
    /// <summary>
    /// Device details
    /// </summary>
    public class DeviceInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceName { get; set; }
        public string DeviceVersion { get; set; }
        public string DeviceUser { get; set; }
    }
}
