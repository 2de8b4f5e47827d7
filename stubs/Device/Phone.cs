// The stand-in phone: what a person sees (the screen, toasts, dialogs) and does (tap, type, …)
// with the app running on the Android stand-in. Android's behaviour is in stubs/Android.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Device
{
    public class Phone
    {
        readonly TextWriter output;
        readonly List<string> said = new List<string>();

        public Phone(TextWriter output)
        {
            this.output = output;
            StandIn.Shown += (kind, text) =>
            {
                lock (said) said.Add(text);
                Write("[" + kind + "] " + text);
            };
        }

        /// <summary>
        /// Starts the app on this thread, which becomes the phone's main thread.
        /// </summary>
        public void Start()
        {
            // The phone's locale: day-first dates, as the app's "dd/MM/yyyy" texts expect.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            StandIn.Reset();
            StandIn.BecomeMainThread();
            StandIn.Launch(typeof(ServiceTimesheet.App.Native.MainActivity).Assembly);
            Run();
        }

        public void Write(string line)
        {
            lock (output) output.WriteLine(line);
        }

        /// <summary>
        /// Carries out one command; false after quit.
        /// </summary>
        public bool Do(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return true;
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "screen":
                        Write(Screen());
                        break;
                    case "tap":
                        var view = Find(rest);
                        if (!view.Enabled)
                            Write("(disabled)");
                        else if (!view.PerformClick())
                            Write("(nothing happens)");
                        break;
                    case "type":
                        ((TextView)Find(words[1])).Text = words.Length > 2 ? words[2] : "";
                        break;
                    case "go":
                        ((TextView)Find(rest)).OnEditorAction(ImeAction.Go);
                        break;
                    case "check":
                        var box = (CompoundButton)Find(rest);
                        if (box.Enabled)
                            box.Toggle();
                        else
                            Write("(disabled)");
                        break;
                    case "select":
                        ((Spinner)Find(words[1])).SetSelection(int.Parse(words[2]));
                        break;
                    case "group":
                        ((ExpandableListView)Find(words[1])).PerformGroupClick(int.Parse(words[2]));
                        break;
                    case "dialog":
                        Dialog().Buttons.First(b => string.Equals(b.Text, rest, StringComparison.OrdinalIgnoreCase)).PerformClick();
                        break;
                    case "dialog-type":
                        ((TextView)Dialog().View).Text = rest;
                        break;
                    case "time":
                        var time = (TimePickerDialog)Dialog();
                        time.UpdateTime(int.Parse(rest.Split(':')[0]), int.Parse(rest.Split(':')[1]));
                        time.GetButton((int)DialogButtonType.Positive).PerformClick();
                        break;
                    case "date":
                        var date = DateTime.ParseExact(rest, "yyyy-MM-dd", null);
                        var picker = (DatePickerDialog)Dialog();
                        picker.UpdateDate(date.Year, date.Month - 1, date.Day);
                        picker.GetButton((int)DialogButtonType.Positive).PerformClick();
                        break;
                    case "pick":
                        ((ChooserActivity)StandIn.Top).Pick(rest);
                        break;
                    case "back":
                        StandIn.Back();
                        break;
                    case "wait":
                        Wait(rest.Length > 0 ? double.Parse(rest) : 2, () => false);
                        break;
                    case "until":
                        int from;
                        lock (said) from = said.Count;
                        if (!Wait(60, () => Screen().Contains(rest) || Said(from).Any(s => s.Contains(rest))))
                            Write("(not seen in 60 s: " + rest + ")");
                        break;
                    default:
                        Write("unknown command: " + words[0]);
                        break;
                }
                Run();
            }
            catch (Exception e)
            {
                Write("error: " + e);
            }
            return true;
        }

        IEnumerable<string> Said(int from)
        {
            lock (said) return said.Skip(from).ToList();
        }

        /// <summary>
        /// Runs queued work until the condition holds or the seconds have passed.
        /// </summary>
        bool Wait(double seconds, Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                StandIn.RunQueue(100);
                if (done())
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the main thread's queued work until there is none.
        /// </summary>
        public void Run()
        {
            while (StandIn.RunQueue())
            {
            }
        }

        AlertDialog Dialog()
        {
            var dialog = StandIn.TopDialog as AlertDialog;
            if (dialog == null)
                throw new InvalidOperationException("no dialog is open");
            return dialog;
        }

        /// <summary>
        /// The top activity with each shown view, indented by nesting, then the open dialog.
        /// </summary>
        public string Screen()
        {
            var top = StandIn.Top;
            if (top == null)
                return "(the app is closed)";
            var text = new StringBuilder("== " + top.Title + "\n");
            if (top.ContentView != null)
                Print(top.ContentView, 1, null, text);
            var dialog = StandIn.TopDialog;
            if (dialog != null)
            {
                text.Append("-- dialog: " + dialog + "\n");
                var field = (dialog as AlertDialog)?.View as TextView;
                if (field != null)
                    text.Append("   field: \"" + field.Text + "\"\n");
            }
            return text.ToString().TrimEnd('\n');
        }

        void Print(View view, int depth, int? number, StringBuilder text)
        {
            text.Append(new string(' ', depth * 2) + (number == null ? "" : "[" + number + "] ") + Describe(view) + "\n");
            var children = Shown(view);
            bool numbered = IdName(view) != null && children.All(c => IdName(c) == null);
            for (int i = 0; i < children.Count; i++)
                Print(children[i], depth + 1, numbered ? i : (int?)null, text);
        }

        static string Describe(View view)
        {
            var line = (IdName(view) ?? "-") + " " + view.GetType().Name;
            var toolbar = view as Toolbar;
            if (toolbar != null)
                line += " \"" + toolbar.Title + "\" / \"" + toolbar.Subtitle + "\"";
            var textView = view as TextView;
            if (textView != null && !(view is ImageView))
                line += " \"" + textView.Text + "\"";
            if (!view.Enabled)
                line += " disabled";
            if ((view as CompoundButton)?.Checked == true)
                line += " checked";
            var spinner = view as Spinner;
            if (spinner?.Adapter != null)
                line += " selected " + spinner.SelectedItemPosition + " \"" + spinner.SelectedItem + "\" of " + spinner.Adapter.Count;
            var picture = (view as ImageView)?.Bitmap;
            if (picture != null)
                line += " picture " + picture.Width + "x" + picture.Height;
            return line;
        }

        static string IdName(View view)
        {
            return view.Id == 0 ? null : StandIn.ResourceName("Id", view.Id);
        }

        /// <summary>
        /// The children a person sees: visible ones, and no empty layouts, which take no room.
        /// Lists lay out their rows again first.
        /// </summary>
        static List<View> Shown(View view)
        {
            var group = view as ViewGroup;
            var shown = new List<View>();
            if (group == null)
                return shown;
            if (group is ExpandableListView)
                group.RequestLayout();
            for (int i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (child.Visibility != ViewStates.Visible)
                    continue;
                if ((child is LinearLayout || child is ScrollView) && ((ViewGroup)child).ChildCount == 0)
                    continue;
                shown.Add(child);
            }
            return shown;
        }

        /// <summary>
        /// Finds a view by a path of steps from the screen: an id name, the k-th view with that id
        /// (name#k, counting from 1), or a child's number.
        /// </summary>
        public View Find(string path)
        {
            View current = StandIn.Top.ContentView;
            foreach (var step in path.Split('/'))
            {
                int number;
                if (int.TryParse(step, out number))
                {
                    current = Shown(current)[number];
                    continue;
                }
                var parts = step.Split('#');
                int k = parts.Length > 1 ? int.Parse(parts[1]) : 1;
                current = Below(current).Where(v => IdName(v) == parts[0]).Skip(k - 1).FirstOrDefault();
                if (current == null)
                    throw new InvalidOperationException("no view " + step + " on the screen");
            }
            return current;
        }

        static IEnumerable<View> Below(View view)
        {
            foreach (var child in Shown(view))
            {
                yield return child;
                foreach (var below in Below(child))
                    yield return below;
            }
        }
    }
}
