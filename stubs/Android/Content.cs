// Stand-in for Android (Mono.Android): contexts, intents, preferences and the small OS types the
// app calls, written from the app's calls. Files and preferences live under DEVICE_DATA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;

namespace Android.Content
{
    /// <summary>
    /// Every context reaches the one application context and its storage folder.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        static readonly NotificationManager notificationManager = new NotificationManager();

        public Context ApplicationContext
        {
            get { return Application.Context; }
        }

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>
        /// The phone's storage: DEVICE_DATA, or device-data in the current folder.
        /// </summary>
        internal static string DataDir
        {
            get { return Path.GetFullPath(Environment.GetEnvironmentVariable("DEVICE_DATA") ?? "device-data"); }
        }

        public Java.IO.File FilesDir
        {
            get { return Folder("files"); }
        }

        public Java.IO.File GetDir(string name, FileCreationMode mode)
        {
            return Folder("app_" + name);
        }

        static Java.IO.File Folder(string name)
        {
            return new Java.IO.File(Directory.CreateDirectory(Path.Combine(DataDir, name)).FullName);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return new Android.Views.LayoutInflater(this);
                case NotificationService:
                    return notificationManager;
                default:
                    return null;
            }
        }

        public void StartActivity(Intent intent)
        {
            StandIn.StartActivity(null, intent, -1);
        }

        public void StartService(Intent intent)
        {
            StandIn.StartService(intent);
        }
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// The base context is ignored; Android's ContextWrapper forwards its calls to it, while
        /// here every context uses Context's own members.
        /// </summary>
        public ContextWrapper(Context baseContext)
        {
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 268435456
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(DialogButtonType which)
        {
            Which = which;
        }

        public DialogButtonType Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>
        /// The activity or service class the intent names; null for an action such as a chooser.
        /// </summary>
        internal Type Component { get; }

        public Android.Net.Uri Data { get; set; }

        public Intent SetAction(string action)
        {
            // The action is ignored, and SetType and AddFlags below drop their arguments as well.
            return this;
        }

        public Intent SetType(string type)
        {
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            object value;
            return extras.TryGetValue(name, out value) && value is int ? (int)value : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            object value;
            extras.TryGetValue(name, out value);
            return value as string;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            // Android puts the target intent inside the chooser; this stub drops it and keeps only
            // the title.
            return new Intent().PutExtra(ExtraTitle, title);
        }
    }

    public interface ISharedPreferences
    {
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutInt(string key, int value);
        void Apply();
    }

    /// <summary>
    /// Preferences kept in memory and written to DEVICE_DATA/shared_prefs on Apply, as Android
    /// keeps them in an XML file.
    /// </summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string file = Path.Combine(Context.DataDir, "shared_prefs", "default_preferences.xml");
        readonly Dictionary<string, int> values;

        public SharedPreferences()
        {
            values = File.Exists(file)
                ? XDocument.Load(file).Root.Elements("int").ToDictionary(e => (string)e.Attribute("name"), e => (int)e.Attribute("value"))
                : new Dictionary<string, int>();
        }

        public int GetInt(string key, int defValue)
        {
            lock (values)
            {
                int value;
                return values.TryGetValue(key, out value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            // Android's editor holds changes until Apply or Commit; here Edit returns the
            // preferences themselves, so PutInt changes what GetInt reads at once.
            return this;
        }

        public ISharedPreferencesEditor PutInt(string key, int value)
        {
            lock (values) values[key] = value;
            return this;
        }

        public void Apply()
        {
            // Android's Apply writes to disk in the background; this stub writes the file before
            // returning.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            lock (values)
                new XElement("map", values.Select(v => new XElement("int", new XAttribute("name", v.Key), new XAttribute("value", v.Value)))).Save(file);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        static ISharedPreferences preferences;

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return preferences ?? (preferences = new SharedPreferences());
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, long> longs = new Dictionary<string, long>();

        public void PutLong(string key, long value)
        {
            longs[key] = value;
        }

        public long GetLong(string key)
        {
            return longs.TryGetValue(key, out var value) ? value : 0;
        }
    }

    /// <summary>
    /// The stand-in phone's fixed identity.
    /// </summary>
    public static class Build
    {
        public const string Serial = "STANDIN0001";
        public const string Model = "Stand-in phone";
        public const string User = "standin";

        public static class VERSION
        {
            public const string Release = "7.1.1";
        }
    }

    /// <summary>
    /// Posts to the main thread's queue, from whatever thread made it.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        public bool Post(Action action)
        {
            StandIn.Post(action);
            return true;
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine("D/" + tag + ": " + msg);
            // Android's Log.d returns the number of bytes written; this stub always returns 0 and
            // prints to standard error.
            return 0;
        }
    }

    public interface IAttributeSet
    {
    }
}

namespace Android.Bluetooth
{
    /// <summary>
    /// The stand-in phone has no Bluetooth adapter.
    /// </summary>
    public class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter
        {
            get { return null; }
        }

        public string Name { get; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        /// <summary>
        /// The part before the first colon, or null for a plain path.
        /// </summary>
        public string Scheme
        {
            get
            {
                var match = Regex.Match(text ?? "", "^([a-zA-Z][a-zA-Z0-9+.-]*):");
                return match.Success ? match.Groups[1].Value : null;
            }
        }

        public string Path
        {
            get { return Scheme == null ? text : new System.Uri(text).LocalPath; }
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                /// <summary>
                /// Reads the picture at the URI's path; a missing file throws, as on Android.
                /// </summary>
                public static Android.Graphics.Bitmap GetBitmap(Android.Content.ContentResolver cr, Android.Net.Uri url)
                {
                    var data = System.IO.File.ReadAllBytes(url.Path);
                    return Android.Graphics.BitmapFactory.DecodeByteArray(data, 0, data.Length);
                }
            }
        }
    }
}

namespace Android.Runtime
{
    // The app imports this namespace for nothing in it; a namespace needs one type to exist.
    internal class Namespace
    {
    }
}
