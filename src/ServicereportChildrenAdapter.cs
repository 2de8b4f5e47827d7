using System;

// Minimal packages needed to define the adapter.
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native;
using Android.Net;
using ServiceTimesheet.App.Native.Activities;

namespace ServiceTimesheet.App.Native
{
    /// <summary>
    /// Expandable list for one service report with three fixed groups: 0 worked-hour entries, 1
    /// materials, 2 pictures. Group positions are used as hard-coded indices throughout, so
    /// reordering groups means changing every switch and if below.
    /// </summary>
    public class ServicereportChildrenAdapter : BaseExpandableListAdapter
    {
        private ServiceReport report;
        private Context context;
        private ServicereportActivity activity;
        public ServicereportChildrenAdapter(Context _context, ServiceReport _report, ServicereportActivity _activity) : base()
        {
            this.context = _context;
            this.report = _report;
            this.activity = _activity;
        }

        /// <summary>
        /// Always three groups, even when a list is empty, so the add buttons for materials and
        /// pictures stay reachable.
        /// </summary>
        public override int GroupCount
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// IDs are plain positions, so they stay stable only while the lists are not reordered
        /// between refreshes.
        /// </summary>
        public override bool HasStableIds
        {
            get
            {
                return true;
            }
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }

        //
        // Summary:
        //     Gets the ID for the given child within the given group. This ID must be unique
        //     across all children within the group. Hence, your ID should be unique within the
        //     group.
        //
        // Parameters:
        //   groupPosition:
        //     The position of the group that contains the child.
        //
        //   childPosition:
        //     The position of the child (for which the ID is wanted) within the group.
        //
        // Returns:
        //     The ID for the given child.
        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        //
        // Summary:
        //     Gets the number of children in a specified group.
        //
        // Parameters:
        //   groupPosition:
        //     The group for which to return the children count.
        //
        // Returns:
        //     child Count
        public override int GetChildrenCount(int groupPosition)
        {
            // A null report, timesheet, entry list or collection counts as zero children, so the
            // list can render before the report is loaded.
            if (this.report == null) return 0;
            switch (groupPosition)
            {
                case 0:
                    if (this.report.Timesheet == null || this.report.Timesheet.Entries == null) return 0;
                    return this.report.Timesheet.Entries.Count;
                case 1:
                    if (this.report.Materials == null) return 0;
                    return this.report.Materials.Count;
                case 2:
                    if (this.report.TimesheetPicture == null) return 0;
                    return this.report.TimesheetPicture.Count;
            }
            return 0;


        }


        //
        // Summary:
        //     Gets a View that displays the data for the given child within the given group.
        //
        // Parameters:
        //   groupPosition:
        //     The position of the group that contains the child.
        //
        //   childPosition:
        //     The position of the child within the group for which the View is returned.
        //
        //   isLastChild:
        //     True if the child is the last child within the group.
        //
        //   convertView:
        //     The old view to reuse, if possible. You should check that this view is non-null
        //     and of an appropriate type before using. If it is not possible to convert this
        //     view to display the correct data, this method can create a new view. It is not
        //     guaranteed that the convertView will have been previously created by getChildView(int,
        //     int, boolean, android.view.View, android.view.ViewGroup).
        //
        //   parent:
        //     The parent that this view will eventually be attached to.
        //
        // Returns:
        //     A View corresponding to the data at the specified position.
        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            // convertView is never reused and a new view is inflated for every call. This is what
            // makes the Click handlers below safe to attach, since a recycled view would collect
            // one extra handler per bind.
            LayoutInflater layoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            View view = layoutInflater.Inflate(Resource.Layout.ExpendableListChildItem, null);



