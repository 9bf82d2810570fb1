/*
 * Launch screen that makes sure the local database is installed and current, loads session data,
 * then opens the first real screen. OnCreate starts a half-second timer that animates dots after a
 * status text. It also starts a background thread that loads or copies fish badges, reinstalls the
 * database from a gzip manifest resource when needed, initialises the database and filters, and
 * finally switches to the UI thread to start the next activity and finish. The thread reports
 * progress through strStatus, which the timer reads. On any exception it deletes the database
 * files and shows an error dialog whose positive action closes the screen.
 */
using System;
using System.IO;
using System.IO.Compression;

using System.Reflection;
using System.Globalization;


using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using static Android.OS.Environment;

using Xamarin.Essentials;
using IxvaZo;
using IxvaZo.DL;
using IxvaZo.Core;

using nl.ixvazo.Core;

namespace nl.ixvazo {
    /// <summary>
    /// NoHistory keeps this screen off the back stack, so going to the next activity removes it for
    /// good.
    /// </summary>
    [Activity(MainLauncher = true, Theme = "@style/MyTheme.BrandedLaunch", NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivitySplash : Activity {

        #region Fields

        /// <summary>
        /// The dialog currently shown, kept so a new dialog can dismiss it first.
        /// </summary>
        private Android.App.AlertDialog Alert;

        /// <summary>
        /// Written by the worker thread and read by the timer callback to build the status line.
        /// </summary>
        private string strStatus = "";
        private System.Timers.Timer tickTimer;
        private TextView txtStatus;

        /// <summary>
        /// Dot suffix that TickTimer_Elapsed cycles and appends to the status text.
        /// </summary>
        private string strPuntjes = "";
        /// <summary>
        /// Message of the last exception caught in the worker thread.
        /// </summary>
        private string strFoutmelding = "";
        #endregion


        #region Constants

        private const int DIALOG_FOUTMELDING = 0;

        #endregion

        #region Methods

        protected override void OnCreate(Bundle bundle) {
            AppUtils.Log(LocalClassName + " ActivitySplash OnCreate");
            // Runs before base.OnCreate, so on first launch the device locale's language is
            // stored, and a stored language is kept on later launches.
            if (string.IsNullOrWhiteSpace(UserInfo.Language)) {
                UserInfo.Language = Java.Util.Locale.Default.Language;
            }

            base.OnCreate(bundle);

            // Bytes per megabyte (1024 × 1024), used to turn byte counts into MB.
            long SIZE_MB = 1048576;

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_splash);

            txtStatus = (TextView)FindViewById(Resource.Id.txtStatus2);

            // Fires every 500 ms off the UI thread until the worker disables it on success or
            // failure.
            tickTimer = new System.Timers.Timer(500);
            tickTimer.Elapsed += TickTimer_Elapsed;
            tickTimer.Enabled = true;

            // Version the bundled database must match; a stored db_version that differs triggers a
            // reinstall.
            string versie_db = "1.93";
            string versie_db_instelling = AppUtils.GetInstelling(this, "db_version", "");

            AppUtils.Log("FOLDER DB : "+ Util.GetDBFolder());
            // All loading runs off the UI thread, so every view change from here goes through
            // RunOnUiThread.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    if (Session.IsFishbadgeCopyNeeded())
                    {
                        AppUtils.Log("COPY FROM FISHBADGES");
                        Session.CopyFishbadgesToPreferences();
                    }
                    else
                    {
                        AppUtils.Log("LOAD FISHBADGES");
                        Session.LoadFishbadges();
                    }

                    strStatus = "";

                    //ckeck wat er al op de SD card staat, zo ja, dan deze gebruiken.
                    bool dbAanwezig = System.IO.File.Exists(IxvaZoDatabase.DatabaseFilePath);
                    // Reinstalls when the file is missing, the stored version differs, or the last
                    // install did not record success. db_install_ok is parsed with
                    // Convert.ToBoolean, so only a stored "true" in any letter case counts as
                    // success.
                    if (dbAanwezig == false || versie_db != versie_db_instelling || Convert.ToBoolean(AppUtils.GetInstelling(this, "db_install_ok", "false")) == false)
                    {
                        AppUtils.Log(LocalClassName + " nieuwe database installeren...");

                        //delete existing db:
                        DeleteDbFiles();

                        RunOnUiThread(() =>
                        {
                            txtStatus.Visibility = Android.Views.ViewStates.Visible;
                        });
                        strStatus = "kopieren IxvaZo database";

                        //first check if there is enough space available:

                        StatFs stat = new StatFs(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal));

                        // If external storage is mounted, its free space replaces the internal
                        // figure, so only one of the two locations is checked.
                        bool isExtMounted = ExternalStorageState.Equals(MediaMounted);
                        if (isExtMounted == true)
                        {
                            stat = new StatFs(ExternalStorageDirectory.Path);
                        }

                        // Example: 9,000 free blocks of 4,096 bytes give 36,864,000 bytes, about
                        // 35.2 MB, which fails the 36 MB check below.
                        double bytesAvailable = (double)stat.AvailableBlocksLong * (double)stat.BlockSizeLong;
                        double megAvailable = bytesAvailable / SIZE_MB;

                        string[] arr = Assembly.GetExecutingAssembly().GetManifestResourceNames();

                        string resSoort = "";
                        // When several resource names end in "gzip", the last one in the manifest
                        // list is used.
                        foreach (string s in arr)
                        {
                            if (s.EndsWith("gzip"))
                            {
                                resSoort = s;
                            }
                        }
                        AppUtils.Log(LocalClassName + " database gevonden in resources : " + resSoort);

                        Stream fromResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resSoort);

                        // db_install_ok is set to false before throwing, so the next launch tries
                        // the install again.
                        if (fromResourceStream == null)
                        {
                            AppUtils.Log(LocalClassName + " geen database gevonden...");
                            AppUtils.SetInstelling(this, "db_install_ok", "false");
                            throw new ArgumentException("Geen database gevonden. Sluit de IxvaZo en probeer het nogmaals. (001)");
                        }

                        // The stream is opened before the space check, so it is disposed here,
                        // because the using block below is never reached on this path.
                        if (megAvailable < 36)
                        {
                            AppUtils.Log(LocalClassName + " onvoldoende ruimte om installatie uit te voeren...");
                            AppUtils.SetInstelling(this, "db_install_ok", "false");
                            fromResourceStream.Dispose();
                            throw new ArgumentException("Onvoldoende ruimte om installatie uit te voeren. Minimale benodigde vrije ruimte is " + 36 + "Mb. (002)");

                        }

                        // UNZIP and write to new file...
                        using (Stream unzipped = new GZipStream(fromResourceStream, CompressionMode.Decompress))
                        {
                            // File.Create overwrites any existing file at the path; CopyTo writes
                            // the decompressed bytes in one pass.
                            FileStream outputFileStream = File.Create(IxvaZoDatabase.DatabaseFilePath);
                            unzipped.CopyTo(outputFileStream);
                            outputFileStream.Close();
                            outputFileStream.Dispose();
                            outputFileStream = null;

                            fromResourceStream.Close();
                            fromResourceStream.Dispose();
                            fromResourceStream = null;

                            FileInfo fi = new FileInfo(IxvaZoDatabase.DatabaseFilePath);
                            long length = fi.Length;

                            AppUtils.Log("UNZIPPED DB size: " + length);
                            AppUtils.Log("UNZIPPED DB mb: " + (length / SIZE_MB));
                                                        
                            // The success flag and version are stored only after the copy has
                            // completed, so an exception during the copy never records this run as
                            // successful.
                            AppUtils.SetInstelling(this, "db_install_ok", "true");
                            AppUtils.SetInstelling(this, "db_version", "1.93");

                            CultureInfo culture = CultureInfo.InvariantCulture;
                            // The creation date is written with the invariant culture, so its text
                            // format does not depend on the device language.
                            AppUtils.SetInstelling(this, "lastupdate", Constants.DatabaseCreateDate.ToString(culture));
                        }

                        AppUtils.Log(LocalClassName + " ZIP-file uit Personal folder verwijderd...");
                    }
                    else
                    {
                        AppUtils.Log(LocalClassName + " database reeds aanwezig...");
                    }

                    strStatus = "database IxvaZo gereed";

                    // The database is initialised only once its file is known to be installed, and
                    // the filters are loaded after that.
                    IxvaZoDatabase.Init();
                    Session.LoadFilters(this);

                    RunOnUiThread(() => {

                        // The timer stops before navigating, so no status updates run after
                        // Finish.
                        tickTimer.Enabled = false;
                        AppUtils.SetInstelling(this, "melding", "");

                        //ga naar de eerste activity...
                        try {
                            bool isExternal = Intent.GetBooleanExtra("external", false);
                            // With the "external" extra, the map opens at the passed coordinates
                            // and falls back to fixed defaults when lat or lon is missing. GPS use
                            // is switched on and the saved location text is cleared first.
                            if(isExternal == true) {
                                double lon = Intent.GetDoubleExtra("lon", 5.29524);
                                double lat = Intent.GetDoubleExtra("lat", 52.18958);

                                AppUtils.SetInstelling(this, "chkGPS", (true).ToString());
                                AppUtils.SetInstelling(this, "txtLocatie", "");

                                Intent mapIntent = new Intent();
                                mapIntent.SetClass(this, typeof(ActivityKaart));
                                mapIntent.PutExtra("lat", lat);
                                mapIntent.PutExtra("lon", lon);
                                mapIntent.PutExtra("external", true);
                                StartActivity(mapIntent);
                            }
                            else {
                                // Otherwise the search screen opens with its "update" extra set to
                                // true.
                                Intent searchIntent = new Intent();
                                searchIntent.SetClass(this, typeof(ActivityZoeken));
                                searchIntent.PutExtra("update", true);
                                StartActivity(searchIntent);
                            }                            
                        }
                        catch (Exception ex) {
                            AppUtils.Log("We konden geen activitie starten. Error: " + ex.ToString());
                        }

                        // Finish runs whether or not starting the next activity succeeded.
                        Finish();
                    });
                   
                }
                catch (Exception ex)
                {
                    AppUtils.Log(LocalClassName + " OnCreate() : " + ex.Message, true);
                    strFoutmelding = ex.Message;

                    //een database kan net worden aangemaakt, dus opruimen.
                    DeleteDbFiles();

                    // Stops the dot animation. The dialog's positive action is NiksClicked, which
                    // closes this screen.
                    tickTimer.Enabled = false;
                    RunOnUiThread(() =>
                    {
                        ShowAlertDialog(DialogType.DIALOG_FOUTMELDING, ex.Message, NiksClicked);

                        txtStatus.Visibility = Android.Views.ViewStates.Invisible;
                    });
                }
            })).Start();//system.thread
        }


        public void ShowAlertDialog(DialogType type, string message = "", Action positive = null, Action negative = null, IDialogInterfaceOnClickListener option = null) {
            // A dialog is not shown on an activity that is finishing or already destroyed.
            if (IsFinishing || IsDestroyed) {
                return;
            }
            if (Alert != null) {
                Alert.Dismiss();
            }

            Alert = AppUtils.GenerateAlert(this, type, message, positive, negative, option);

            Alert.Show();
            return;
        }

        private void NiksClicked() {
            if (IsFinishing) {
                return;
            }

            Finish();

        }


        public override void OnBackPressed() {
            //doe niks
        }

        private void TickTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            // Cycles "" → ".  " → ".. " → "..." → ".  ", so once it starts the suffix is always
            // three characters wide.
            if (strPuntjes == "" | strPuntjes == "...") {
                strPuntjes = ".  ";
            }
            else if (strPuntjes == ".  ") {
                strPuntjes = ".. ";
            }
            else if (strPuntjes == ".. ") {
                strPuntjes = "...";
            }

            // Elapsed runs off the UI thread, so the TextView is updated through RunOnUiThread.
            RunOnUiThread(() => {
                txtStatus.Text = strStatus + strPuntjes;
            });
        }

        /// <summary>
        /// Full height of the default display in pixels, read from its display metrics.
        /// </summary>
        public int GetHeight() {
            int height;
            var window = base.WindowManager;
            var display = window.DefaultDisplay;
            var metrics = new Android.Util.DisplayMetrics();
            display.GetMetrics(metrics);
            height = metrics.HeightPixels;

            return height;
        }

        public int GetWidth() {
            int width;
            var window = base.WindowManager;
            var display = window.DefaultDisplay;
            var metrics = new Android.Util.DisplayMetrics();
            display.GetMetrics(metrics);
            width = metrics.WidthPixels;

            return width;
        }


        /// <summary>
        /// Deletes each .db3 file in the database folder and clears lastupdate; it is called before
        /// a reinstall and after a failed start.
        /// </summary>
        public void DeleteDbFiles() {

            AppUtils.SetInstelling(Application.Context, "lastupdate", "");
       
            string root = Util.GetDBFolder();

            // Directory.GetFiles searches only the top level of the folder, not its subfolders.
            string[] contents = Directory.GetFiles(root, "*.db3");
            AppUtils.Log("DeleteDB files");
            foreach (string content in contents)
            {
                File.Delete(content);
                AppUtils.Log("DeleteDB files : " + content);
            }
        }

        #endregion

    }
}
