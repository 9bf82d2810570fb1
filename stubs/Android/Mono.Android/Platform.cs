// Stand-in for Mono.Android: Android.OS, Runtime, Util, Net, Database, Provider, Text, Locations,
// Android.Manifest and Android.Resource, as far as the app uses them.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Device;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { N = 24, P = 28 }

    /// <summary>
    /// These are fixed answers: every run reports the same maker and model and Android 9 at API
    /// level 28, whatever the host.
    /// </summary>
    public static class Build
    {
        public static string Manufacturer => "Device";
        public static string Model => "Phone";
        public static class VERSION
        {
            public static string Release => "9";
            public static string Sdk => "28";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.DataDir);
    }

    public sealed class StatFs : Java.Lang.Object
    {
        public StatFs(string path)
        {
            var full = Path.GetFullPath(path);
            var drive = DriveInfo.GetDrives().Where(d => d.IsReady && full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(d => d.RootDirectory.FullName.Length).FirstOrDefault();
            // Free space comes from the host drive whose root is the longest prefix of the full
            // path, in 4096-byte blocks, and with no such drive it reports 0 instead of throwing
            // as Android does for an invalid path.
            AvailableBlocksLong = (drive?.AvailableFreeSpace ?? 0) / BlockSizeLong;
        }
        public long BlockSizeLong => 4096;
        public long AvailableBlocksLong { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Sp = 2 }

    public static class Log
    {
        public static int Info(string tag, string msg) { Phone.WriteLog("I/" + tag + ": " + msg); return 0; }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Density is fixed at 3 and the pixel sizes come from the device's screen, not from a real
        /// display.
        /// </summary>
        public float Density { get; set; } = 3f;
        public int WidthPixels { get; set; } = Phone.ScreenWidth;
        public int HeightPixels { get; set; } = Phone.ScreenHeight;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Every connectivity check reports a connected network.
        /// </summary>
        public bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
                public static Android.Net.Uri InternalContentUri => Android.Net.Uri.Parse("content://media/internal/images/media");
            }
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public interface IEditable : Java.Lang.ICharSequence { }

    public static class Html
    {
        sealed class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;
            public Spanned(string text) { this.text = text; }
            public override string ToString() => text;
        }

        static readonly Regex Token = new Regex(@"<!--.*?-->|<(/?)([a-zA-Z][a-zA-Z0-9]*)[^>]*>|[^<]+|<", RegexOptions.Singleline);
        static readonly string[] Blocks = { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "ul", "ol", "li", "blockquote" };

        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>
        /// The flags are ignored and the result is plain text: line breaks and block tags become
        /// newlines, script and style bodies are dropped, and entities are decoded, while Android
        /// keeps styling as spans.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var sb = new StringBuilder();
            bool skip = false;
            foreach (Match m in Token.Matches(source ?? ""))
            {
                var tag = m.Groups[2].Value.ToLowerInvariant();
                if (tag == "script" || tag == "style") { skip = m.Groups[1].Value == ""; continue; }
                if (skip) continue;
                if (tag == "br") sb.Append('\n');
                else if (Array.IndexOf(Blocks, tag) >= 0)
                {
                    if (sb.Length == 0) continue;
                    int nl = 0;
                    while (nl < 2 && nl < sb.Length && sb[sb.Length - 1 - nl] == '\n') nl++;
                    sb.Append('\n', 2 - nl);
                }
                else if (tag == "" && !m.Value.StartsWith("<!--"))
                {
                    var text = Regex.Replace(m.Value, @"[ \t\r\n\f]+", " ");
                    if (text.StartsWith(" ") && (sb.Length == 0 || sb[sb.Length - 1] == ' ' || sb[sb.Length - 1] == '\n')) text = text.Substring(1);
                    sb.Append(WebUtility.HtmlDecode(text));
                }
            }
            return new Spanned(sb.ToString());
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        /// <summary>
        /// The provider name is ignored, and every provider reports the device's single GPS switch.
        /// </summary>
        public bool IsProviderEnabled(string provider) => Phone.GpsOn;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Animation
        {
            public const int FadeIn = 17432576;
            public const int FadeOut = 17432577;
        }
        public static class Attribute
        {
            public const int StateChecked = 16842912;
        }
    }
}
