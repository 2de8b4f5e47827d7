/*
 * Shows one project's timesheets and service reports as the two groups of an expandable list,
 * reading everything straight from the Project passed in. Group 0 lists timesheets and group 1
 * lists service reports; any other group position is labelled as service reports. Every row's
 * button launches an activity through the calling activity with StartActivityForResult, so results
 * return there: request code 1 for a new timesheet, 99 to open a timesheet and 2 to open a service
 * report. The extras carry the item ids, the project id and the ship id.
 */
using System;
using ServiceTimesheet.App.Native;
using ServiceTimesheet.App.Native.Models;
using Android.Content;
using Android.Widget;
using Android.Views;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.App.Native.Activities;

namespace ServiceTimesheet.App.Native
{
    /// <summary>
    /// Ids and child counts come from list positions and the project's lists, so the adapter shows
    /// the project's current contents each time the list asks for views.
    /// </summary>
    public class ExpandableListAdapter : BaseExpandableListAdapter
    {
        private readonly Context _context;
        private Project project;
        /// <summary>
        /// Launches go through this activity rather than _context, so the activity results arrive
        /// in the caller's OnActivityResult.
        /// </summary>
        private Android.App.Activity callingActivity;

        public ExpandableListAdapter(Context context, Project project, Android.App.Activity caller)
        {
            this.callingActivity = caller;
            this._context = context;
            this.project = project;
        }

        public override Android.Views.View GetGroupView(int groupPosition, bool isExpanded, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            // Picks the group label from the position: 0 gives "Timesheets" and any other value
            // gives "Service Reports"; the click switch below branches on this label.
            String groupname = (groupPosition == 0) ? "Timesheets" : "Service Reports";

            View view = null;
            if (view == null)
            {
                LayoutInflater layoutInflater = _context.GetSystemService(Context.LayoutInflaterService) as         LayoutInflater;
                view = layoutInflater.Inflate(Resource.Layout.ExpendableListGroupItem, null);
            }

            view.FindViewById<TextView>(Resource.Id.listOptionText).Text = groupname;
            var actionButton = view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton);
            // Made non-focusable so the button does not take focus from the row and the group
            // still expands and collapses on a tap.
            actionButton.Focusable = false;
            if (groupPosition == 1)
            {
                // The service reports group gets no add button; its case below does nothing.
                actionButton.Visibility = ViewStates.Invisible;
            }

            actionButton.Click += (sender, e) =>
            {
                switch (groupname)
                {
                    case "Timesheets":
                        var intent = new Intent(this._context.ApplicationContext, typeof(TimesheetActivity));
                        intent.AddFlags(ActivityFlags.NewTask);
                        // Ids of 0 ask TimesheetActivity for a new timesheet rather than an
                        // existing one.
                        intent.PutExtra("TimesheetId", 0);
                        // A project without a ship sends 0 as ShipId.
                        intent.PutExtra("ShipId", this.project.ShipId.HasValue ? this.project.ShipId.Value : 0);
                        intent.PutExtra("TimesheetLocalId", 0);
                        intent.PutExtra("ProjectId", this.project.Id);
                        this.callingActivity.StartActivityForResult(intent, 1);
                        break;
                    case "Service Reports":
                        break;
                    default:
                        Toast.MakeText(_context, "Add: " + groupname + " item.", ToastLength.Long).Show();
                        break;
                }
            };
            return view;
        }

