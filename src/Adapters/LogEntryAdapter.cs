/*
 * Presents log entries as one fixed group titled "Logs" with one child row per entry. The entry
 * list is fetched once in the constructor, and every child method then indexes it by
 * childPosition. The group and child objects are returned as null, so each row is built straight
 * from that list.
 */
using Android.App;
using Android.Content;

using Android.Widget;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Providers;
using System;
using System.Collections.Generic;

namespace ServiceTimesheet.App.Native.Adapters
{
    public class LogEntryAdapter : BaseExpandableListAdapter
    {
        List<LogEntry> Entries;
        Context _context;

        public LogEntryAdapter(Context c)
        {
            // Count, ids and row views all read this one list, so positions the list view passes
            // must stay within its current length.
            Entries = DataConnection.GetLog();
            _context = c;
        }

        public override int GroupCount
        {
            // Every entry sits in this single group, so the child methods ignore groupPosition.
            get { return 1; }
        }

        public override bool HasStableIds
        {
            get { return true; }
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            try
            {
                //The Local ID provides the easiest accessibility, so leverage it
                return Entries[childPosition].LocalId;
            }
            catch (Exception ex)
            {
                // An out-of-range position, or no list at all, makes the lookup throw, and that
                // child then gets -1 as its id.
                return -1;
            }
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return Entries.Count;
        }

        public override Android.Views.View GetChildView(int groupPosition, int childPosition, bool isLastChild,
                Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            //Overriding the default row layout template
            Android.Views.View v = null;

            // A fresh row is inflated on every call, and convertView is never reused.
            var vi = _context.GetSystemService("layout_inflater") as Android.Views.LayoutInflater;
            v = vi.Inflate(Resource.Layout.LogEntryDataTemplate, null);

            v.FindViewById<TextView>(Resource.Id.LogEntryDate).Text = Entries[childPosition].Date.ToString();
            v.FindViewById<TextView>(Resource.Id.LogEntryMessage).Text = Entries[childPosition].Message;

            return v;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        public override long GetGroupId(int groupPosition)
        {
            // The only group always reports id 1, which fits HasStableIds being true.
            return 1;
        }

        public override Android.Views.View GetGroupView(int groupPosition, bool isExpanded,
                Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            string groupName = "Logs";
            
            Android.Views.LayoutInflater vi = _context.GetSystemService("layout_inflater") as Android.Views.LayoutInflater;
            Android.Views.View v = vi.Inflate(Resource.Layout.LogEntryGroupTemplate, null);

            v.FindViewById<TextView>(Resource.Id.LogEntryGroupTitle).Text = groupName;

            return v;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            // Rows are display-only, and no entry can be selected.
            return false;
        }
    }
}
