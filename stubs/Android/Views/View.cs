// Stand-in for Android.Views: views as plain objects (id, text, visibility, children, events),
// menus, keys and the window's display. Nothing is drawn; OnDraw runs on a recording Canvas.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Start = 8388611
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16
    }

    public enum ImportantForAccessibility
    {
        Auto = 0,
        No = 2
    }

    public enum Keycode
    {
        Enter = 66
    }

    public class KeyEvent : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public string ContentDescription { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public float Alpha { get; set; } = 1;
        public int ScrollY { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingRight { get; private set; }
        public Color BackgroundColor { get; private set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        /// <summary>The layout attributes it was inflated with (MvxBind, MvxItemTemplate, …) by local name.</summary>
        public Dictionary<string, string> LayoutAttributes { get; } = new Dictionary<string, string>();
        /// <summary>The texts that OnDraw drew at its last Invalidate.</summary>
        public IList<string> DrawnText { get; private set; } = new List<string>();

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public virtual bool PerformClick()
        {
            // A disabled view ignores the click here; Android's PerformClick calls the listener
            // whether or not the view is enabled, since only its touch handling checks that.
            if (Click == null || !Enabled)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool RequestFocus()
        {
            // Focus is granted and reported whatever Focusable says, and no other view loses it;
            // Android gives focus only to a focusable view and notifies the view that loses it.
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            // Top and bottom padding are dropped here.
            PaddingLeft = left;
            PaddingRight = right;
        }

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        /// <summary>Runs the action on the main loop, after what is queued there now (such as the layout pass).</summary>
        public bool Post(Action action)
        {
            Android.App.AndroidHost.Post(action);
            return true;
        }

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public virtual View FindViewById(int id) => Id == id ? this : null;

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>This view and every view below it.</summary>
        public IEnumerable<View> Descendants()
        {
            yield return this;
            if (this is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    foreach (var view in child.Descendants())
                        yield return view;
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public void Invalidate()
        {
            // OnDraw runs at once here, not on a later frame as Android schedules it.
            var canvas = new Canvas();
            OnDraw(canvas);
            DrawnText = canvas.DrawnText;
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; private set; }
        }
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;

        public ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        /// <summary>Jumps to the end value: nothing is animated.</summary>
        public ViewPropertyAnimator Alpha(float value)
        {
            _view.Alpha = value;
            return this;
        }

        public ViewPropertyAnimator SetDuration(long duration) => this;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public List<View> Children { get; } = new List<View>();

        public virtual void AddView(View child)
        {
            // A child that has a parent is moved here; Android throws instead, asking that the
            // child first be removed from its parent.
            child.Parent?.RemoveView(child);
            child.Parent = this;
            Children.Add(child);
        }

        public void RemoveView(View child)
        {
            if (Children.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in Children.ToList())
                RemoveView(child);
        }

        public override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in Children.ToList())
            {
                var found = child.FindViewById(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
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
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; set; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
        IMenuItem Add(int id, string title);
    }

    /// <summary>Java's Menu constants class; also the stand-in's options menu.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<IMenuItem> _items = new List<IMenuItem>();

        public int Size() => _items.Count;
        public IMenuItem GetItem(int index) => _items[index];
        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);

        public IMenuItem Add(int id, string title)
        {
            var item = new MenuItem(id) { Title = title };
            _items.Add(item);
            return item;
        }

        private class MenuItem : IMenuItem
        {
            public MenuItem(int id)
            {
                ItemId = id;
            }

            public int ItemId { get; private set; }
            public string Title { get; set; }
            public bool IsVisible { get; private set; } = true;

            public IMenuItem SetVisible(bool visible)
            {
                IsVisible = visible;
                return this;
            }
        }
    }

    /// <summary>Reads a menu resource's items (id and title).</summary>
    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu)
        {
            // Only each top-level item's id and title are read; Android's inflater also applies
            // the items' other attributes and reads items inside groups and submenus.
            foreach (var item in ResourceMap.Xml(menuRes).Root.Elements("item"))
                menu.Add(ResourceMap.IdOf(LayoutInflater.Attr(item, "id")), LayoutInflater.Attr(item, "title"));
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>A 1080x1920 screen.</summary>
    public class Display : Java.Lang.Object
    {
        public void GetSize(Point size)
        {
            size.X = 1080;
            size.Y = 1920;
        }
    }
}
