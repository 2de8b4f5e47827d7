// Stand-in for Android (Mono.Android): Android.Widget, written from the app's calls. Setting a
// TextView's text raises AfterTextChanged, Toggle raises CheckedChange, expandable lists build
// their rows from the adapter, and toasts are shown on the stand-in phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? "";
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs());
            }
        }

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// The keyboard's action key, such as Go.
        /// </summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(actionCode));
        }

        /// <summary>
        /// The colour is ignored and not stored, unlike Android, where the text colour getters then
        /// report it.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId)
            {
                ActionId = actionId;
            }

            public ImeAction ActionId { get; }

            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle()
        {
            Checked = !Checked;
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>
        /// The picture shown, or null.
        /// </summary>
        public Bitmap Bitmap { get; private set; }

        public void SetImageBitmap(Bitmap bm)
        {
            Bitmap = bm;
        }

        /// <summary>
        /// Shows the picture at the URI's path; one that can't be read shows nothing, as on
        /// Android.
        /// </summary>
        public void SetImageURI(Android.Net.Uri uri)
        {
            Bitmap = BitmapFactory.DecodeFile(uri.Path);
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public string Title { get; set; }

        public string Subtitle { get; set; }
    }

    public class DatePicker : View
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public bool CalendarViewShown { get; set; }

        /// <summary>
        /// Year, Month and DayOfMonth stay 0 until UpdateDate is called, while Android's DatePicker
        /// starts on the current date.
        /// </summary>
        public int Year { get; private set; }

        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        /// <summary>
        /// No date-changed notification is raised here, unlike Android's UpdateDate, which calls
        /// the picker's date-changed listener.
        /// </summary>
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// The context and duration are ignored, and Show only reports the text, with no Short or
        /// Long display time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void Show()
        {
            StandIn.Say("toast", text);
        }
    }

    public interface ISpinnerAdapter
    {
        int Count { get; }
        object GetItem(int position);
    }

    public class ArrayAdapter : Java.Lang.Object, ISpinnerAdapter
    {
        readonly object[] objects;

        public ArrayAdapter(Context context, int textViewResourceId, object[] objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Length; }
        }

        public object GetItem(int position)
        {
            return objects[position];
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        protected void OnItemSelected(int position)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position, position));
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position, long id)
            {
                Position = position;
                Id = id;
            }

            public int Position { get; }
            public long Id { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public ISpinnerAdapter Adapter { get; set; }

        /// <summary>
        /// This starts at 0 whether or not there is an adapter, and setting Adapter raises no
        /// ItemSelected, so a later SetSelection(0) raises nothing either. Android reports -1 while
        /// there are no items and raises ItemSelected for the first item once the spinner is laid
        /// out.
        /// </summary>
        public int SelectedItemPosition { get; private set; }

        public object SelectedItem
        {
            get { return Adapter != null && SelectedItemPosition < Adapter.Count ? Adapter.GetItem(SelectedItemPosition) : null; }
        }

        /// <summary>
        /// Selects the item; ItemSelected is raised when the selection changes, as on Android.
        /// </summary>
        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            OnItemSelected(position);
        }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Setting Adapter adds no rows to this view, so a plain ListView has no children.
        /// Android's ListView builds its rows from the adapter.
        /// </summary>
        public IListAdapter Adapter { get; set; }

        public int Count
        {
            get { return Adapter == null ? 0 : Adapter.Count; }
        }

        public int DividerHeight { get; set; }
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        void OnGroupExpanded(int groupPosition);
        void OnGroupCollapsed(int groupPosition);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract int GetChildrenCount(int groupPosition);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        public virtual void OnGroupExpanded(int groupPosition)
        {
        }

        public virtual void OnGroupCollapsed(int groupPosition)
        {
        }
    }

    /// <summary>
    /// Its rows are the adapter's group views, each followed by its child views when expanded,
    /// built again whenever the adapter is set, a group expands or collapses, or a layout is
    /// asked for.
    /// </summary>
    public class ExpandableListView : ListView
    {
        readonly HashSet<int> expanded = new HashSet<int>();
        IExpandableListAdapter adapter;

        public ExpandableListView(Context context) : base(context)
        {
        }

        public event EventHandler<GroupClickEventArgs> GroupClick;

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            this.adapter = adapter;
            expanded.Clear();
            RequestLayout();
        }

        public bool IsGroupExpanded(int groupPosition)
        {
            return expanded.Contains(groupPosition);
        }

        public bool ExpandGroup(int groupPosition)
        {
            if (!expanded.Add(groupPosition))
                return false;
            adapter.OnGroupExpanded(groupPosition);
            RequestLayout();
            return true;
        }

        public bool CollapseGroup(int groupPosition)
        {
            if (!expanded.Remove(groupPosition))
                return false;
            adapter.OnGroupCollapsed(groupPosition);
            RequestLayout();
            return true;
        }

        /// <summary>
        /// A tap on a group's header: GroupClick, or when nothing handles it, expand or collapse.
        /// </summary>
        public void PerformGroupClick(int groupPosition)
        {
            var args = new GroupClickEventArgs(groupPosition) { Handled = true };
            GroupClick?.Invoke(this, args);
            if (GroupClick != null && args.Handled)
                return;
            if (IsGroupExpanded(groupPosition))
                CollapseGroup(groupPosition);
            else
                ExpandGroup(groupPosition);
        }

        public override void RequestLayout()
        {
            RemoveAllViews();
            if (adapter == null)
                return;
            for (int group = 0; group < adapter.GroupCount; group++)
            {
                // convertView is always null, so an adapter never gets an old row to reuse. Every
                // group and every expanded child gets a row at once, not only those on screen as
                // on Android.
                AddView(adapter.GetGroupView(group, IsGroupExpanded(group), null, this));
                if (!IsGroupExpanded(group))
                    continue;
                int count = adapter.GetChildrenCount(group);
                for (int child = 0; child < count; child++)
                    AddView(adapter.GetChildView(group, child, child == count - 1, null, this));
            }
        }

        public class GroupClickEventArgs : EventArgs
        {
            public GroupClickEventArgs(int groupPosition)
            {
                GroupPosition = groupPosition;
            }

            public int GroupPosition { get; }

            public bool Handled { get; set; }
        }
    }
}