        public override Android.Views.View GetChildView(int groupPosition, int childPosition, bool isLastChild, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            View view = null;
            if (groupPosition == 0)
            {
                // TIMESHEET
                if (view == null)
                {
                    LayoutInflater layoutInflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                    view = layoutInflater.Inflate(Resource.Layout.ExpendableListChildItem, null);
                }
                // Positions past the end of the list keep the inflated layout with no text and no
                // click handler.
                if (this.project.Timesheets.Count > childPosition)
                {



                    var postfix = this.project.Timesheets[childPosition].CreateDate.ToString("dd/MM/yyyy") + String.Format(" ({0})", this.project.Timesheets[childPosition].Status);
                    // A timesheet not yet known to the server has Id 0 and shows its local id: Id
                    // 0 and LocalId 5 give "L5 - dd/MM/yyyy (status)", while Id 42 gives "#42 -
                    // ...".
                    var idText = (this.project.Timesheets[childPosition].Id == 0) ? "L" + this.project.Timesheets[childPosition].LocalId : "#" + this.project.Timesheets[childPosition].Id;
                    view.FindViewById<TextView>(Resource.Id.listItemText).Text = idText + " - " + postfix;
                    ImageButton btn = view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton);
                    btn.Focusable = false;
                    if (this.project.Timesheets[childPosition].IsSigned)
                    {
                    }

                    // The handler indexes Timesheets by childPosition when the button is clicked,
                    // so it uses whatever timesheet holds that position at click time.
                    btn.Click += (sender, e) =>
                    {
                        Intent intent = new Intent(this._context, typeof(TimesheetActivity));
                        intent.PutExtra("TimesheetId", this.project.Timesheets[childPosition].Id);
                        intent.PutExtra("TimesheetLocalId", this.project.Timesheets[childPosition].LocalId);
                        intent.PutExtra("ProjectId", this.project.Id);
                        intent.PutExtra("ShipId", this.project.ShipId.HasValue ? this.project.ShipId.Value : 0);
                        intent.AddFlags(ActivityFlags.NewTask);
                        this.callingActivity.StartActivityForResult(intent, 99);
                    };
                }
            }
            else
            {
                // SERVICE REPORT
                if (view == null)
                {
                    LayoutInflater layoutInflater = _context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                    view = layoutInflater.Inflate(Resource.Layout.ExpendableListChildItem, null);
                }
                if (this.project.ServiceReports.Count > childPosition)
                {
                    // Unlike the timesheet branch, the report is captured here, so the click uses
                    // the report that was bound to this row.
                    ServiceReport sr = this.project.ServiceReports[childPosition];
                    String text = "";

                    if (sr.Id != 0)
                    {
                        text += "#" + sr.Id;
                    }
                    else
                    {
                        text += "L" + sr.LocalId;
                    }


                    // Text is built as id label, service number, then status: Id 0, LocalId 3 and
                    // service number S-10 give "L3 S-10 (status)".
                    text += " " + sr.ServiceNumber;

                    text += String.Format(" ({0})", sr.Status);

                    view.FindViewById<TextView>(Resource.Id.listItemText).Text = text;
                    ImageButton btn = view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton);
                    btn.Focusable = false;
                    btn.Click += (sender, e) =>
                    {
                        Intent intent = new Intent(this._context.ApplicationContext, typeof(ServicereportActivity));
                        intent.AddFlags(ActivityFlags.NewTask);

                        intent.PutExtra("ServiceReportId", sr.Id);
                        intent.PutExtra("ServiceReportLocalId", sr.LocalId);
                        intent.PutExtra("ShipId", this.project.ShipId.HasValue ? this.project.ShipId.Value : 0);
                        intent.PutExtra("ProjectId", this.project.Id);


                        this.callingActivity.StartActivityForResult(intent, 2);
                    };
                }
            }
            view.Focusable = true;
            return view;
        }

        void ExpandableListAdapter_Click(object sender, EventArgs e)
        {
            Toast.MakeText(_context, "ChildButton Clicked.", ToastLength.Short).Show();
        }
        public override int GroupCount
        {
            // Fixed at two groups: 0 for timesheets, 1 for service reports.
            get { return 2; }
        }
        /// <summary>
        /// Groups have stable IDS
        /// </summary>
        public override bool HasStableIds
        {
            get { return true; }
        }


        public override int GetChildrenCount(int groupPosition)
        {
            // A null list counts as zero children, and any group position other than 0 or 1 also
            // returns 0.
            if (groupPosition == 0) return this.project.Timesheets == null ? 0 : this.project.Timesheets.Count;
            else if (groupPosition == 1) return this.project.ServiceReports == null ? 0 : this.project.ServiceReports.Count;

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

        public override long GetGroupId(int groupPosition)
        {
            // Group ids equal positions, which stay constant because there are always exactly two
            // groups.
            return groupPosition;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            // Child ids are positions within the group, so the same id can appear in both groups.
            return childPosition;
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }


    }
}
