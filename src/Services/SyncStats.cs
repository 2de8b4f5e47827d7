/*
 * Holds add, remove and change counts for one sync step, linked into a tree whose root collects
 * every error.
 */
using System.Collections.Generic;

namespace ServiceTimesheet.App.Native.Services
{
    public class SyncStats
    {
        public string Name { get; set; }
        public int AddedToDevice { get; set; }
        public int RemovedToDevice { get; set; }
        public int ChangedToDevice { get; set; }
        public int AddedToServer { get; set; }
        public int RemovedToServer { get; set; }
        public int ChangedToServer { get; set; }
        public List<string> Errors { get; set; }
        public SyncStats Parent { get; set; }
        public List<SyncStats> Children { get; set; }
        /// <summary>
        /// Creates the parent's Children list on first use; calling this twice adds this node to
        /// the parent twice.
        /// </summary>
        public void SetParent(SyncStats parent)
        {
            if (parent.Children == null)
                parent.Children = new List<SyncStats>();

            Parent = parent;
            parent.Children.Add(this);
        }
        /// <summary>
        /// Errors climb to the root. Errors is never created here, so the root must have a list
        /// assigned before any error arrives.
        /// </summary>
        public void AddError(string error)
        {
            if (Parent == null)
                Errors.Add(error);
            else
                Parent.AddError(error);
        }
    }
}
