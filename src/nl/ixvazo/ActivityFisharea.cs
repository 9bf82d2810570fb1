/*
 * Shows the details of one fishing water whose id arrives in the intent extra area_id. OnCreate
 * first binds and styles the views in InitActivity, then InitFisharea loads the record from the
 * local database. InitFisharea fills the texts, hides rows and panels whose conditions do not
 * apply, and finally asks the API for the water's images, loading each into a new image view. An
 * exception during that filling closes the screen. Tapping the rights-owner address or one of two
 * conditions texts opens the matching web address in another app.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Views;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Com.Bumptech.Glide.Request;
using System;
using nl.ixvazo.Core;
using IxvaZo;
using IxvaZo.BL;
using IxvaZo.DL;
using IxvaZo.SAL;

namespace nl.ixvazo
{
    [Activity(Label = "ActivityFisharea", Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityFisharea : ActivityBase
    {
        private LinearLayout _images;
        /// <summary>
        /// The loaded record, kept so the address click handler can read the rights owner's address
        /// from it.
        /// </summary>
        private FishArea _fishArea;
        private LinearLayout _tblFilters;

        /// <summary>
        /// Rows for overnight stay, third rod and night fishing; each is hidden when the matching
        /// value on the record is off.
        /// </summary>
        private LinearLayout _tbrNachtverblijf;
        private LinearLayout _tbrDerdeHengel;
        private LinearLayout _tbrNachtvissen;
        /// <summary>
        /// Id from the intent extra, used for both the database lookup and the image request.
        /// </summary>
        private string _areaId;

        /// <summary>
        /// Container of the three conditions texts, hidden when none of them applies.
        /// </summary>
        LinearLayout _linVoorwaarden;

        private TextView _txtVoorwaardenViSpas;
        private TextView _txtVoorwaardenZeeViSpas;
        private TextView _txtVoorwaardenKleineViSpas;


        private TextView _txtDownloads;
        private TextView _headerText;

        private TextView _titleText;
        private TextView _infoText;

        private TextView _dateTitle;
        private TextView _dateText;

        private TextView _documentTitle;
        private TextView _documentText;

        private TextView _rightsTitle;
        private TextView _rightsText;
        private TextView _rightsUrl;

        private TextView _exceptionsTitle;
        private TextView _exceptionsText;

        private TextView _specialTitle;
        private TextView _specialText;

        private TextView _pageTitle;
        private TextView _pageText;

        private TextView _txtNachtverblijf;
        private TextView _txtDerdeHengel;
        private TextView _txtNachtvissen;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The order matters: InitActivity assigns the view fields that InitFisharea writes to.
            SetActivity(Resource.Layout.ActivityFisharea, true, "FishArea_Title".Translate("Water"), false);
            InitActivity();
            InitFisharea();
        }

        private void InitFisharea()
        {
            _areaId = Intent.GetStringExtra("area_id");

            // An empty id skips loading and leaves the layout's default contents.
            if (_areaId != "")
            {
                // An exception in any step below, from the lookup to the image request, closes the
                // screen through Finish.
                try
                {

                    _fishArea = Database.GetItem<FishArea>(_areaId);

                    // A missing record leaves the views unfilled and the screen open.
                    if (_fishArea == null)
                        return;

                    _titleText.Text = _fishArea.Name.HTMLDecodeSpecialChars();
                    _infoText.Text = _fishArea.Description.HTMLDecodeSpecialChars();

                    _dateTitle.Text = "FishArea_ChangeDate".Translate("Wijzigingsdatum");
                    // Two-digit day and month and a four-digit year, separated by dashes.
                    _dateText.Text = _fishArea.Modified.ToString("dd-MM-yyyy");

                    _documentTitle.Text = "FishArea_RequiredDocs".Translate("Benodigde documenten:");
                    _documentText.Text = _fishArea.getFishingDocuments();

                    _rightsTitle.Text = "FishArea_LegalOwner".Translate("Visrechthebbende:");
                    _rightsText.Text = _fishArea.FishingRightsOwner.HTMLDecodeSpecialChars();

                    _rightsUrl.Text = _fishArea.FishingRightsOwnerURL;
                    // The handler reads the address from the record again instead of from the
                    // displayed text.
                    _rightsUrl.Click += Txt12_Click;
                    _rightsUrl.SetTextColor(Color.ParseColor("#014493"));
                    // OR-ing in UnderlineText keeps the existing paint flags and adds an
                    // underline, so the address looks like a link.
                    _rightsUrl.PaintFlags = _rightsUrl.PaintFlags | PaintFlags.UnderlineText;

                    _exceptionsTitle.Text = "FishArea_Excluding".Translate("Uitzonderingen:");
                    _exceptionsText.Text = _fishArea.Exceptions.HTMLDecodeSpecialChars();

                    _specialTitle.Text = "FishArea_SpecialConditions".Translate("Bijzondere bepalingen:");
                    _specialText.Text = _fishArea.SpecialConditions.HTMLDecodeSpecialChars();

                    // The page title and text are always hidden on this screen.
                    _pageTitle.Visibility = ViewStates.Gone;
                    _pageText.Visibility = ViewStates.Gone;


                    // Overnight stay is text, not a flag: the row stays only for exactly "ja".
                    // Values such as "Ja", "ja " with a trailing space, null or empty all hide it.
                    if (string.IsNullOrEmpty(_fishArea.OverNightStay) || _fishArea.OverNightStay != "ja")
                    {
                        _tbrNachtverblijf.Visibility = ViewStates.Gone;
                    }

                    if (!_fishArea.ThirdFishingRod)
                    {
                        _tbrDerdeHengel.Visibility = ViewStates.Gone;
                    }

                    if (!_fishArea.NightFishingCard)
                    {
                        _tbrNachtvissen.Visibility = ViewStates.Gone;
                    }

                    // The whole table goes only when all three rows above are hidden. These tests
                    // repeat the ones above; a null OverNightStay also counts as not "ja".
                    if (_fishArea.OverNightStay != "ja" && !_fishArea.ThirdFishingRod && !_fishArea.NightFishingCard)
                    {
                        _tblFilters.Visibility = ViewStates.Gone;
                    }

                    _txtVoorwaardenViSpas.Text = "FishArea_FishcardConditions".Translate("Voorwaarden bij de VISpas");
                    _txtVoorwaardenZeeViSpas.Text = "FishArea_SeaCardConditions".Translate("Voorwaarden bij de ZeeVISpas");
                    _txtVoorwaardenKleineViSpas.Text = "FishArea_SmallCardConditions".Translate("Voorwaarden bij de Kleine VISpas");

                    _txtNachtverblijf.Text = "FishArea_OvernightStay".Translate("Houders van een geldige nachtvistoestemming die actief vissen mogen in of nabij het schuilmiddel aanwezig zijn aan dit water.");
                    _txtDerdeHengel.Text = "FishArea_ThreeRods".Translate("In dit water is het toegestaan om met drie hengels te vissen, als je een geldige VISpas hebt voorzien van een Derde Hengeltoestemming.");
                    _txtNachtvissen.Text = "FishArea_NightFishing".Translate("In dit water is het toegestaan om 's nachts te vissen, als je een geldige VISpas hebt voorzien van een Nachtvistoestemming.");

                    // Each conditions text is visible exactly when its own check passes; both
                    // branches set Visibility, so the result does not depend on the layout's
                    // default.
                    if (_fishArea.checkVoorwaardenVISpas())
                    {
                        _txtVoorwaardenViSpas.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _txtVoorwaardenViSpas.Visibility = ViewStates.Gone;
                    }

                    if (_fishArea.checkVoorwaardenZeeVISpas())
                    {
                        _txtVoorwaardenZeeViSpas.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _txtVoorwaardenZeeViSpas.Visibility = ViewStates.Gone;
                    }

                    if (_fishArea.checkVoorwaardenKleineVISpas())
                    {
                        _txtVoorwaardenKleineViSpas.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _txtVoorwaardenKleineViSpas.Visibility = ViewStates.Gone;
                    }

                    // The panel is hidden only when all three checks fail. Example: a water that
                    // passes only the sea check keeps the panel, showing just the sea conditions
                    // text.
                    if (!_fishArea.checkVoorwaardenVISpas() && !_fishArea.checkVoorwaardenKleineVISpas() && !_fishArea.checkVoorwaardenZeeVISpas())
                    {
                        _linVoorwaarden.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        _linVoorwaarden.Visibility = ViewStates.Visible;
                    }

                    // Images are requested last, after every text is filled.
                    GetImages(_areaId);
                }
                catch (Exception)
                {
                    Finish();
                }
            }
        }

        /// <summary>
        /// Requests the image resources for the area with the id lowercased. Any images already
        /// shown are replaced by one full-width image view per entry, in list order. A null or
        /// empty id, a null list or a missing container ends the method without changes.
        /// </summary>
        private void GetImages(string areaid)
        {
            if (string.IsNullOrEmpty(areaid)) return;

            var parser = new ApiParser();
            var images = parser.GetFishAreasResources(areaid.ToLower());

            if (images == null) return;
            if (_images == null) return;

            _images.RemoveAllViews();
            foreach (var image in images)
            {
                // Each image address is a fixed resource base with the image Id appended.
                var url = "http://api.anglerapp.example/resource/" + image.Id;
                // The view takes the full width and a height that follows its content.
                // SetAdjustViewBounds lets it resize to keep the picture's proportions, and the 10
                // dp bottom margin separates the images.
                var lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent,
                    LinearLayout.LayoutParams.WrapContent);
                var imgDetail = new ImageView(this) {LayoutParameters = lp};
                lp.SetMargins(0, 0, 0, AppUtils.DpToPx(10));
                imgDetail.SetAdjustViewBounds(true);
                _images.AddView(imgDetail);
                // Glide fetches the picture in the background and places it in the view once
                // loaded; FitCenter scales it to fit while keeping its proportions.
                Com.Bumptech.Glide.Glide.With(this)
                    .Load(url)
                    .Apply(new RequestOptions().Transforms(new FitCenter(this)))
                    .Into(imgDetail);
            }
        }

        private void Txt12_Click(object sender, EventArgs e)
        {
            var url = _fishArea.FishingRightsOwnerURL;
            if (string.IsNullOrEmpty(url)) return;

            if (!url.ToLower().StartsWith("http://") && !url.ToLower().StartsWith("https://"))
            {
                url = "http://" + url;
            }

            // ActionView lets the system pick an app that can show the address.
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            StartActivity(intent);
        }

        /// <summary>
        /// Finds every view, applies the app's fonts and rounded grey backgrounds, and wires the
        /// click handlers. It must run before InitFisharea, because that method writes to these
        /// fields.
        /// </summary>
        private void InitActivity()
        {
            var mainLinLayout = FindViewById<LinearLayout>(Resource.Id.linFishareadetail);
            // Corner radius 20 with a light grey fill; the conditions panel and the filter table
            // below get the same background.
            mainLinLayout.Background = AppUtils.CreateRoundedBackground(20.0f, "#eeeeee");

            _images = FindViewById<LinearLayout>(Resource.Id.linImages);

            _linVoorwaarden = (LinearLayout)FindViewById(Resource.Id.linVoorwaarden);
            _linVoorwaarden.Background = AppUtils.CreateRoundedBackground(20.0f, "#eeeeee");

            _tblFilters = FindViewById<LinearLayout>(Resource.Id.tblFilters);
            _tblFilters.Background = AppUtils.CreateRoundedBackground(20.0f, "#eeeeee");
         
            _headerText = FindViewById<TextView>(Resource.Id.textHeader);
            _headerText.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);
            _headerText.Background = AppUtils.CreateHeader();
            _headerText.Text = "Common_Details".Translate("Detailgegevens");

            _titleText = FindViewById<TextView>(Resource.Id.textViewFishareaName);
            _titleText.SetTypeface(IxvaZoApp.Bold, TypefaceStyle.Normal);

            _infoText = FindViewById<TextView>(Resource.Id.textViewFishareaDescription);
            _infoText.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _dateTitle = FindViewById<TextView>(Resource.Id.txtChangeDate);
            _dateTitle.SetTypeface(IxvaZoApp.Bold, TypefaceStyle.Normal);

            _dateText = FindViewById<TextView>(Resource.Id.txtChangeDateValue);
            _dateText.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _documentTitle = FindViewById<TextView>(Resource.Id.txt8);
            _documentTitle.SetTypeface(IxvaZoApp.Bold, TypefaceStyle.Normal);

            _documentText = FindViewById<TextView>(Resource.Id.txt8_tbr);
            _documentText.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _rightsTitle = FindViewById<TextView>(Resource.Id.txt12);
            _rightsTitle.SetTypeface(IxvaZoApp.Bold, TypefaceStyle.Normal);

            _rightsText = FindViewById<TextView>(Resource.Id.txt12_value);
            _rightsText.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _rightsUrl = FindViewById<TextView>(Resource.Id.txt12_value_url);
            _rightsUrl.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _exceptionsTitle = FindViewById<TextView>(Resource.Id.txt9);
            _exceptionsTitle.SetTypeface(IxvaZoApp.Bold, TypefaceStyle.Normal);

            _exceptionsText = FindViewById<TextView>(Resource.Id.txt9_value);
            _exceptionsText.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _specialTitle = FindViewById<TextView>(Resource.Id.txt13);
            _specialTitle.SetTypeface(IxvaZoApp.Bold, TypefaceStyle.Normal);

            _specialText = FindViewById<TextView>(Resource.Id.txt13_value);
            _specialText.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _pageTitle = FindViewById<TextView>(Resource.Id.txt18);
            _pageTitle.SetTypeface(IxvaZoApp.Bold, TypefaceStyle.Normal);

            _pageText = FindViewById<TextView>(Resource.Id.txt18_value);
            _pageText.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);
         
            // Whole rows are kept in fields so InitFisharea can hide a row together with its text.
            _tbrNachtverblijf = FindViewById<LinearLayout>(Resource.Id.tableRowOvernightstay);
            _tbrDerdeHengel = FindViewById<LinearLayout>(Resource.Id.tableRowThirdRod);
            _tbrNachtvissen = FindViewById<LinearLayout>(Resource.Id.tableRowNightfishing);

            _txtNachtverblijf = FindViewById<TextView>(Resource.Id.text7value2);
            _txtDerdeHengel = FindViewById<TextView>(Resource.Id.text6value2);
            _txtNachtvissen = FindViewById<TextView>(Resource.Id.text7value2_nv);

            _txtNachtverblijf.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);
            _txtDerdeHengel.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);
            _txtNachtvissen.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _txtVoorwaardenViSpas = (TextView) FindViewById(Resource.Id.txtVoorwaardenVISpas);
            _txtVoorwaardenViSpas.Click += ClickViSpas;
            _txtVoorwaardenZeeViSpas = (TextView)FindViewById(Resource.Id.txtVoorwaardenZeeVISpas);
            _txtVoorwaardenKleineViSpas = (TextView)FindViewById(Resource.Id.txtVoorwaardenKleineVISpas);
            _txtVoorwaardenKleineViSpas.Click += ClickKleineViSpas;

            _txtDownloads = (TextView)FindViewById(Resource.Id.txtDownloads);
            _txtDownloads.SetTypeface(IxvaZoApp.Bold, TypefaceStyle.Normal);

            _txtVoorwaardenViSpas.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);
            _txtVoorwaardenZeeViSpas.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);
            _txtVoorwaardenKleineViSpas.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Opens the fixed VISpas conditions address from Constants.
        /// </summary>
        private void ClickViSpas(object sender, EventArgs e)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(Constants.URLVoorwaardenVISpas));
            StartActivity(intent);
        }
        /// <summary>
        /// Opens the fixed Kleine VISpas conditions address from Constants.
        /// </summary>
        private void ClickKleineViSpas(object sender, EventArgs e)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(Constants.URLVoorwaardenKleineVISpas));
            StartActivity(intent);
        }
    }
}