            // FOR TIMESHEETS!
            if (groupPosition == (int)TimesheetChildrenAdapter.TimesheetChildAction.EntryAdd)
            {
                // Entries are read without a null check. GetChildrenCount returns 0 when they are
                // null, so this line is only reached for an index that exists.
                TimesheetEntry entry = this.report.Timesheet.Entries[childPosition];
                // Shows the date, then worked time, then overtime in brackets, e.g. "date - worked
                // (overtime)".
                view.FindViewById<TextView>(Resource.Id.listItemText).Text = entry.Date.ToShortDateString() + " - " + entry.WorkedDurationString + " (" + entry.OvertimeDurationString + ")";
                view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Focusable = false;
                // Entries are read-only here, so the action button is hidden and takes no space.
                view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Visibility = ViewStates.Gone;
            }

            // FOR MATERIALS!
            else if (groupPosition == 1)
            {
                view.FindViewById<TextView>(Resource.Id.listItemText).Text = this.report.Materials[childPosition].Description;
                // The action button is made non-focusable so the row itself can still receive
                // clicks and expansion.
                view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Focusable = false;
                // childPosition is captured by the lambda, so the handler looks the item up again
                // when clicked. It opens whichever material is at that index at click time.
                view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Click += (sender, e) =>
                    {

                        Intent intent = new Intent(this.context, typeof(MaterialActivity));

                        // Both the server Id and LocalId are passed, since a material not yet
                        // synced may have Id 0 and only a LocalId.
                        intent.PutExtra("MaterialsId", this.report.Materials[childPosition].Id);
                        intent.PutExtra("MaterialsLocalId", this.report.Materials[childPosition].LocalId);

                        intent.PutExtra("ServiceReportId", this.report.Id);
                        intent.PutExtra("ServiceReportLocalId", this.report.LocalId);

                        activity.StartActivityForResult(intent, 0);
                    };
                view.Focusable = true;
            }
            // ADD PICTURES
            else
            {

                TimesheetPicture picture = this.report.TimesheetPicture[childPosition];
                // The picture row needs a different layout, so it replaces the view inflated
                // above.
                view = layoutInflater.Inflate(Resource.Layout.TimeSheetPictureListItem, null);
                // The thumbnail path is parsed as a URI string. A null path would fail here, so
                // pictures need a thumbnail path set.
                Android.Net.Uri imageUri = Android.Net.Uri.Parse(picture.FileLocalThumbnailPath);
                view.FindViewById<ImageView>(Resource.Id.ImageView01).SetImageURI(imageUri);

                // A report counts as signed when SignedBy is set and is not the literal text
                // "NULL", which is treated the same as empty. Signed reports hide the edit button.
                if (!String.IsNullOrEmpty(this.report.SignedBy) && !this.report.SignedBy.Equals("NULL"))
                {
                    // Invisible rather than Gone keeps the row layout the same size.
                    view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Visibility = ViewStates.Invisible;
                }
                else
                {

                    view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Focusable = false;
                    view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton).Click += (sender, e) =>
                    {
                        var t = this.report.TimesheetPicture[childPosition];

                        System.Diagnostics.Debug.Write(t.LocalId, "tsPic.LocalId");

                        // SaveIfNewReport currently has no effect, so the report is not saved
                        // before the picture editor opens.
                        SaveIfNewReport();


                        Intent intent = new Intent(this.context, typeof(TimeSheetPictureActivity));

                        intent.PutExtra("TimesheetPictureId", this.report.TimesheetPicture[childPosition].Id);
                        intent.PutExtra("TimesheetPictureLocalId", this.report.TimesheetPicture[childPosition].LocalId);


                        intent.PutExtra("ServiceReportId", this.report.Id);
                        intent.PutExtra("ServiceReportLocalId", this.report.LocalId);

                        activity.StartActivityForResult(intent, 0);
                    };
                }
                view.Focusable = true;
            }
            return view;
        }

        //
        // Summary:
        //     Gets a View that displays the given group. This View is only for the group --
        //     the Views for the group's children will be fetched using getChildView(int, int,
        //     boolean, android.view.View, android.view.ViewGroup).
        //
        // Parameters:
        //   groupPosition:
        //     The group for which the View is returned.
        //
        //   isExpanded:
        //     True if the group is expanded.
        //
        //   convertView:
        //     The old view to reuse, if possible. You should check that this view is non-null
        //     and of an appropriate type before using. If it is not possible to convert this
        //     view to display the correct data, this method can create a new view. It is not
        //     guaranteed that the convertView will have been previously created by getGroupView(int,
        //     bool, android.view.View, android.view.ViewGroup).
        //
        //   parent:
        //     The parent that this view will eventually be attached to.
        //
        // Returns:
        //     The View for the group at the given position.
        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            // Group labels must follow the group order set in GroupCount: 0, 1, then anything
            // else.
            string groupname = (groupPosition == 0) ? "Worked Hours" : ((groupPosition == 1) ? "Materials" : "Pictures");

            LayoutInflater layoutInflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            View view = layoutInflater.Inflate(Resource.Layout.ExpendableListGroupItem, null);
            // The count comes from GetChildrenCount, so a null collection shows "(0)".
            view.FindViewById<TextView>(Resource.Id.listOptionText).Text = groupname + " (" + this.GetChildrenCount(groupPosition) + ")";
            ImageButton button = view.FindViewById<ImageButton>(Resource.Id.listOptionActionButton);
            switch (groupPosition)
            {
                case 0:
                    button.Visibility = ViewStates.Invisible;
                    button.Focusable = false;
                    break;
                case 1:
                    button.Focusable = false;
                    button.Click += (sender, e) =>
                    {
                        Intent intent = new Intent(this.context, typeof(MaterialActivity));

                        // An Id and LocalId of 0 tell MaterialActivity to create a new material
                        // instead of editing one.
                        intent.PutExtra("MaterialsId", 0);
                        intent.PutExtra("MaterialsLocalId", 0);

                        intent.PutExtra("ServiceReportId", this.report.Id);
                        intent.PutExtra("ServiceReportLocalId", this.report.LocalId);

                        activity.StartActivityForResult(intent, 0);

                    };
                    break;
                case 2:
                    button.Focusable = false;
                    button.Click += (sender, e) =>
                    {
                        Intent intent = new Intent(this.context, typeof(TimeSheetPictureActivity));

                        // Zero IDs mean a new picture, the same convention as for materials.
                        intent.PutExtra("TimesheetPictureId", 0);
                        intent.PutExtra("TimesheetPictureLocalId", 0);


                        intent.PutExtra("ServiceReportId", this.report.Id);
                        intent.PutExtra("ServiceReportLocalId", this.report.LocalId);

                        activity.StartActivityForResult(intent, 0);
                    };
                    break;
                default:
                    button.Visibility = ViewStates.Invisible;
                    button.Focusable = false;
                    break;
            }



            return view;
        }


        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }
        private void SaveIfNewReport()
        {
            // Intended to persist a report that has only LocalId 0. The body is empty, so nothing
            // is saved.
            if (this.report.LocalId == 0)
            {

            }

        }

        //
        // Summary:
        //     Indicates whether the child at the specified position is selectable.
        //
        // Parameters:
        //   groupPosition:
        //     The position of the group that contains the child.
        //
        //   childPosition:
        //     The position of the child within the group.
        //
        // Returns:
        //     True if the child is selectable, false otherwise.
        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        //
        // Summary:
        //     Called when a group is expanded.
        //
        // Parameters:
        //   groupPosition:
        //     The group being expanded.
        public override void OnGroupExpanded(int groupPosition)
        {
            System.Diagnostics.Debug.Write("expanded: " + groupPosition, "ServicereportChildrenAdapter - OnGroupExpanded(int groupPosition)");
            base.OnGroupExpanded(groupPosition);
        }

        //
        // Summary:
        //     Called when a group is collapsed.
        //
        // Parameters:
        //   groupPosition:
        //     The group being collapsed.
        public override void OnGroupCollapsed(int groupPosition)
        {
            System.Diagnostics.Debug.Write("collapsed: " + groupPosition, "ServicereportChildrenAdapter - OnGroupCollapsed(int groupPosition)");
            base.OnGroupCollapsed(groupPosition);
        }






        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }
    }
}
