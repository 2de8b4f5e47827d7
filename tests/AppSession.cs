using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Android.Content;
using Android.Preferences;
using Device;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceTimesheet.Tests
{
    /// <summary>
    /// A fresh start of the app on the stand-in phone, with the server stand-in in-process: the
    /// phone's storage is emptied and the app's process state forgotten, as after a reinstall.
    /// </summary>
    public class AppSession : IDisposable
    {
        static int phones;

        static AppSession()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        }

        readonly StringWriter output = new StringWriter();

        public AppSession(bool signIn = false, int project = 0, string user = "engineer", string password = "engineer1")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new StandInServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            Server.Start();
            Environment.SetEnvironmentVariable("SERVICETIMESHEET_URL", "http://127.0.0.1:" + port);

            Environment.SetEnvironmentVariable("DEVICE_DATA", Path.Combine(Path.GetTempPath(), "servicetimesheet-tests", System.Diagnostics.Process.GetCurrentProcess().Id + "-" + ++phones));
            NewProcess();
            Phone = new Phone(output);
            Phone.Start();
            if (signIn)
                Do("type txtUsername " + user, "type txtPassword " + password, "tap button_login", "until SelectProjectActivity");
            if (project > 0)
                Do("tap project_list/" + (project - 1), "until MainActivity");
        }

        public StandInServer Server { get; }

        public Phone Phone { get; }

        public static ISharedPreferences Preferences
        {
            get { return PreferenceManager.GetDefaultSharedPreferences(null); }
        }

        /// <summary>
        /// Forgets what the app and the phone keep in their process (the database path, the
        /// signed-in user, the screens' flags, the preferences read), as when the phone starts the
        /// app again.
        /// </summary>
        public static void NewProcess()
        {
            var statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(DataConnection).GetField("dbpath", statics).SetValue(null, Path.Combine(Android.App.Application.Context.FilesDir.Path, "RENVATEC_Local.db3"));
            typeof(DataConnection).GetField("current", statics).SetValue(null, null);
            typeof(PreferenceManager).GetField("preferences", statics).SetValue(null, null);
            typeof(SettingsProvider).GetField("loggedInUser", statics).SetValue(null, null);
            foreach (var type in typeof(SettingsProvider).Assembly.GetTypes())
                type.GetField("active", BindingFlags.Static | BindingFlags.Public)?.SetValue(null, false);
        }

        /// <summary>
        /// Carries out the phone's commands and answers what it printed meanwhile.
        /// </summary>
        public string Do(params string[] commands)
        {
            int from = output.GetStringBuilder().Length;
            foreach (var command in commands)
                Phone.Do(command);
            var said = output.GetStringBuilder().ToString(from, output.GetStringBuilder().Length - from);
            Assert.False(said.Contains("error: ") || said.Contains("(not seen"), said);
            return said;
        }

        public string Screen
        {
            get { return Phone.Screen(); }
        }

        /// <summary>
        /// Starts the app again on the same phone, as a person does after closing it.
        /// </summary>
        public string Restart()
        {
            NewProcess();
            int from = output.GetStringBuilder().Length;
            Phone.Start();
            return output.GetStringBuilder().ToString(from, output.GetStringBuilder().Length - from);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
