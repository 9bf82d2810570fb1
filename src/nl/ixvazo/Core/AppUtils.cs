/*
 * Static helpers for an Android app. They read package version data, request runtime permissions
 * and check GPS, build alert dialogs and gradient drawables, scale, round and encode bitmaps, turn
 * HTML into text, and start share, route and settings intents. Settings are stored as strings in
 * one shared-preferences file through SetInstelling and GetInstelling, which other methods here
 * also use: GenerateAlert reads the selected map type, LastUpdateTime reads the last update stamp,
 * and StartedFromOhterApp writes the GPS flag before it opens the map activity. Log writes to the
 * device log, and Log with post set also hands the text to LogFreed, which sends it over HTTP on a
 * background thread.
 */
using System;
using System.Net;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;
using Java.Util;
using Xamarin.Essentials;
using IxvaZo.Core;
using Color = Android.Graphics.Color;
using Rect = Android.Graphics.Rect;
using String = System.String;
using Exception = System.Exception;
using Uri = Android.Net.Uri;
using Activity = Android.App.Activity;
using Android.Support.V4.Content;
using Microsoft.AppCenter.Analytics;
using Android.Locations;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Path = System.IO.Path;
using Environment = Android.OS.Environment;
using System.Diagnostics;
using IxvaZo;

namespace nl.ixvazo.Core
{
    public static class AppUtils
	{
		/// <param name="context"></param>
		/// <returns>android:versionCode="1234567"</returns>
		public static string GetBuildNumber (Context context) {
			// This text is returned unchanged only when the package lookup throws
			// NameNotFoundException; any other exception reaches the caller.
			string buildVersion = "not available";
			try {
				// Flags 0 asks for no extra package details; the integer VersionCode is turned
				// into its decimal text.
				buildVersion = context.PackageManager.GetPackageInfo (context.PackageName, 0).VersionCode.ToString ();
			} catch (PackageManager.NameNotFoundException) {
				// keep default value on error
			}

			return buildVersion;
		}

		/// <param name="context"></param>
		/// <returns>android:versionName="1.2.3.4-preview8 YYYY-MM-DDThh:mm:ss"</returns>
		public static string GetVersionNumber (Context context) {
			// Same lookup as GetBuildNumber, but VersionName is returned as it is, with no
			// formatting.
			string versionNumber = "not available";
			try {
				versionNumber = context.PackageManager.GetPackageInfo (context.PackageName, 0).VersionName;
			} catch (PackageManager.NameNotFoundException) {
				// keep default value on error
			}

			return versionNumber;
		}

        /// <summary>
        /// Checks the combined status of the permissions listed in MyPermissions and asks the user
        /// only when that status is not Granted. The result is whatever the request returns, so
        /// callers must still test it for Granted.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermissions (ActivityBase activity)
        {
            var status = await Permissions.CheckStatusAsync<MyPermissions>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<MyPermissions>();
            return status;
        }

		/// <summary>
		/// Only the GPS provider is tested, not network location. When GPS is off the activity
		/// shows the location alert and passes OpenGpsSettings as its positive action, so that
		/// button opens the system location settings.
		/// </summary>
		public static void CheckGpsEnabled(ActivityBase activity)
		{
			LocationManager locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
			if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
				activity.ShowAlert(DialogType.LOCATIONPERMISSION, "", () => OpenGpsSettings(), null, null);
		}

		public static void OpenGpsSettings()
		{
			Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
			// NewTask is needed because the intent is started from the application context, which
			// has no task of its own.
			intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
			try
			{
				Application.Context.StartActivity(intent);
			}
			catch (ActivityNotFoundException ex) // just in case the app cant be found (which seems weird, but better be save)
			{
				// DO NOTHING
			}
		}

		/// <summary>
		/// Opens the system app-details screen for this package, where the user can change
		/// permissions by hand. The package: URI picks the app.
		/// </summary>
		public static void ShowSettings(Context context)
		{
			Intent intent = new Intent();
			intent.SetAction(global::Android.Provider.Settings.ActionApplicationDetailsSettings);
			intent.AddCategory(global::Android.Content.Intent.CategoryDefault);
			intent.SetData(global::Android.Net.Uri.Parse("package:" + context.PackageName));
			// NewTask lets any context start the screen, and NoHistory and ExcludeFromRecents keep
			// it out of the back stack and the recents list.
			intent.AddFlags(ActivityFlags.NewTask);
			intent.AddFlags(ActivityFlags.NoHistory);
			intent.AddFlags(ActivityFlags.ExcludeFromRecents);
			context.StartActivity(intent);
		}

