/*
 * Exposes device facts from Android's Build class and the Bluetooth adapter through one lazily
 * created shared instance.
 */
using Android.Bluetooth;
using Android.OS;

namespace ServiceTimesheet.App.Native.Providers
{
    public class HardwareProvider
    {
        private static HardwareProvider _Default;
        public static HardwareProvider Default
        {
            get
            {
                // Created on first access and reused after that.
                return _Default ?? (_Default = new HardwareProvider());
            }
        }

        public string DeviceId
        {
            get
            {
                return Build.Serial;
            }
        }

        public string DeviceName
        {
            get
            {
                // Falls back to a fixed placeholder name when the device has no Bluetooth adapter.
                return BluetoothAdapter.DefaultAdapter == null ? "Unknown Device Name" : BluetoothAdapter.DefaultAdapter.Name;
            }
        }

        public string Model
        {
            get
            {
                return Build.Model;
            }
        }

        public string Version
        {
            get
            {
                return Build.VERSION.Release;
            }
        }

        public string User
        {
            get { return Build.User; }
        }
    }
}
