/*
 * Runs the home screen. OnCreate binds the views and their click handlers once; each resume
 * refills the translated texts and the saved GPS and search choices, and each pause writes those
 * choices back. The map button either asks the map screen to use GPS or looks up the first water
 * that matches the search text and passes the centre of its bounding box. When started with the
 * update extra, the screen fetches changed POIs, waters and spots on a background thread and moves
 * the last-update time only if all three succeed.
 */
using System;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using IxvaZo;
using IxvaZo.DAL;
using IxvaZo.SAL;
using nl.ixvazo.Core;

namespace nl.ixvazo
{
    /// <summary>
    /// The home screen: the map by GPS or by a searched water, the water list, the links, and the
    /// update of the database from the API.
    /// </summary>
    [Activity(Label = "ActivityZoeken", Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityZoeken : ActivityBase
    {
        private AppCompatCheckBox _chkGps;
        private EditText _txtLocatie;
        private TextView _txtUpdate;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetActivity(Resource.Layout.activity_zoeken, true, "Home_Title".Translate("IxvaZo"));
            InitActivity();

            if (Intent.GetBooleanExtra("update", false))
            {
                // Update runs after InitActivity because its UI callback writes to _txtUpdate.
                Update();
            }
        }

        private void InitActivity()
        {
            _chkGps = FindViewById<AppCompatCheckBox>(Resource.Id.chkGPS);
            _txtLocatie = FindViewById<EditText>(Resource.Id.txtLocatie);
            _txtLocatie.FocusChange += (sender, e) => ChangeFocus(sender);
            _txtUpdate = FindViewById<TextView>(Resource.Id.txtUpdate);

            FindViewById<LinearLayout>(Resource.Id.btnKaart).Click += BtnKaart_Click;
            FindViewById<LinearLayout>(Resource.Id.btnLijst).Click += (sender, e) => StartActivity(typeof(ActivityLijst));
            FindViewById<TextView>(Resource.Id.linkInfo).Click += (sender, e) => StartActivity(typeof(ActivityInformatie));
            FindViewById<TextView>(Resource.Id.linkHelp).Click += (sender, e) => StartActivity(typeof(ActivityHelp));
            FindViewById<TextView>(Resource.Id.linkVoorwaarden).Click += (sender, e) =>
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(Constants.URLVoorwaardenVISpas)));
            FindViewById<TextView>(Resource.Id.linkInstellingen).Click += (sender, e) => StartActivity(typeof(ActivityInstellingen));
        }

        /// <summary>
        /// Texts and the stored choices are read on every resume, so a language or location
        /// changed on another screen shows here too.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            Title = "Home_Title".Translate("IxvaZo");
            _chkGps.Text = "Home_UseGps".Translate("Gebruik mijn huidige locatie (GPS)");
            // Settings are stored as text, so the flag round-trips through bool.ToString; the
            // default "false" leaves the box unchecked on first run.
            _chkGps.Checked = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkGPS", "false"));
            _txtLocatie.Hint = "Home_Search_Hint".Translate("Plaats, postcode of water...");
            var locatie = AppUtils.GetInstelling(this, "txtLocatie", "");
            // An empty saved search shows the hint as the text itself. SearchText treats text
            // equal to the hint as empty, so the hint is never saved or searched for.
            _txtLocatie.Text = string.IsNullOrEmpty(locatie) ? _txtLocatie.Hint : locatie;
            ChangeFocus(_txtLocatie);