		/// <summary>
		/// Callbacks are invoked without null checks: LOCATIONPERMISSION, DIALOG_FOUTMELDING and
		/// DIALOG_MAPSOORT need positive, and VERWIJDER_FISHBADGE_DIALOG_ID and
		/// CLEAR_FISHBADGES_KLEINEVISPAS_DIALOG_ID need both positive and negative.
		/// </summary>
		public static AlertDialog GenerateAlert(Context context, DialogType type, string message = "", Action positive = null, Action negative = null, IDialogInterfaceOnClickListener option = null)
		{
			var alertBuilder = new AlertDialog.Builder(context);

			// A type with no case here yields an empty dialog with no title, message or buttons.
			switch (type)
			{
				case DialogType.LOCATIONPERMISSION:
					alertBuilder.SetTitle("PermissionLocation_Alert_Title".Translate("Locatiebepaling"));
					alertBuilder.SetMessage("PermissionLocation_Alert_Body".Translate("Om deze app goed te kunnen gebruiken moet locatie aangezet worden bij de instellingen."));
					alertBuilder.SetPositiveButton("Common_Settings".Translate("Instellingen"), delegate
					{
						positive();
					});
					// Cancel only dismisses the dialog; negative is not called for this type.
					alertBuilder.SetNegativeButton("Common_Cancel".Translate("Annuleren"), delegate {
					});
					break;
				case DialogType.DIALOG_FOUTMELDING:
					alertBuilder.SetTitle("Splash_Alert_Title".Translate("Fout bij installatie"));
					alertBuilder.SetMessage(message);
					alertBuilder.SetPositiveButton("Common_Ok".Translate("Ok"), delegate
					{
						positive();
					});
					break;
				case DialogType.DIALOG_MAPSOORT:
					alertBuilder.SetTitle("Map_Type".Translate("Type kaart"));
					var items = new ICharSequence[] { new Java.Lang.String("Map_Traffic".Translate("Verkeer")), new Java.Lang.String("Map_Satelite".Translate("Sateliet")) };
					// The checked row comes from the stored mapsoort setting, default 0, and
					// matches items by position: 0 is the first entry and 1 the second.
					// Convert.ToInt32 throws FormatException if the stored text is not a number.
					// Taps on rows go to option, so the caller must track the choice; positive
					// runs only on the select button.
					alertBuilder.SetSingleChoiceItems(items, Convert.ToInt32(AppUtils.GetInstelling(context, "mapsoort", "0")), option);
					alertBuilder.SetPositiveButton("Common_Select".Translate("Selecteren"), delegate
					{
						positive();
					});
					break;
				case DialogType.VERWIJDER_FISHBADGE_DIALOG_ID:
					alertBuilder.SetTitle("FishBadges_Alert_Delete_Title".Translate("Verwijderen"));
					alertBuilder.SetMessage("FishBadges_Alert_Delete_Body".Translate("Weet u zeker dat u deze VISpas wilt verwijderen!"));
					alertBuilder.SetPositiveButton("Common_Delete".Translate("Verwijderen"), delegate
					{
						positive();
					});
					alertBuilder.SetNegativeButton("Common_Cancel".Translate("Annuleren"), delegate
					{
						negative();
					});
					break;
				case DialogType.CLEAR_FISHBADGES_KLEINEVISPAS_DIALOG_ID:
					alertBuilder.SetTitle("FishBadges_Alert_ClearAll_Title".Translate("Kleine VISpas"));
					alertBuilder.SetMessage("FishBadges_Alert_ClearAll_Body".Translate("Met een kleine VISpas horen geen VISpasnummers. Wilt u alle ingevoerde VISpasnummers verwijderen?"));
					alertBuilder.SetPositiveButton("Common_Yes".Translate("Ja"), delegate
					{
						positive();
					});
					alertBuilder.SetNegativeButton("Common_No".Translate("Nee"), delegate
					{
						negative();
					});
					break;
			}
			// Create builds the dialog but does not show it; the caller must call Show.
			return alertBuilder.Create();
		}
		
