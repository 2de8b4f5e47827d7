// Stand-in for Android (Mono.Android): views, view groups and the layout inflater, written from
// the app's calls. Layouts are read from Resources/layout/NAME.axml beside the app; nothing is
// drawn or measured, so sizes stay 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum MeasureSpecMode
    {
        Exactly = 1073741824
    }

    public enum SoftInput
    {
        StateAlwaysHidden = 3
    }

    public class Window : Java.Lang.Object
    {
        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyle) : this(context)
        {
        }

        public Context Context { get; }

        public int Id { get; set; }

        public ViewGroup Parent { get; internal set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Focusable { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        public int Width
        {
            get { return 0; }
        }

        public int MeasuredHeight
        {
            get { return 0; }
        }

        public int PaddingTop
        {
            get { return 0; }
        }

        public int PaddingBottom
        {
            get { return 0; }
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        public virtual void RequestLayout()
        {
        }

        /// <summary>
        /// Ignores its arguments, so PaddingTop and PaddingBottom still give 0 afterwards; Android
        /// stores the padding and returns it from those getters.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetBackgroundResource(int resid)
        {
        }

        public event EventHandler Click;

        /// <summary>
        /// Raises Click, as a tap does; false when nothing listens.
        /// </summary>
        public bool PerformClick()
        {
            if (Click == null)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id)
        {
            if (Id == id)
                return this;
            var group = this as ViewGroup;
            if (group == null)
                return null;
            for (int i = 0; i < group.ChildCount; i++)
            {
                var found = group.GetChildAt(i).FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                // Returns the size alone and drops the mode. Android packs the mode into the top
                // two bits, so a size of 300 with Exactly gives 1073742124 there but 300 here.
                return size;
            }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount
        {
            get { return children.Count; }
        }

        public View GetChildAt(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Nothing checks whether the child already has a parent; Android throws
        /// IllegalStateException in that case.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveAllViews()
        {
            // The removed children keep their Parent here, while Android sets it back to null.
            children.Clear();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
            }
        }
    }

    /// <summary>
    /// Makes one view per element of a layout file: its id, text, visibility and enabled state.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        const string android = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var name = StandIn.ResourceName("Layout", resource);
            var folder = Path.GetDirectoryName(new System.Uri(StandIn.Resource.Assembly.CodeBase).LocalPath);
            var view = Create(XDocument.Load(Path.Combine(folder, "Resources", "layout", name + ".axml")).Root);
            // The inflated view is returned even when a root is given. Android's Inflate(resource,
            // root) attaches the view and then returns the root instead.
            root?.AddView(view);
            return view;
        }

        View Create(XElement element)
        {
            var name = element.Name.LocalName;
            View view;
            if (name.Contains("."))
            {
                var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
                view = (View)Activator.CreateInstance(type, context, new AttributeSet(element));
            }
            else
            {
                var type = typeof(View).Assembly.GetTypes().First(t => t.Name == name && typeof(View).IsAssignableFrom(t));
                view = (View)Activator.CreateInstance(type, context);
            }

            var id = (string)element.Attribute(XName.Get("id", android));
            if (id != null)
                view.Id = StandIn.ResourceValue("Id", id.Substring(id.IndexOf('/') + 1));
            var text = (string)element.Attribute(XName.Get("text", android));
            if (text != null && view is Android.Widget.TextView)
                ((Android.Widget.TextView)view).Text = text;
            var visibility = (string)element.Attribute(XName.Get("visibility", android));
            if (visibility != null)
                view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
            view.Enabled = (string)element.Attribute(XName.Get("enabled", android)) != "false";

            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        class AttributeSet : IAttributeSet
        {
            public AttributeSet(XElement element)
            {
                Element = element;
            }

            public XElement Element { get; }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Go = 2
    }
}

namespace Android.Views.Animations
{
    // The app imports this namespace for nothing in it; a namespace needs one type to exist.
    internal class Namespace
    {
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}
