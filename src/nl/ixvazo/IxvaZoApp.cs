/*
 * Android creates this application object before any activity. Its OnCreate builds the three
 * sans-serif typefaces once, into static properties that the screens share.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Runtime;

namespace nl.ixvazo
{
    /// <summary>
    /// The application: holds the typefaces the screens use.
    /// </summary>
    [Application]
    public class IxvaZoApp : Application
    {
        public static Typeface Regular { get; private set; }
        public static Typeface Medium { get; private set; }
        public static Typeface Bold { get; private set; }

        /// <summary>
        /// The Xamarin runtime calls this handle constructor to create the Java-backed application
        /// object.
        /// </summary>
        public IxvaZoApp(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Regular = Typeface.Create("sans-serif", TypefaceStyle.Normal);
            Medium = Typeface.Create("sans-serif-medium", TypefaceStyle.Normal);
            Bold = Typeface.Create("sans-serif", TypefaceStyle.Bold);
        }
    }
}