		public static string GetDeviceInfo()
		{
			// Gives the manufacturer in upper case, the model, and then the Android release and
			// SDK level in parentheses. Session uses it as the prefix of every analytics event.
			return Build.Manufacturer.ToUpper() + " " + Build.Model + "(Android " + Build.VERSION.Release + " " + Build.VERSION.SdkInt + ")";
		}
		
		public static void Track(Android.App.Activity activity, string screenName)
		{
		}
		
		/// <summary>
		/// Picks the gradient colours that CreateButton uses.
		/// </summary>
		public enum CustomButtonType
		{
			Orange,
			Default
		}

		/// <summary>
		/// Builds a vertical two-colour gradient with a 1 px border in the bottom colour and 10 px
		/// rounded corners. The starting colours match Default, so only Orange changes them.
		/// </summary>
		public static GradientDrawable CreateButton(CustomButtonType type = CustomButtonType.Default)
        {
            GradientDrawable background = new GradientDrawable();
			var colorTop = Color.ParseColor("#295da1");
			var colorBottom = Color.ParseColor("#103373");
			switch(type)
			{
				case CustomButtonType.Orange :
					colorTop = Color.ParseColor("#f07220");
					colorBottom = Color.ParseColor("#d30124");
					break;
				case CustomButtonType.Default :
					colorTop = Color.ParseColor("#295da1");
					colorBottom = Color.ParseColor("#103373");
					break;
			}
			// The order matters: with TopBottom the first colour is drawn at the top and the
			// second at the bottom.
			int[] colors = new int[] { colorTop, colorBottom } ;
            background.SetOrientation(GradientDrawable.Orientation.TopBottom); // make it top to bottom instead of left to righ
            background.SetColors (colors);
            background.SetStroke (1, colorBottom);
            background.SetCornerRadius (10);

            return background;
        }
		
		public static GradientDrawable CreateHeader()
        {
            GradientDrawable background = new GradientDrawable();
            background.SetColor(Color.ParseColor("#50000000"));
            // The radii are four x/y pairs for the top-left, top-right, bottom-right and
            // bottom-left corners, so only the top two corners are rounded, by 10 px.
            float[] radii = {10, 10, 10, 10, 0, 0, 0, 0};
			background.SetCornerRadii(radii);
            return background;
        }
		/// <summary>
		/// The fill is the parsed colour, with its alpha set to 200 of 255 when alpha is true so
		/// that it is partly see-through. The optional 1 px stroke uses the colour as written in
		/// the string.
		/// </summary>
		public static GradientDrawable CreateRoundedBackground(float radius = 10f, string color = "#000000", bool alpha = true, bool stroke = true)
        {
            GradientDrawable background = new GradientDrawable();
			var _alpha = Color.ParseColor(color);
			// Color is a struct, so setting A changes only this local copy; the stroke below
			// parses the string again and keeps the original alpha.
			if(alpha)
				_alpha.A = 200;
            background.SetCornerRadius(  radius );
            background.SetColor(_alpha);
			if(stroke)
				background.SetStroke (1, Color.ParseColor(color) );
            return background;
        }


        /// <summary>
        /// Reacts only when the launching intent carries external=true and the activity is not the
        /// map itself, which draws the external location. GPS mode is turned on and the typed
        /// location cleared, so the map opens on the passed coordinates; missing lat or lon fall
        /// back to the defaults.
        /// </summary>
        public static void StartedFromOhterApp(Android.App.Activity activity)
        {
            // Any exception, for example from StartActivity, is only logged, so the calling
            // activity carries on.
            try
            {
                bool external = activity.Intent.GetBooleanExtra("external", false);
                if (external && !(activity is ActivityKaart))
                {
                    double lon = activity.Intent.GetDoubleExtra("lon", 5.29524);
                    double lat = activity.Intent.GetDoubleExtra("lat", 52.18958);
                    // Settings are strings, so the flag is stored as the text True.
                    AppUtils.SetInstelling(activity, "chkGPS", true.ToString() );
                    AppUtils.SetInstelling(activity, "txtLocatie", "");

                    Intent intent = new Intent();
                    intent.SetClass(activity, typeof(ActivityKaart));
                    intent.PutExtra("lat", lat);
                    intent.PutExtra("lon", lon);
                    activity.StartActivity(intent);
                }
            }
            catch( System.Exception ex)
            {
                Log("We konden geen activitie starten. Error: " + ex);
            }
        }
		
