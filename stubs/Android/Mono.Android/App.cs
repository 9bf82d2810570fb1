// Stand-in for Mono.Android: Android.App. Activities and the application are plain classes whose
// lifecycle methods the device calls; dialogs remember their title, message, view, items and buttons.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Device;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal View Content;
        internal View Focused;
        internal bool Started, Resumed, Attached;

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public Color TitleColor { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; internal set; }
        public string LocalClassName => GetType().Name;
        public IWindowManager WindowManager { get; } = new DefaultWindowManager();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnAttachedToWindow() { }
        public virtual void OnLowMemory() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        /// <summary>
        /// This always returns true, even after SetContentView, whereas on Android the feature must
        /// be requested before content is added or the call throws.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void SetContentView(int layoutResID) => Content = Inflater.Inflate(this, layoutResID);

        public View FindViewById(int id) => Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Phone.Looper.RunOrPost(action);

        public override void StartActivity(Intent intent) => Phone.Start(intent, this, -1);
        public void StartActivity(Type type) => Phone.Start(new Intent(this, type), this, -1);
        public void StartActivityForResult(Type activityType, int requestCode) => Phone.Start(new Intent(this, activityType), this, requestCode);

        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public void Finish() => Phone.Finish(this);

        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Activity Owner;
        internal bool Cancelable = true;

        public Dialog(Context context) { Owner = context as Activity ?? Phone.Top; }

        public bool IsShowing { get; private set; }
        public Window Window { get; } = new Window();

        public void Show()
        {
            if (IsShowing || Owner == null) return;
            IsShowing = true;
            lock (Owner.Dialogs) Owner.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (Owner.Dialogs) Owner.Dialogs.Remove(this);
        }

        /// <summary>
        /// Cancel is only Dismiss here, with no cancel callback, while Android notifies the
        /// dialog's cancel listener before dismissing.
        /// </summary>
        public void Cancel() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        internal string Title, Message;
        internal View View;
        internal string[] Items;
        internal int CheckedItem = -1;
        internal IDialogInterfaceOnClickListener ItemListener;
        internal readonly string[] ButtonText = new string[2];
        internal readonly Action<IDialogInterface, int>[] ButtonHandler = new Action<IDialogInterface, int>[2];

        AlertDialog(Context context) : base(context) { }

        internal void Press(int which)
        {
            int i = -1 - which;
            if (ButtonText[i] == null) throw new Refused("the dialog has no " + (i == 0 ? "positive" : "negative") + " button");
            Dismiss();
            ButtonHandler[i]?.Invoke(this, which);
        }

        internal void Choose(int item)
        {
            if (Items == null || item < 0 || item >= Items.Length) throw new Refused("the dialog has no item " + item);
            CheckedItem = item;
            ItemListener?.OnClick(this, item);
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;

            public Builder(Context context) { d = new AlertDialog(context); }

            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetView(View view) { d.View = view; return this; }
            public Builder SetCancelable(bool cancelable) { d.Cancelable = cancelable; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(0, text, handler == null ? null : (s, w) => handler(s, new DialogClickEventArgs(w)));
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(0, text, listener == null ? null : listener.OnClick);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(1, text, handler == null ? null : (s, w) => handler(s, new DialogClickEventArgs(w)));
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Button(1, text, listener == null ? null : listener.OnClick);

            Builder Button(int i, string text, Action<IDialogInterface, int> handler)
            {
                // A null label becomes an empty one and still counts as a button that Press
                // accepts, whereas Android hides a button whose label is empty.
                d.ButtonText[i] = text ?? "";
                d.ButtonHandler[i] = handler;
                return this;
            }

            public Builder SetSingleChoiceItems(Java.Lang.ICharSequence[] items, int checkedItem, IDialogInterfaceOnClickListener listener)
            {
                d.Items = Array.ConvertAll(items, s => s?.ToString() ?? "");
                d.CheckedItem = checkedItem;
                d.ItemListener = listener;
                return this;
            }

            /// <summary>
            /// Create hands back the one dialog this builder fills in, so later Set calls still
            /// change it and a second Create gives the same dialog, while Android builds a new
            /// dialog on each call.
            /// </summary>
            public AlertDialog Create() => d;

            public AlertDialog Show()
            {
                d.Show();
                return d;
            }
        }
    }
}
