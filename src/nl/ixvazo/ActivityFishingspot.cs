/*
 * Shows one fishing spot's details on a portrait-only screen and lets the user route to it or
 * share it. OnCreate installs the layout, then InitActivity finds and styles the views and wires
 * both buttons. After that, InitFishingspot loads the spot named by the "spot_id" intent extra and
 * fills the title and info texts. The loaded spot is kept in a field that both click handlers
 * read; when no id is passed or no record is found it stays null and the buttons do nothing.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using nl.ixvazo.Core;
using IxvaZo.DL;
using IxvaZo;
using IxvaZo.BL;

namespace nl.ixvazo
{
    [Activity(Label = "ActivityFishingspot", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityFishingspot : ActivityBase
    {

        LinearLayout _buttonShare;
        LinearLayout _buttonRoute;
        protected string ImageUri;
        /// <summary>
        /// Null until InitFishingspot finds a record; both click handlers test it before use.
        /// </summary>
        FishingSpot _fishingSpot;
        string _spotId;
        TextView _headerText;
        TextView _titleText;
        TextView _infoText;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetActivity(Resource.Layout.ActivityFishingspot, true, "FishingSpot_Title".Translate("Visstek"));

            // Must run before InitFishingspot, which writes into _titleText and _infoText; in the
            // other order those fields would still be null and the writes would throw.
            InitActivity();

            InitFishingspot();
        }

        private void InitFishingspot()
        {
            // An absent or empty extra skips the lookup entirely, leaving the layout's own texts
            // in place.
            _spotId = Intent.GetStringExtra("spot_id");
            if (!string.IsNullOrEmpty(_spotId))
            {
                //er is een spot id mee gegeven
                _fishingSpot = Database.GetItem<FishingSpot>(_spotId);

                if (_fishingSpot != null)
                {

                    if (!string.IsNullOrWhiteSpace(_fishingSpot.Name))
                        _titleText.Text = _fishingSpot.Name;

                    // Address lines are appended with += to whatever the info text already holds.
                    // The house number is joined without its own check, so a street with no number
                    // ends in a trailing space.
                    if (!string.IsNullOrWhiteSpace(_fishingSpot.StreetName))
                        _infoText.Text += _fishingSpot.StreetName + " " + _fishingSpot.HouseNumber+"\n";

                    if (!string.IsNullOrWhiteSpace(_fishingSpot.ZipCode))
                        _infoText.Text += _fishingSpot.ZipCode+"\n";

                    // Because the zip line already ends in a newline, the city goes on the next
                    // line, with a leading space when a zip was shown: street "Kade", number "3",
                    // zip "1234 AB" and city "Stad" give "Kade 3\n1234 AB\n Stad\n".
                    if (!string.IsNullOrWhiteSpace(_fishingSpot.City))
                    {
                        if (!string.IsNullOrWhiteSpace(_fishingSpot.ZipCode))
                            _infoText.Text += " " + _fishingSpot.City+"\n";
                        else
                            _infoText.Text += _fishingSpot.City+"\n";
                    }
                    
                    // The two extra newlines leave a blank line between the address block and the
                    // note.
                    if(!string.IsNullOrWhiteSpace(_fishingSpot.Note))
                        _infoText.Text += "\n\n" + _fishingSpot.Note;

                }
            }
        }

        private void InitActivity()
        {
            //backgrounds
            var llHuidigeWater = FindViewById<LinearLayout>(Resource.Id.Home_HuidigeWater);
            // Both panels get the same light grey rounded background with radius 20.
            llHuidigeWater.Background = AppUtils.CreateRoundedBackground(20, "#eeeeee", false);

            var llLocatieNieuws = FindViewById<LinearLayout>(Resource.Id.Home_LocatieNieuws);
            llLocatieNieuws.Background = AppUtils.CreateRoundedBackground(20, "#eeeeee", false);

            //header
            _headerText = FindViewById<TextView>(Resource.Id.Header1);
            _headerText.SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            _headerText.Background = AppUtils.CreateHeader();
            _headerText.Text = "Common_Details".Translate("Detailgegevens");

            //naam
            _titleText = FindViewById<TextView>(Resource.Id.FishingSpot_Title);
            _titleText.SetTypeface(IxvaZoApp.Bold, Android.Graphics.TypefaceStyle.Normal);

            //info
            _infoText = FindViewById<TextView>(Resource.Id.FishingSpot_Info);
            _infoText.SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);

            _buttonShare = FindViewById<LinearLayout>(Resource.Id.btnShare);
            _buttonShare.Background = AppUtils.CreateButton(AppUtils.CustomButtonType.Default);
            _buttonShare.FindViewById<TextView>(Resource.Id.txtShare).SetTypeface(IxvaZoApp.Medium, Android.Graphics.TypefaceStyle.Normal);
            _buttonShare.Click += BtnDelen_Click;


            _buttonRoute = FindViewById<LinearLayout>(Resource.Id.btnRoute);
            _buttonRoute.Background = AppUtils.CreateButton(AppUtils.CustomButtonType.Default);
            _buttonRoute.FindViewById<TextView>(Resource.Id.txtRoute).SetTypeface(IxvaZoApp.Medium, Android.Graphics.TypefaceStyle.Normal);
            _buttonRoute.Click += BtnRoute_Click;

        }

        /// <summary>
        /// Opens a route to the spot's latitude and longitude, and does nothing when no spot was
        /// loaded.
        /// </summary>
        void BtnRoute_Click(object sender, EventArgs e)
        {
            if (_fishingSpot != null)
            {
                AppUtils.Route(this, "", _fishingSpot.Latitude, _fishingSpot.Longitude);
            }
        }

        private void BtnDelen_Click(object sender, EventArgs e)
        {
            if (_fishingSpot != null)
            {
                // Only the spot name is shared.
                AppUtils.DelenIntent(this, _fishingSpot.Name);
            }
        }
    }
}