		public static void TimeExecution(Action action, string message)
		{
	        action();
		}
		
		public static void ExecutionMessage(Stopwatch watch, string message, long previousmemory = 0)
		{
		}
		
		/// <summary>
		/// This method checks whether Google Play service is installed in this device or not
		/// </summary>
		/// <param name="a">Android app (Application.Context)</param>
		/// <returns><c>true</c> if app is installed, otherwise <c>false</c>.</returns>
		public static bool IsGooglePlayServiceInstalled(Android.App.Activity a)
		{
			// Only the presence of the package is tested; GetApplicationInfo throws
			// NameNotFoundException when it is absent. Its version is not checked.
			try
			{
			    a.PackageManager.GetApplicationInfo("com.google.android.gms", 0);
			    return true;
			}
			catch (PackageManager.NameNotFoundException)
			{
			    return false;
			}
		}
		
		public static Bitmap DecodeFile(string path, int REQUIRED_SIZE)
		{
			try
			{
				Bitmap bitmap;
				
				//Decode image size
				Android.Graphics.BitmapFactory.Options o = new Android.Graphics.BitmapFactory.Options();
				// First pass reads only the dimensions, without allocating pixels; a second stream
				// is needed for the real decode. Both streams are closed on return.
				o.InJustDecodeBounds = true;
				using System.IO.FileStream stream1 = System.IO.File.OpenRead( path);
			    BitmapFactory.DecodeStream(stream1, null, o);
			
			    //Find the correct scale value. It should be the power of 2.
			    int width_tmp = o.OutWidth, height_tmp = o.OutHeight;
			    int scale = 1;
			    // Halves both sides while both halves stay at or above REQUIRED_SIZE, so neither
			    // decoded side falls below REQUIRED_SIZE unless the source already does. Example
			    // with 1000x800 and REQUIRED_SIZE 150: the first pass gives 500x400 and scale 2,
			    // the second 250x200 and scale 4, then 125 is below 150, so the loop stops at
			    // scale 4.
			    while(true)
			    {
			        // If the bounds could not be read, the sizes are -1, the halves are 0, and for
			        // any positive REQUIRED_SIZE the loop stops at once with scale 1.
			        if ((width_tmp/2) < REQUIRED_SIZE || (height_tmp/2) < REQUIRED_SIZE)
			            break;
			        width_tmp /= 2;
			        height_tmp /= 2;
			        scale *= 2;
			    }
			
			    //Decode with inSampleSize
			    Android.Graphics.BitmapFactory.Options o2 = new Android.Graphics.BitmapFactory.Options();
			    // InSampleSize makes the decoder skip pixels, so the bitmap is allocated at the
			    // reduced size straight away instead of full size first.
			    o2.InSampleSize = scale;
				using System.IO.FileStream stream2 = System.IO.File.OpenRead(path);
			    bitmap = BitmapFactory.DecodeStream(stream2, null, o2);
					
				return bitmap; 
			}
			catch (System.IO.FileNotFoundException ex) 
			{ 
				// Only a missing file is caught and turned into null; other IO errors reach the
				// caller.
				AppUtils.Log("DecodeFile() : " + ex.Message);
			}
			return null;
		}
		
		/// <summary>
		/// Checks if online.
		/// </summary>
		/// <returns>
		/// True if online, false if offline
		/// </returns>
		public static bool IsOnline() 
		{
		    bool isConnected = false;
		    ConnectivityManager cm = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
		    // With no active network, networkInfo is null and the result stays false.
		    // IsConnectedOrConnecting also counts a connection that is still being set up as
		    // online.
		    NetworkInfo networkInfo = cm.ActiveNetworkInfo;
		    if(networkInfo != null)
		        isConnected = networkInfo.IsConnectedOrConnecting;
		        
			return isConnected;
		}
		
