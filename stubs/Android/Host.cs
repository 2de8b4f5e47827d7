// Stand-in for Android (Mono.Android): the host's own work that the app relies on. One main
// thread with its message queue, the activity stack with its life cycle, the open dialogs and the
// services. The stand-in phone (stubs/Device) drives it; nothing here is Android API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;

namespace Android.App
{
    public static class StandIn
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly List<Activity> stack = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static Thread mainThread;
        static int startId;
        static Type resource;

        /// <summary>
        /// What the phone shows as it happens: a kind ("toast", "dialog", …) and its text.
        /// </summary>
        public static event Action<string, string> Shown;

        public static IList<Activity> Stack
        {
            get { lock (stack) return stack.ToList(); }
        }

        public static Activity Top
        {
            get { lock (stack) return stack.LastOrDefault(); }
        }

        /// <summary>
        /// The dialog in front: the newest one shown by the top activity or by no activity.
        /// </summary>
        public static Dialog TopDialog
        {
            get
            {
                var top = Top;
                lock (dialogs) return dialogs.LastOrDefault(d => d.Owner == top || d.Owner == null);
            }
        }

        /// <summary>
        /// Makes the calling thread the main thread, with a SynchronizationContext posting to its
        /// queue, as Android's main looper has.
        /// </summary>
        public static void BecomeMainThread()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainContext());
        }

        public static bool OnMainThread
        {
            get { return Thread.CurrentThread == mainThread; }
        }

        public static void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Runs the queued work on the main thread until the queue is empty, or waits up to
        /// timeoutMs for work to arrive.
        /// </summary>
        public static bool RunQueue(int timeoutMs = 0)
        {
            bool ran = false;
            Action action;
            while (queue.TryTake(out action, ran ? 0 : timeoutMs))
            {
                action();
                ran = true;
            }
            return ran;
        }

        /// <summary>
        /// Forgets every activity, dialog, service and queued work, as a phone does when the app's
        /// process ends.
        /// </summary>
        public static void Reset()
        {
            Action action;
            while (queue.TryTake(out action)) { }
            lock (stack) stack.Clear();
            lock (dialogs) dialogs.Clear();
            services.Clear();
        }

        public static void Say(string kind, string text)
        {
            Shown?.Invoke(kind, text);
        }

        /// <summary>
        /// Starts the app at its activity marked MainLauncher.
        /// </summary>
        public static void Launch(Assembly app)
        {
            var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(null, new Intent(Application.Context, main), -1);
        }

        internal static void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            Post(() =>
            {
                var type = intent.Component ?? typeof(ChooserActivity);
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                activity.caller = caller;
                activity.requestCode = requestCode;
                var below = Top;
                below?.OnPause();
                lock (stack) stack.Add(activity);
                Say("screen", activity.Title);
                activity.OnCreate(null);
                activity.OnStart();
                activity.OnResume();
                below?.OnStop();
            });
        }

        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                bool wasTop;
                lock (stack)
                {
                    if (!stack.Contains(activity))
                        return;
                    wasTop = stack.Last() == activity;
                    stack.Remove(activity);
                }
                lock (dialogs) dialogs.RemoveAll(d => d.Owner == activity);
                if (wasTop)
                {
                    activity.OnPause();
                    activity.OnStop();
                }
                activity.OnDestroy();
                // As on Android, a negative request code asks for no result.
                if (activity.caller != null && activity.requestCode >= 0)
                    activity.caller.results.Add(Tuple.Create(activity.requestCode, activity.result, activity.resultData));
                var top = Top;
                if (top == null)
                {
                    Say("screen", "(the app is closed)");
                    return;
                }
                if (wasTop)
                {
                    Say("screen", top.Title);
                    top.OnRestart();
                    top.OnStart();
                }
                top.DeliverResults();
                if (wasTop)
                    top.OnResume();
            });
        }

        /// <summary>
        /// Back: cancels the dialog in front, else finishes the top activity.
        /// </summary>
        public static void Back()
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                if (dialog.Cancelable)
                    dialog.Dismiss();
                return;
            }
            Top?.OnBackPressed();
        }

        internal static void Show(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Remove(dialog);
                dialogs.Add(dialog);
            }
            Say("dialog", dialog.ToString());
        }

        internal static void Dismiss(Dialog dialog)
        {
            lock (dialogs) dialogs.Remove(dialog);
        }

        internal static void StartService(Intent intent)
        {
            Post(() =>
            {
                Service service;
                if (!services.TryGetValue(intent.Component, out service))
                {
                    services[intent.Component] = service = (Service)Activator.CreateInstance(intent.Component);
                    Say("service", "started " + intent.Component.Name);
                }
                service.OnStartCommand(intent, 0, ++startId);
            });
        }

        /// <summary>
        /// The app's Resource class, whose nested Layout and Id constants name the layouts and ids.
        /// </summary>
        public static Type Resource
        {
            get
            {
                return resource ?? (resource = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic && a != typeof(StandIn).Assembly)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                    .First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null));
            }
        }

        public static string ResourceName(string kind, int value)
        {
            var field = Resource.GetNestedType(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == value);
            return field?.Name;
        }

        public static int ResourceValue(string kind, string name)
        {
            var field = Resource.GetNestedType(kind)?.GetField(name);
            if (field == null)
                throw new InvalidOperationException("no resource " + kind + "." + name);
            return (int)field.GetValue(null);
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                StandIn.Post(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    /// <summary>
    /// The system's picker that an intent without a component (ACTION_GET_CONTENT through a
    /// chooser) opens; the phone's "pick FILE" answers it with the file's URI.
    /// </summary>
    public class ChooserActivity : Activity
    {
        public override string Title
        {
            get { return "Chooser: " + (Intent.GetStringExtra(Intent.ExtraTitle) ?? "") + " (pick FILE)"; }
        }

        public void Pick(string path)
        {
            var data = new Intent();
            data.Data = Android.Net.Uri.Parse("file://" + System.IO.Path.GetFullPath(path));
            SetResult(Result.Ok, data);
            Finish();
        }
    }
}