            FindViewById<TextView>(Resource.Id.btnKaartTitle).Text = "Home_Button_Map".Translate("Bekijk kaart");
            FindViewById<TextView>(Resource.Id.btnLijstTitle).Text = "Home_Button_WaterList".Translate("Lijst met alle wateren");
            FindViewById<TextView>(Resource.Id.linkInfo).Text = "Home_Info".Translate("Info");
            FindViewById<TextView>(Resource.Id.linkHelp).Text = "Home_Help".Translate("Help");
            FindViewById<TextView>(Resource.Id.linkVoorwaarden).Text = "Home_Conditions".Translate("Voorwaarden");
            FindViewById<TextView>(Resource.Id.linkInstellingen).Text = "Home_Settings".Translate("Menu");
            ShowLastUpdate();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Saving on pause keeps the choices when the user leaves for another screen, and
            // OnResume reads them back.
            SaveSettings();
        }

        private string SearchText()
        {
            return _txtLocatie.Text == _txtLocatie.Hint ? "" : _txtLocatie.Text.Trim();
        }

        private void SaveSettings()
        {
            AppUtils.SetInstelling(this, "chkGPS", _chkGps.Checked.ToString());
            AppUtils.SetInstelling(this, "txtLocatie", SearchText());
        }

        private void BtnKaart_Click(object sender, EventArgs e)
        {
            var kaart = new Intent();
            kaart.SetClass(this, typeof(ActivityKaart));
            // With GPS on, the search text is ignored and no water lookup happens.
            if (_chkGps.Checked)
            {
                kaart.PutExtra("gps", true);
                StartActivity(kaart);
                return;
            }

            var zoek = SearchText();
            if (string.IsNullOrEmpty(zoek))
            {
                Toast.MakeText(this, "Home_Search_Empty".Translate("Vul een plaats of water in."), ToastLength.Short).Show();
                return;
            }

            // Only the first match is used, in whatever order GetFishAreaBySearch returns the
            // matches.
            var water = DataManager.GetFishAreaBySearch(zoek).FirstOrDefault();
            if (water == null)
            {
                Toast.MakeText(this, "Home_Search_NotFound".Translate("Geen water gevonden."), ToastLength.Short).Show();
                return;
            }

            kaart.PutExtra("gps", false);
            kaart.PutExtra("locatie", zoek);
            // The map centre is the midpoint of the bounding box: corner latitudes 52.0 and 52.4
            // give 52.2.
            kaart.PutExtra("lat", (water.LattitudeTopLeft + water.LattitudeBottomRight) / 2);
            kaart.PutExtra("lon", (water.LongitudeTopLeft + water.LongitudeBottomRight) / 2);
            StartActivity(kaart);
        }

        /// <summary>
        /// Fetches what changed since the last update; "lastupdate" moves on only when every part
        /// succeeded, to the time this update began.
        /// </summary>
        private void Update()
        {
            ShowProgress("Home_Update_Title".Translate("Gegevens bijwerken"), "Loader_Progress_Body".Translate("Even geduld a.u.b. ..."));
            // begin is taken before any fetch, so the next update asks for everything since this
            // one started; the two updates overlap rather than leave a gap.
            var begin = DateTime.Now;
            var since = AppUtils.LastUpdateTime();
            new System.Threading.Thread(() =>
            {
                var parser = new ApiParser();
                // && stops at the first failure, so the parts after it are not fetched. Each part
                // gets the same since time.
                var ok = parser.UpdatePois(since) && parser.UpdateFishAreas(since, true) && parser.UpdateFishingSpots(since);
                if (ok)
                {
                    // Written with the invariant culture, so the stored text does not depend on
                    // the device's locale.
                    AppUtils.SetInstelling(this, "lastupdate", begin.ToString(CultureInfo.InvariantCulture));
                }

                // Dialogs, toasts and views may only be touched on the UI thread, so the results
                // are handed back to it.
                RunOnUiThread(() =>
                {
                    DismissProgress();
                    if (!ok)
                    {
                        Toast.MakeText(this, "Home_Update_Failed".Translate("Bijwerken mislukt, probeer het later opnieuw."), ToastLength.Long).Show();
                    }
                    ShowLastUpdate();
                });
            }).Start();
        }

        private void ShowLastUpdate()
        {
            // The label is a translated format with {0} for the time, shown as day-month-year with
            // a 24-hour clock.
            _txtUpdate.Text = string.Format("Home_LastUpdate".Translate("Laatste update: {0}"), AppUtils.LastUpdateTime().ToString("dd-MM-yyyy HH:mm"));
        }
    }
}
