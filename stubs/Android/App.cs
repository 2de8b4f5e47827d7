// Stand-in for Android (Mono.Android): Android.App, written from the app's calls. Activities,
// services, dialogs and notifications do their work through StandIn (Host.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : ContextWrapper
    {
        internal Activity caller;
        internal int requestCode;
        internal Result result = Result.Canceled;
        internal Intent resultData;
        internal readonly List<Tuple<int, Result, Intent>> results = new List<Tuple<int, Result, Intent>>();
        readonly Dictionary<int, Dialog> managedDialogs = new Dictionary<int, Dialog>();

        public Activity() : base(null)
        {
        }

        public Intent Intent { get; set; }

        /// <summary>
        /// The root of the views set by SetContentView.
        /// </summary>
        public View ContentView { get; private set; }

        /// <summary>
        /// Android's Title gives the activity's label; this stub gives the class name, followed by
        /// the ActivityAttribute label in parentheses when one is set.
        /// </summary>
        public virtual string Title
        {
            get
            {
                var label = GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
                return GetType().Name + (label == null ? "" : " (" + label + ")");
            }
        }

        public Window Window { get; } = new Window();

        /// <summary>
        /// Each read makes a new FragmentManager here, while Android hands back the activity's one
        /// manager.
        /// </summary>
        public FragmentManager FragmentManager { get { return new FragmentManager { Activity = this }; } }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        protected virtual Dialog OnCreateDialog(int id)
        {
            return null;
        }

        internal void DeliverResults()
        {
            var pending = results.ToList();
            results.Clear();
            foreach (var r in pending)
                OnActivityResult(r.Item1, r.Item2, r.Item3);
        }

        public void SetContentView(int layoutResID)
        {
            ContentView = new LayoutInflater(this).Inflate(layoutResID, null);
        }

        public View FindViewById(int id)
        {
            return ContentView?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            StandIn.StartActivity(this, intent, requestCode);
        }

        public void SetResult(Result resultCode)
        {
            result = resultCode;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            result = resultCode;
            resultData = data;
        }

        public void Finish()
        {
            StandIn.Finish(this);
        }

        public void RunOnUiThread(Action action)
        {
            if (StandIn.OnMainThread)
                action();
            else
                StandIn.Post(action);
        }

        /// <summary>
        /// Creates the dialog for the id once, through OnCreateDialog, and shows it each time.
        /// </summary>
        public void ShowDialog(int id)
        {
            Dialog dialog;
            if (!managedDialogs.TryGetValue(id, out dialog))
                managedDialogs[id] = dialog = OnCreateDialog(id);
            // When OnCreateDialog gives null, Android's ShowDialog throws; this stub stores the
            // null and shows nothing, on this and every later call for that id.
            dialog?.Show();
        }
    }

    public class Application : ContextWrapper
    {
        static Application application;

        Application() : base(null)
        {
        }

        public static Context Context
        {
            get { return application ?? (application = new Application()); }
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(null)
        {
        }

        public Application Application
        {
            get { return (Application)Application.Context; }
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy() { }

        public abstract IBinder OnBind(Intent intent);
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Owner = context as Activity ?? StandIn.Top;
        }

        internal Activity Owner { get; }

        public bool Cancelable { get; private set; } = true;

        public bool IsShowing { get; private set; }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void Show()
        {
            IsShowing = true;
            StandIn.Show(this);
        }

        public void Dismiss()
        {
            IsShowing = false;
            StandIn.Dismiss(this);
        }
    }

    public class AlertDialog : Dialog
    {
        readonly Dictionary<DialogButtonType, Android.Widget.Button> buttons = new Dictionary<DialogButtonType, Android.Widget.Button>();

        protected AlertDialog(Context context) : base(context)
        {
            Context = context;
        }

        protected Context Context { get; }

        public string Message { get; private set; }

        /// <summary>
        /// The view set with Builder.SetView, such as a text field.
        /// </summary>
        public View View { get; private set; }

        public virtual void SetMessage(string message)
        {
            Message = message;
        }

        public Android.Widget.Button GetButton(int whichButton)
        {
            Android.Widget.Button button;
            buttons.TryGetValue((DialogButtonType)whichButton, out button);
            return button;
        }

        /// <summary>
        /// The buttons shown, positive first.
        /// </summary>
        public IEnumerable<Android.Widget.Button> Buttons
        {
            get { return buttons.OrderBy(b => b.Key).Select(b => b.Value).Reverse(); }
        }

        protected void SetButton(DialogButtonType which, string text, Action onClick)
        {
            var button = new Android.Widget.Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                onClick();
                Dismiss();
            };
            buttons[which] = button;
        }

        public override string ToString()
        {
            return Message + (View == null ? "" : " [field]") + string.Concat(Buttons.Select(b => " [" + b.Text + "]"));
        }

        public class Builder
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetMessage(string message)
            {
                dialog.SetMessage(message);
                return this;
            }

            public Builder SetView(View view)
            {
                dialog.View = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                // A null handler makes the click throw a NullReferenceException here, in both
                // button setters, where Android accepts a null listener and just dismisses the
                // dialog.
                dialog.SetButton(DialogButtonType.Positive, text, () => handler(dialog, new DialogClickEventArgs(DialogButtonType.Positive)));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(DialogButtonType.Negative, text, () => handler(dialog, new DialogClickEventArgs(DialogButtonType.Negative)));
                return this;
            }

            public AlertDialog Create()
            {
                // Android builds a new AlertDialog on each Create; this stub returns the one
                // dialog the Builder made, so repeated calls share it.
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        /// <summary>
        /// The style is ignored here.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }

        public override void SetMessage(string message)
        {
            base.SetMessage(message);
            if (IsShowing)
                StandIn.Say("progress", message);
        }

        public override string ToString()
        {
            return "(progress) " + Message;
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        int hour, minute;

        /// <summary>
        /// is24HourView is ignored; ToString always prints the time as 24-hour HH:mm.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            UpdateTime(hourOfDay, minute);
            SetButton(DialogButtonType.Positive, "Set", () => callBack(this, new TimeSetEventArgs(hour, this.minute)));
        }

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            hour = hourOfDay;
            minute = minuteOfHour;
        }

        public override string ToString()
        {
            return string.Format("(time picker) {0:00}:{1:00} [Set]", hour, minute);
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new Android.Widget.DatePicker(context);
            UpdateDate(year, monthOfYear, dayOfMonth);
            SetButton(DialogButtonType.Positive, "Set", () => listener.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
        }

        public Android.Widget.DatePicker DatePicker { get; }

        /// <summary>
        /// The month counts from 0, as Android's.
        /// </summary>
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            DatePicker.UpdateDate(year, month, dayOfMonth);
        }

        public override string ToString()
        {
            return string.Format("(date picker) {0:0000}-{1:00}-{2:00} [Set]", DatePicker.Year, DatePicker.Month + 1, DatePicker.DayOfMonth);
        }

        public interface IOnDateSetListener
        {
            void OnDateSet(Android.Widget.DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal Activity Activity;
    }

    public class DialogFragment : Java.Lang.Object
    {
        public Activity Activity { get; private set; }

        public Bundle Arguments { get; set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Android's default builds a plain Dialog; this stub returns null, so Show does
            // nothing unless a subclass overrides this.
            return null;
        }

        public void Show(FragmentManager manager, string tag)
        {
            // Android adds the fragment through a transaction and creates the dialog afterwards;
            // this stub ignores the tag, passes a null bundle and shows the dialog at once.
            Activity = manager.Activity;
            OnCreateDialog(null)?.Show();
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Notification Build()
            {
                return notification;
            }
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// The id is ignored: Android replaces an earlier notification with the same id, while this
        /// stub only reports the title and text.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            StandIn.Say("notification", notification.Title + ": " + notification.Text);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
    }

    public class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent();
        }
    }
}
