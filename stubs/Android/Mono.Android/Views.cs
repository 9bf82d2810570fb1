// Stand-in for Mono.Android: Android.Views and Android.Views.Animations. A view holds its id,
// visibility, tag, background, children and handlers; the device inflates and taps them.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.Animations;
using Device;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Center = 17 }

    public enum WindowFeatures { NoTitle = 1 }

    public class View : Java.Lang.Object
    {
        EventHandler click;
        bool? clickable;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public string ContentDescription { get; set; }
        public Drawable Background { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewGroup Parent { get; internal set; }
        public bool HasFocus { get; private set; }
        public bool Clickable { get => clickable ?? (click != null || ClickableByDefault); set => clickable = value; }
        internal virtual bool ClickableByDefault => false;
        internal Animation Animation;

        public event EventHandler Click { add { click += value; clickable = true; } remove { click -= value; } }
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        /// <summary>
        /// Padding is ignored here, while Android stores it on the view and uses it in layout.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void StartAnimation(Animation animation) => Animation = animation;

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        public virtual bool PerformClick()
        {
            click?.Invoke(this, EventArgs.Empty);
            return click != null;
        }

        internal void SetFocus(bool hasFocus)
        {
            if (HasFocus == hasFocus) return;
            HasFocus = hasFocus;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;

        public void AddView(View child)
        {
            // Android raises IllegalStateException (Java.Lang.IllegalStateException in Xamarin) in
            // this case; this stub throws InvalidOperationException instead.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent.");
            child.Parent = this;
            Children.Add(child);
        }

        public void RemoveAllViews()
        {
            foreach (var c in Children) c.Parent = null;
            Children.Clear();
        }

        internal override View Find(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children.ToArray())
            {
                var v = c.Find(id);
                if (v != null) return v;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        /// <summary>
        /// Only width and height are copied and 1 is returned every time, whereas Android copies
        /// every field and returns a mask of the fields that changed.
        /// </summary>
        public int CopyFrom(WindowManagerLayoutParams o) { Width = o.Width; Height = o.Height; return 1; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = Phone.ScreenWidth;
            outMetrics.HeightPixels = Phone.ScreenHeight;
            // Density is fixed at 3 here, unlike Android, which reports the screen's real density.
            outMetrics.Density = 3f;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    sealed class DefaultWindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => new Display();
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Inflater.Inflate(context, resource);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        internal int ResourceId;
    }

    public static class AnimationUtils
    {
        /// <summary>
        /// No animation resource is read, so an unknown id does not fail as Android's
        /// Resources.NotFoundException would; StartAnimation only stores the result.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new Animation { ResourceId = id };
    }
}