		public static string Bitmap2Base64String(Bitmap bitmap)
		{
		    string result = "";
		    try
		    {
		        using (var stream = new System.IO.MemoryStream())
		        {
		            // PNG is lossless, so the quality argument 0 is ignored, and the whole PNG
		            // byte array is Base64-encoded. Any failure, such as a null bitmap, yields an
		            // empty string.
		            bitmap.Compress (Bitmap.CompressFormat.Png, 0, stream);                 
		            var bytes = stream.ToArray ();
			        result = Convert.ToBase64String (bytes);
		        }
		    }
		    catch (Exception exc)
		    {
		        AppUtils.Log("Bitmap2Base64String() : " + exc.Message);                
		        result = "";
		    }
		
		    return result;
		}
		
		public static int DpToPx(int dp)
		{
		    // Density is the dp-to-pixel factor, and the cast drops the fraction: 10 dp at 1.5
		    // gives 15, but 3 dp at 1.33 gives 3.99, which becomes 3.
		    return (int)(dp * Application.Context.Resources.DisplayMetrics.Density);
		}
		
		/// <summary>
		/// Draws a rounded rectangle as a mask, then draws the source over it with SrcIn, which
		/// keeps source pixels only where the mask is opaque. The corners outside the radius stay
		/// transparent. pixels serves as both the x and the y radius.
		/// </summary>
		public static Bitmap GetRoundedCornerBitmap(Bitmap bitmap, int pixels)
        {
			Bitmap output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas(output);

			var paint = new Paint();
	        var rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
	        var rectF = new RectF(rect);
	        float roundPx = pixels;

	        paint.AntiAlias = true;
	        // Clears the new bitmap to fully transparent, so the area outside the mask has no
	        // colour.
	        canvas.DrawARGB(0, 0, 0, 0);

	        // The mask colour never shows; under SrcIn only its alpha counts.
	        paint.Color = Color.Aqua;
	        canvas.DrawRoundRect(rectF, roundPx, roundPx, paint);

	        paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
	        canvas.DrawBitmap(bitmap, rect, rect, paint);

	        return output;
        }
		
		/// <summary>
	    /// Converts the string containing HTML markup 
	    /// into a plain text string using the current Android 
	    /// build number to ascertain the type of method to use.
	    /// </summary>
	    /// <param name="text">String containing the HTML</param>
	    /// <returns>The text stripped of HTML</returns>
	    public static string TextFromHtml(String text)
	    {
	        if(String.IsNullOrEmpty(text))
	                return "";
	
	        ISpanned result = null;
	
	        // From API 24 the overload needs a mode flag, and ModeLegacy gives the same parsing as
	        // the older one-argument overload.
	        if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
	                result = Html.FromHtml(text, FromHtmlOptions.ModeLegacy);
	        else
	                result = Html.FromHtml(text);
	        
	        // ToString drops the spans and keeps the plain text, with entities such as &amp;
	        // already resolved.
	        return result.ToString();
	    }
		
		/// <summary>
	        /// Method that wraps other methods to return a string
	        /// that is free of HTML markup. Also translates the 
	        /// special characters into their human readable text
	        /// </summary>
	        /// <param name="text">String value containing the HTML</param>
	        /// <returns>Clean text free of HTML</returns>
	        public static string HTMLDecodeSpecialChars(this string text)
	        {
	                // An extension on string that only delegates to TextFromHtml, so null or empty
	                // input returns an empty string.
	                string remAllHTMLTags = TextFromHtml(text);
	                return remAllHTMLTags;
	        }
		
		/// <summary>
	    /// Gets the real filepath from the URI.
	    /// </summary>
	    /// <returns>
	    /// The real file path.
	    /// </returns>
	    /// <param name='act'>
	    /// Act.
	    /// </param>
	    /// <param name='contentUri'>
	    /// Content URI.
	    /// </param>
	    public static string GetRealPathFromURI(Activity act, Uri contentUri) {
	  	 // _data is the MediaStore column that holds a file path. Null is returned when the query
	  	 // gives no cursor or no rows, and the using declaration closes the cursor on both
	  	 // returns.
	  	 string[] proj = new string[] { "_data" };
	     ContentResolver cr = act.ContentResolver;
	     using ICursor cursor = cr.Query(contentUri, proj, null, null, null);
	     if (cursor != null && cursor.Count > 0) {
	         cursor.MoveToFirst();
	         int colIndex = cursor.GetColumnIndex("_data");
	         return cursor.GetString(colIndex);
	     } else {
		         return null;
		     }
		}  
		
