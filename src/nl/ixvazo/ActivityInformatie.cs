/*
 * Shows the about screen: app text, a version line, a contact link that opens an email chooser,
 * and two images that open store listings of other apps. InitActivity styles the texts, fills the
 * version line and attaches the click handlers, each of which only starts an activity from a fixed
 * URI.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;

using IxvaZo;
using IxvaZo.DL;
using IxvaZo.BL;
using nl.ixvazo.Core;
using Android.Graphics;
using Android.Runtime;
using Android.Net;


namespace nl.ixvazo
{
    [Activity(Label = "ActivityInformatie", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityInformatie : ActivityBase
    {
        ImageView imgVismaat;
        ImageView imgVisgids;

        TextView urlText;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetActivity(Resource.Layout.ActivityInformatie, true, "About_Title".Translate("Over deze app"));

            InitActivity();
        }

        void InitActivity()
        {
            //lettertypes
            FindViewById<TextView>(Resource.Id.txtAppInfo).SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.txtAppInfoWeblink).SetTypeface(IxvaZoApp.Bold, Android.Graphics.TypefaceStyle.Normal);
            
            var txtVersie = FindViewById<TextView>(Resource.Id.txtVersienummer);
            txtVersie.SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            txtVersie.Text = string.Format("Home_Version".Translate("Versie {0} - {1}"), AppUtils.GetBuildNumber(this), Constants.DatabaseVersie)	+ "\n©2012 Hengelbond Voorbeeld.";

            //Url
            urlText = FindViewById<TextView>(Resource.Id.txtLink);
            urlText.SetTypeface(IxvaZoApp.Regular, Android.Graphics.TypefaceStyle.Normal);
            // Underlining the paint makes the text look like a link.
            urlText.Paint.UnderlineText = true; //underline aan
            urlText.Click += OpenUrl;

            //Links
            imgVismaat = (ImageView)this.FindViewById(Resource.Id.Info_Vismaatapp);
            imgVismaat.Click += ImgVismaat_Click;
            imgVisgids = (ImageView)this.FindViewById(Resource.Id.Info_Visgidsapp);
            imgVisgids.Click += ImgVisgids_Click;

        }

        void OpenUrl(object sender, EventArgs e)
        {
            // ActionSendto with a mailto URI, shown through a chooser titled "Email" so the user
            // picks the mail app.
            StartActivity(Intent.CreateChooser(new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("mailto:ixvazo@hengelbond.example")), "Email"));
        }

        private void ImgVisgids_Click(object sender, EventArgs e)
        {
            // ActionView on a market: URI opens that app's store listing.
            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.vissen")));
        }

        private void ImgVismaat_Click(object sender, EventArgs e)
        {
            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=nl.mijnvismaat")));
        }
    }
}
