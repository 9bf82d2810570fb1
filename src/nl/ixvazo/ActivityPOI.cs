/*
 * Shows the details of one point of interest: its name, a block of address and contact lines, and
 * a marker icon, with buttons to share the name and to route to its coordinates. OnCreate calls
 * InitActivity first to find and style the views, then InitPoi, which reads the "poi_id" and
 * "poi_marker" intent extras and fills those views. This order is required, because InitPoi writes
 * into the fields that InitActivity assigns. The Poi is loaded from the database by id. When no id
 * is passed, poi stays null and both button handlers do nothing.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Gms.Maps.Model;
using Android.Widget;

using IxvaZo;


using IxvaZo.BL;
using IxvaZo.DL;
using nl.ixvazo.Core;
using Android.Views;

namespace nl.ixvazo
{
    [Activity(Label = "ActivityPOI", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityPOI : ActivityBase
    {
        private LinearLayout btnDelen;
        private LinearLayout btnRoute;

        private ImageView imgMarker;
        /// <summary>
        /// Null until InitPoi finds a non-empty poi_id extra; both click handlers check it before
        /// use.
        /// </summary>
        private Poi poi;

        private string poi_id;
        /// <summary>
        /// Name of a drawable resource, looked up by name at runtime instead of through a
        /// compile-time resource id.
        /// </summary>
        private string poi_marker;

        private TextView headerText;
        private TextView titleText;
        private TextView infoText;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetActivity(Resource.Layout.activity_poi, true, "Poi_Title".Translate("Voorziening"));

            InitActivity();
            InitPoi();
        }
        private void InitPoi()
        {
            poi_id = Intent.GetStringExtra("poi_id");
            poi_marker = Intent.GetStringExtra("poi_marker");

            System.Console.WriteLine("POI: " + poi_id);
            if (!string.IsNullOrEmpty(poi_id))
            {
                poi = Database.GetItem<Poi>(poi_id);
                // Each non-blank field below appends its own line to whatever text the info view
                // already holds; blank fields add nothing.
                titleText.Text = poi.Name;
                if (!string.IsNullOrWhiteSpace(poi.Street))
                {
                    infoText.Text += poi.Street + " " + poi.HouseNumber + "\n";
                }
                if (!string.IsNullOrWhiteSpace(poi.Zipcode))
                {
                    infoText.Text += poi.Zipcode + "\n";
                }
                if (!string.IsNullOrWhiteSpace(poi.City))
                {
                    // When a zipcode line was written, the city gets a leading space; otherwise
                    // the city text starts its line directly.
                    if (!string.IsNullOrWhiteSpace(poi.Zipcode))
                    {
                        infoText.Text += " " + poi.City + "\n";
                    }
                    else
                    {
                        infoText.Text += poi.City + "\n";
                    }
                    
                }
                if (!string.IsNullOrWhiteSpace(poi.Phone))
                {
                    infoText.Text += "Telefoon: " + poi.Phone + "\n";
                }
                if (!string.IsNullOrWhiteSpace(poi.Internet))
                {
                    infoText.Text += poi.Internet + "\n";
                }
                if (!string.IsNullOrWhiteSpace(poi.Email))
                {
                    infoText.Text += poi.Email + "\n";
                }

            }
            if (!string.IsNullOrWhiteSpace(poi_marker))           
            {
                // GetIdentifier resolves the name against this package's drawables by name and
                // type; Android returns 0 when no resource matches.
                var resourceId = this.Resources.GetIdentifier(poi_marker, "drawable", PackageName);
                imgMarker.SetImageDrawable(Resources.GetDrawable(resourceId, null));
            }
        }
        private void InitActivity()
        {
            LinearLayout layHeader = FindViewById<LinearLayout>(Resource.Id.laylistheader);
            // The header and title panels get the same rounded light-gray background with a corner
            // radius of 20.
            layHeader.Background = AppUtils.CreateRoundedBackground(radius: 20f, "#eeeeee");

            LinearLayout layTitle = FindViewById<LinearLayout>(Resource.Id.layTitle);
            layTitle.Background = AppUtils.CreateRoundedBackground(radius: 20f, "#eeeeee");

            headerText = FindViewById<TextView>(Resource.Id.textView5);
            headerText.SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            headerText.Background = AppUtils.CreateHeader();
            headerText.Text = "Common_Details".Translate("Detailgegevens");


            titleText = FindViewById<TextView>(Resource.Id.tvTitle);
            titleText.SetTypeface(IxvaZoApp.Bold, Android.Graphics.TypefaceStyle.Normal);

            infoText = FindViewById<TextView>(Resource.Id.tvInfo);
            infoText.SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);

            btnDelen = FindViewById<LinearLayout>(Resource.Id.laysDelen);
            btnDelen.Background = AppUtils.CreateButton();
            btnDelen.FindViewById<TextView>(Resource.Id.laysDelenTextView).SetTypeface(IxvaZoApp.Medium, Android.Graphics.TypefaceStyle.Normal);
            btnDelen.Click += BtnDelen_Click;

            btnRoute = FindViewById<LinearLayout>(Resource.Id.laysRoute);
            btnRoute.Background = AppUtils.CreateButton();
            btnRoute.FindViewById<TextView>(Resource.Id.laysRouteTextView).SetTypeface(IxvaZoApp.Medium, Android.Graphics.TypefaceStyle.Normal);
            btnRoute.Click += BtnRoute_Click;

            imgMarker = (ImageView)FindViewById(Resource.Id.imgMarker);
        }

        private void BtnRoute_Click(object sender, EventArgs e)
        {
            if (poi != null)
            {
                // Passes the poi's latitude and longitude with an empty string as the first
                // argument; the address fields are not used for routing.
                AppUtils.Route(this, string.Empty,poi.Latitude, poi.Longitude);
            }
            
        }

        private void BtnDelen_Click(object sender, EventArgs e)
        {
            if (poi != null)
            {
                // Shares only the poi's name; the address and contact lines are not included.
                AppUtils.DelenIntent(this, poi.Name);
            }
        }
    }
}