		/// <summary>
		/// Acts only when the visibility actually changes, so repeated calls do not replay the
		/// animation. Invisible is applied as Gone, which also frees the layout space; a vs of Gone
		/// matches neither branch and changes nothing.
		/// </summary>
		public static void SetButton(Context a, LinearLayout btn, ViewStates vs) 
		{
			AppUtils.Log("BUTTON " + btn.Id + " " + vs.ToString());
			if (btn.Visibility != vs) 
			{
		        if (vs == ViewStates.Invisible)
		        {
		            btn.StartAnimation(AnimationUtils.LoadAnimation(a, Android.Resource.Animation.FadeOut));
		            btn.Visibility = ViewStates.Gone;
		        }
		        else if (vs == ViewStates.Visible) 
		        {
		            btn.StartAnimation(AnimationUtils.LoadAnimation(a, Android.Resource.Animation.FadeIn));
		            btn.Visibility = ViewStates.Visible;
		        }
			}
		}

		public static void DelenIntent(Activity a, string i)
		{
			Intent sendIntent = new Intent();
			sendIntent.SetAction(Intent.ActionSend);
			string naam = i;
			// Measures the translated template, minus one, to find how much room is left for the
			// name within 140 characters. Example: a 100-character template gives 99; a
			// 50-character name makes 149, more than 140, so the name is cut to its first 140 - 99
			// - 3 = 38 characters plus three dots, 41 in all.
			int numberRemainingChars = "Common_Share_Body".Translate("Ik heb {0} gevonden via de IxvaZo. Bekijk het zelf op de IxvaZo website of download de IxvaZo app!").Length - 1;
			int nameLength = naam.Length;
			if(numberRemainingChars + nameLength >140)
			{
				naam = naam.Substring(0, 140 - numberRemainingChars - 3) + "...";
			}
			sendIntent.SetType("text/plain");
			sendIntent.PutExtra(Intent.ExtraText, string.Format("Common_Share_Body".Translate("Ik heb {0} gevonden via de IxvaZo. Bekijk het zelf op de IxvaZo website of download de IxvaZo app!"), naam) );
			// CreateChooser shows the system app picker with the translated share title instead of
			// jumping to a default app.
			a.StartActivity(Intent.CreateChooser(sendIntent, "Common_Share".Translate("Delen")));
		}
		
		public static Uri GetUri(Activity t)
		{
			// Inserts an empty row into the MediaStore images table, on external storage when it
			// is mounted and otherwise internal, and returns the new row's content URI. The
			// resolver may return null.
			bool externalMounted = Environment.ExternalStorageState.Equals("mounted");
			Uri url = t.ContentResolver.Insert((externalMounted ? MediaStore.Images.Media.ExternalContentUri : MediaStore.Images.Media.InternalContentUri), new ContentValues());
			return url;
		}
	
		
		public static void Log(string text)
		{
			// Writes at info level under the tag LOG.
			Android.Util.Log.Info("LOG", text);
		}

		public static void MemoryLog(string text)
		{
            // GetTotalMemory(true) forces a garbage collection before it measures, so it reports
            // only memory still reachable but pauses the app while collecting.
            Android.Util.Log.Info("@@ MEMORYLOG", text + " => " + System.GC.GetTotalMemory(true).ToString());
		}
		
		/// <summary>
		/// Writes locally first; with post set, the same text is also sent off the device by
		/// LogFreed.
		/// </summary>
		public static void Log(string text, bool post)
		{
			Log(text);
			if(post)
				LogFreed(text);
		}
		
		/// <summary>
		/// Starts from Constants.DatabaseCreateDate and replaces it only when the stored lastupdate
		/// text parses under the invariant culture. An empty or unparsable value keeps the default.
		/// </summary>
		public static DateTime LastUpdateTime()
		{
			string lastUpdateStr = AppUtils.GetInstelling(Application.Context, "lastupdate", "");
            DateTime lastUpdate = Constants.DatabaseCreateDate;
            AppUtils.Log("checkUpdate() 2 " + lastUpdate.ToString());
			if(!string.IsNullOrEmpty( lastUpdateStr ))
			{
				var provider = System.Globalization.CultureInfo.InvariantCulture;
				if (DateTime.TryParse(lastUpdateStr, provider, System.Globalization.DateTimeStyles.None, out var parsed ) )
				{
					lastUpdate = parsed;
					AppUtils.Log("checkUpdate() 3");
					AppUtils.Log("Laatste update tijd: " + lastUpdate);
				}
			}
			return lastUpdate;
		}

