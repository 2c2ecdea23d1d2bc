// Stand-in of the Android view and widget members that the app calls. Views keep their text,
// colour, children and handlers; the host shows them as numbered lines and draws them.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using AndroidHost;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        Center = 0x11,
        CenterHorizontal = 0x01,
        CenterVertical = 0x10,
        Top = 0x30,
        Bottom = 0x50,
        Right = 0x05,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    public class Window
    {
        public bool RequestFeature(WindowFeatures feature)
        {
            return true;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>A phone's screen, 480 by 800.</summary>
    public class Display : IWindowManager
    {
        public Display DefaultDisplay { get { return this; } }
        public int Width { get { return 480; } }
        public int Height { get { return 800; } }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
    }

    public class LayoutInflater
    {
        Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View v = Host.inflate(context, resource);
            if (root != null && attachToRoot) root.AddView(v);
            return v;
        }
    }

    public class View : Java.Lang.Object
    {
        internal ViewGroup parent;
        internal string background;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }
        public int Id { get; set; }
        public float Alpha { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public event EventHandler Click;

        internal bool clickable { get { return Click != null; } }

        internal void perform_click()
        {
            Click(this, EventArgs.Empty);
        }

        public View RootView
        {
            get
            {
                View v = this;
                while (v.parent != null) v = v.parent;
                return v;
            }
        }

        public virtual View FindViewById(int id)
        {
            return Id == id ? this : null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewById(id) as T;
        }

        public void SetBackgroundColor(Color color)
        {
        }

        public void SetBackgroundResource(int resid)
        {
            background = Host.resource_name("Drawable", resid);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public bool RequestFocus()
        {
            return true;
        }

        public void ClearFocus()
        {
        }

        public void Draw(Canvas canvas)
        {
            Host.draw(this, canvas);
        }
    }

    public class ViewGroup : View
    {
        internal List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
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

        public int ChildCount { get { return children.Count; } }

        public View GetChildAt(int index)
        {
            return children[index];
        }

        public void AddView(View child)
        {
            children.Add(child);
            child.parent = this;
        }

        public void AddView(View child, LayoutParams lp)
        {
            child.LayoutParameters = lp;
            AddView(child);
        }

        internal void set_children(params View[] views)
        {
            foreach (View v in children) v.parent = null;
            children.Clear();
            foreach (View v in views) AddView(v);
        }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (View c in children)
            {
                View v = c.FindViewById(id);
                if (v != null) return v;
            }
            return null;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum Orientation
    {
        Horizontal,
        Vertical,
    }

    public enum ToastLength
    {
        Short,
        Long,
    }

    public class Toast
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void Show()
        {
            Host.say("toast: " + text);
        }
    }

    public class TextView : View
    {
        internal Color? color;

        public TextView(Context context) : base(context)
        {
            Text = "";
        }

        public string Text { get; set; }
        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }

        public class EditorActionEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }

        public event EventHandler<EditorActionEventArgs> EditorAction;

        internal void perform_editor_action()
        {
            var h = EditorAction;
            if (h != null) h(this, new EditorActionEventArgs { Handled = true });
        }

        public void SetTextColor(Color color)
        {
            this.color = color;
        }

        public void SetWidth(int pixels)
        {
        }

        public void SetMinWidth(int pixels)
        {
        }

        public void SetMaxWidth(int pixels)
        {
        }

        public void SetSingleLine()
        {
        }

        public void SetSingleLine(bool singleLine)
        {
        }

        public void SetCursorVisible(bool visible)
        {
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

    public class ImageView : View
    {
        internal Bitmap bitmap;

        public ImageView(Context context) : base(context)
        {
        }

        public enum ScaleType
        {
            FitXy,
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }

        public void SetImageBitmap(Bitmap bm)
        {
            bitmap = bm;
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

        public Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height)
            {
                Gravity = gravity;
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }

        public void ScrollTo(int x, int y)
        {
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged()
        {
        }
    }

    /// <summary>Each row is the layout, a TextView, holding the item's text.</summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        Context context;
        int resource;
        IList<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            resource = textViewResourceId;
            this.objects = objects;
        }

        public override int Count { get { return objects.Count; } }

        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var v = (TextView)(convertView ?? Host.inflate(context, resource));
            v.Text = objects[position].ToString();
            return v;
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }
    }

    /// <summary>Rows come from the adapter, between the header and footer views.</summary>
    public class ListView : AdapterView
    {
        internal List<View> headers = new List<View>(), footers = new List<View>();

        public ListView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter { get; set; }
        public bool TextFilterEnabled { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public void AddHeaderView(View v)
        {
            headers.Add(v);
        }

        public void AddFooterView(View v)
        {
            footers.Add(v);
        }

        internal void perform_item_click(int position)
        {
            var h = ItemClick;
            if (h != null) h(this, new ItemClickEventArgs(this, null, position, position));
        }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// Each tab runs an activity of the owning TabActivity; the current one's view fills the
    /// tab content frame.
    /// </summary>
    public class TabHost : FrameLayout
    {
        internal Activity owner;
        List<TabSpec> specs = new List<TabSpec>();
        int current = -1;

        public TabHost(Context context) : base(context)
        {
        }

        public class TabSpec
        {
            internal string tag, label;
            internal Intent content;
            internal Activity activity;

            public TabSpec SetIndicator(string label, Android.Graphics.Drawables.Drawable icon)
            {
                this.label = label;
                return this;
            }

            public TabSpec SetContent(Intent intent)
            {
                content = intent;
                return this;
            }
        }

        public TabWidget TabWidget { get { return (TabWidget)FindViewById(Android.Resource.Id.Tabs); } }

        public TabSpec NewTabSpec(string tag)
        {
            return new TabSpec { tag = tag };
        }

        public void AddTab(TabSpec spec)
        {
            var indicator = new LinearLayout(Context);
            indicator.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = spec.label });
            TabWidget.AddView(indicator);
            specs.Add(spec);
            if (current < 0) CurrentTab = 0;
        }

        public int CurrentTab
        {
            get { return current; }
            set
            {
                if (value == current) return;
                Activity old = current < 0 ? null : specs[current].activity;
                current = value;
                TabSpec spec = specs[value];
                if (spec.activity == null)
                    spec.activity = Host.create(spec.content, owner, this);
                if (old != null) old.move_to(Math.Min(owner.state, 2));
                follow();
                show_current();
            }
        }

        internal Activity current_activity { get { return current < 0 ? null : specs[current].activity; } }

        /// <summary>The tab activities follow the owner: the current one all the way.</summary>
        internal void follow()
        {
            foreach (TabSpec s in specs)
                if (s.activity != null)
                    s.activity.move_to(s.activity == current_activity ? owner.state : Math.Min(owner.state, 2));
        }

        internal void show_current()
        {
            var frame = (ViewGroup)FindViewById(Android.Resource.Id.TabContent);
            Activity a = current_activity;
            if (a != null && a.content != null) frame.set_children(a.content);
        }
    }
}
