/*
 * Shows one timesheet's entries as a single "Worked Hours" group inside TimesheetActivity. The
 * group button opens TimeSheetEntryActivity for a new entry with ids of 0. Each entry row's button
 * opens that entry, and signed timesheets show no row button. Before either launch,
 * SaveIfNewTimesheet stores a timesheet that has never been saved, so the entry screen receives a
 * usable local id. Results return to TimesheetActivity with request code 0.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using ServiceTimesheet.App.Native.Models;
using System.Runtime.CompilerServices;
using Android.Net;
using Android.Graphics;
using Android.Provider;
using ServiceTimesheet.App.Native.Activities;
using ServiceTimesheet.App.Native;

namespace ServiceTimesheet.App.Native
{
    public class TimesheetChildrenAdapter : BaseExpandableListAdapter
    {
        public event EventHandler ShouldUpdate;
        protected virtual void OnShouldUpdate(EventArgs e)
        {
            // Copied to a local before the null check, so a handler removed between the check and
            // the call cannot cause a null invocation.
            var handler = ShouldUpdate;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        private Timesheet Timesheet;
        private readonly Android.Content.Context _context;
        private TimesheetActivity Activity;
        /// <summary>
        /// EntryAdd is 0 and EntryEdit 1; PictureAdd starts at 10, so PictureEdit is 11. The
        /// service report adapter compares its group position against EntryAdd, relying on it being
        /// 0.
        /// </summary>
        public enum TimesheetChildAction
        {
            EntryAdd,
            EntryEdit,
            PictureAdd = 10,
            PictureEdit
        }
        private Android.Graphics.BitmapFactory.Options options;
        public TimesheetChildrenAdapter(Android.Content.Context context, Timesheet timesheet, TimesheetActivity activity)
            : base()
        {
            Activity = activity;
            this._context = context;
            this.Timesheet = timesheet;
            options = new Android.Graphics.BitmapFactory.Options();
            // A sample size of 8 makes decoders return 1/8 of the width and height, 1/64 of the
            // pixels: a 4000x3000 image decodes to 500x375.
            options.InSampleSize = 8;
        }


        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // Indexed by childPosition alone; only group 0 reports children, so this is always an
            // entry of the single group.
            var entry = this.Timesheet.Entries[childPosition];


            LayoutInflater layoutInflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            View view = layoutInflater.Inflate(Resource.Layout.ExpendableListChildItem, null);
            view.FindViewById<TextView>(Resource.Id.listItemText).Text = entry.Date.ToShortDateString() + " - " + entry.WorkedDurationString + " (" + entry.OvertimeDurationString + ")";
            if (Timesheet.IsSigned)
            {
                // A signed timesheet hides the row button but keeps its space in the layout.
                view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Visibility = ViewStates.Invisible;
            }
            else
            {
                view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Focusable = false;
                view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Click += (sender, e) =>
                    {
                        // Saved before the intent is built, so the extras carry the local id that
                        // was just assigned.
                        SaveIfNewTimesheet();
                        Intent intent = new Intent(this._context, typeof(TimeSheetEntryActivity));
                        intent.PutExtra("TimesheetEntryId", this.Timesheet.Entries[childPosition].Id);
                        intent.PutExtra("TimesheetEntryLocalId", this.Timesheet.Entries[childPosition].LocalId);
                        intent.PutExtra("TimesheetId", this.Timesheet.Id);
                        intent.PutExtra("TimesheetLocalId", this.Timesheet.LocalId);

                        Activity.StartActivityForResult(intent, 0);
                    };
            }
            view.Focusable = true;
            return view;
        }



        /// <summary>
        /// Loads a full bitmap through the content resolver; any failure, such as a missing file or
        /// an unreadable URI, returns null.
        /// </summary>
        private Bitmap GetImage(Android.Net.Uri path)
        {

            ContextWrapper cw = new ContextWrapper(this._context);

            try
            {
                Bitmap bitmap = MediaStore.Images.Media.GetBitmap(cw.ContentResolver, path);

                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }

        }

        private void SaveIfNewTimesheet()
        {

            // A LocalId of 0 marks a timesheet that has never been stored on the device.
            if (this.Timesheet.LocalId == 0)
            {
                // Copies the form's current values into the activity's timesheet and adopts that
                // object, so the values the user entered are stored along with it.
                Activity.updateModelFromView();
                this.Timesheet = Activity.Timesheet;
                ServiceTimesheet.App.Native.Providers.TimeSheetProvider provider = new ServiceTimesheet.App.Native.Providers.TimeSheetProvider();
                // Exists is checked first, so an existing row is not created a second time.
                if (!provider.Exists(this.Timesheet))
                {
                    int localId;
                    // Stored as locally changed so it is picked up by sync. The new row id comes
                    // back through localId.
                    provider.Create(this.Timesheet, out localId, ServiceTimesheet.App.Native.Models.LocalModelState.LocalyChanged, true);
                    // The new id is written back and the timesheet is handed to the activity, so
                    // later launches from the adapter and the activity use the same local id.
                    this.Timesheet.LocalId = localId;
                    Activity.UpdateTimeSheet(this.Timesheet);
                }

            }
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            View view = null;
            String groupname = "Worked Hours";

            if (view == null)
            {
                LayoutInflater layoutInflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                view = layoutInflater.Inflate(Resource.Layout.ExpendableListGroupItem, null);
            }

            // The label carries the entry count, for example "Worked Hours (3)"; Entries is read
            // without a null check.
            view.FindViewById<TextView>(Resource.Id.listOptionText).Text = groupname + " (" + this.Timesheet.Entries.Count + ")";

            view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Focusable = false;
            // Only group 0 gets the add handler, which is the only group GroupCount reports.
            if (groupPosition == 0)
            {
                view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Click += (sender, e) =>
                    {

                        Intent intent = new Intent(this._context, typeof(TimeSheetEntryActivity));

                        // Saved before the extras are set, so TimesheetLocalId holds the newly
                        // assigned id when the timesheet was new.
                        SaveIfNewTimesheet();
                        intent.PutExtra("TimesheetEntryId", 0);
                        intent.PutExtra("TimesheetEntryLocalId", 0);
                        intent.PutExtra("TimesheetId", this.Timesheet.Id);
                        intent.PutExtra("TimesheetLocalId", this.Timesheet.LocalId);

                        Activity.StartActivityForResult(intent, 0);


                    };
            }
            return view;

        }

        public override int GroupCount
        {
            get { return 1; }
        }
        /// <summary>
        /// Groups have stable IDS
        /// </summary>
        public override bool HasStableIds
        {
            get { return true; }
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            // Assumes Entries is non-null; any group other than 0 has no children.
            if (groupPosition == 0)
                return this.Timesheet.Entries.Count;
            else
                return 0;

        }

        public override void OnGroupExpanded(int groupPosition)
        {
            base.OnGroupExpanded(groupPosition);
        }
        public override void OnGroupCollapsed(int groupPosition)
        {
            base.OnGroupCollapsed(groupPosition);
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }
        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }
        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }
        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }
    }
}