		public static void LogFreed(string text)
		{
			// Runs on a background thread so the network call never blocks the caller. Failures
			// are ignored, and the text is URL-encoded into the query string.
			new System.Threading.Thread(new System.Threading.ThreadStart(delegate
			{
				String strModel = Build.Model;
				String manufacturer = Build.Manufacturer;
				String strVersSdk = Build.VERSION.Sdk;
				String strRelease = Build.VERSION.Release;

				string result = "http://logging.example/log_android.aspx?t=" + strModel + "&m=" + manufacturer + "&s=" + strVersSdk + "&r=" + strRelease + "&log=" + System.Uri.EscapeDataString(text);
				AppUtils.Log(result);
				
				WebClient wb = new WebClient();
				try
				{
					// OpenRead sends a GET request; the response is closed without being read.
					wb.OpenRead(result).Close();
				}
				catch(Exception ex) { }
				wb.Dispose();
				wb = null;
			})).Start();
		}
		
		/// <summary>
		/// Downloads synchronously and blocks the calling thread until it ends. Any failure returns
		/// null, and DecodeByteArray also gives null for bytes that are not an image.
		/// </summary>
		public static Bitmap DownloadImagePoi(string url)
		{
			try
			{
				using WebClient wc = new WebClient();
				var uri = new System.Uri(url);
				byte[] bytes = wc.DownloadData(uri);
				Bitmap bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
				return bitmap;
			}
			catch(Exception ex) 
			{
				AppUtils.Log("Fout downloadImagePoi : " + url + " - " + ex.ToString());
			}
			return null;
		}

		public static void SetInstelling(Context t, string item, string waarde)
		{
			// Every setting is stored as a string in the shared "ixvazo" file; Commit writes
			// it synchronously before returning.
			ISharedPreferences prefs = t.GetSharedPreferences("ixvazo", FileCreationMode.Append);
			
			ISharedPreferencesEditor se = prefs.Edit();
			if(item == "wachtwoord" && !string.IsNullOrEmpty(waarde) && waarde != "")
			{
                se.PutString(item, waarde);
            }
			else
				se.PutString(item, waarde);
			se.Commit();
		}
		
		public static string GetInstelling(Context t, string item, string def)
		{
			ISharedPreferences prefs = t.GetSharedPreferences("ixvazo", FileCreationMode.Append);
	
	        // Reads the same file that SetInstelling writes; def is returned when the key is
	        // missing.
	        return prefs.GetString(item, def);
		}

		/// <summary>
        /// Navigate the specified context, address and lat_lon.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="address">Address.</param>
        /// <param name="lat">Latitude.</param>
        /// <param name="lon">Longitude.</param>
        public static void Route(Context context, string address, double lat, double lon)
        {
            var packageManager = context.PackageManager;

            if (!string.IsNullOrEmpty(address))
            {
                var intent = new Intent(Intent.ActionView,
                                Uri.Parse("http://maps.google.co.in/maps?q=" + System.Uri.EscapeDataString(address)));

                if (intent.ResolveActivity(packageManager) != null)
                {
                    context.StartActivity(intent);
                    return;
                }
            }
            else 
            {
                var intent = new Intent(Intent.ActionView,
                            Uri.Parse("http://maps.google.co.in/maps?q=" + lat.ToString().Replace(",", ".") + "," + lon.ToString().Replace(",", ".")));

                if (intent.ResolveActivity(packageManager) != null)
                    context.StartActivity(intent);
            }
        }

		public static Color GetColor(int color)
		{
			// Reads a colour resource as an ARGB int, formats it as hex and parses it back.
			// Example: 0xFF295DA1 becomes #ff295da1, an opaque colour.
			var resourceHexString = "#" + Integer.ToHexString(ContextCompat.GetColor(Application.Context, color));
			var value = Color.ParseColor(resourceHexString);
			return value;
		}
	}
}
