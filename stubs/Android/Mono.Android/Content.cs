// Stand-in for Mono.Android: Android.Content, Android.Content.PM and Android.Content.Res, plain;
// the answers (preferences, package info, resources) come from the device.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Net;
using Device;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, Append = 32768 }

    [Flags]
    public enum ActivityFlags { ExcludeFromRecents = 0x00800000, ClearTop = 0x04000000, NewTask = 0x10000000, NoHistory = 0x40000000 }

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";

        public string PackageName => Phone.Res.Package;
        public PackageManager PackageManager => new PackageManager();
        public Resources Resources => Resources.Instance;
        public ContentResolver ContentResolver => new ContentResolver();

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Prefs.Get(name);

        public Java.Lang.Object GetSystemService(string name)
        {
            if (name == LocationService) return new LocationManager();
            if (name == ConnectivityService) return new ConnectivityManager();
            // Only the location and connectivity names give a service here and any other gives
            // null, while Android answers for each of its known service names.
            return null;
        }

        public virtual void StartActivity(Intent intent) => Phone.Start(intent, this as Activity, -1);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal readonly List<string> Categories = new List<string>();
        internal System.Type Component;
        internal string MimeType;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, System.Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }

        public Intent SetClass(Context packageContext, System.Type type) { Component = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { MimeType = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, double value) { Extras[name] = value; return this; }

        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public double GetDoubleExtra(string name, double defaultValue) => Extras.TryGetValue(name, out var v) && v is double d ? d : defaultValue;
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

        /// <summary>
        /// This is never null here: an intent without a class resolves to a made-up other.app
        /// component named by its action, while Android returns null when no activity handles the
        /// intent.
        /// </summary>
        public ComponentName ResolveActivity(PackageManager pm) =>
            new ComponentName(Component == null ? "other.app" : Phone.Res.Package, Component?.FullName ?? Action);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
        void Apply();
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ContentValues : Java.Lang.Object { }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Both calls always give null and touch no data here, while on Android the provider
        /// answers with a cursor or the new row's address.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => null;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public int VersionCode { get; set; }
        public string VersionName { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known here, and any other name throws, even one
            // Android would find installed.
            if (packageName != Phone.Res.Package) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionCode = Phone.Res.VersionCode, VersionName = Phone.Res.VersionName };
        }

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Phone.Res.Package) throw new NameNotFoundException(packageName);
            return new ApplicationInfo { PackageName = packageName };
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
        public int[][] States { get; }
        public int[] Colors { get; }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class Theme : Java.Lang.Object { }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string[] GetStringArray(int id) => Phone.Res.StringArray(id);

        /// <summary>
        /// defPackage is not passed on, so the lookup ignores the package.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => Phone.Res.Identifier(name, defType);

        public Drawable GetDrawable(int id, Theme theme) => new Drawable { Name = Phone.Res.FileName("Drawable", id) };
    }
}
