/*
 * Shows the error log. On creation it loads the LogEntries layout and attaches a LogEntryAdapter
 * to its expandable list, built on the application context.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Java.Util;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.App.Native.Adapters;
using Android.Util;

namespace ServiceTimesheet.App.Native.Activities
{
    [Activity(Label = "Error Logs")]
    public class LogEntryActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.LogEntries);

            var listView = FindViewById<ExpandableListView>(Resource.Id.expandableLogEntries);
            // The adapter fetches its entries only in its constructor, so the log is read once for
            // each OnCreate.
            listView.SetAdapter(new LogEntryAdapter(this.ApplicationContext));
        }
    }
}
