/*
 * Shows a checklist of map filters and writes the chosen states back when the apply button is
 * pressed. OnCreate fills two containers: the first gets up to eight point-group rows from
 * DataManager.PoiGroupFilter followed by one fish-spot row, and the second gets the water rows.
 * Each row's checkbox carries its filter key in ContentDescription and starts from
 * Session.Filters, except the fish-spot row, which reads and writes a stored setting instead. Any
 * checkbox toggle sets Session.FilterChanged, which OnResume clears. OnSave copies the checkbox
 * states only when that flag is set, then reports Ok or Canceled to the caller and closes.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using System;
using nl.ixvazo.Core;
using System.Linq;
using IxvaZo;
using IxvaZo.BL;
using IxvaZo.DAL;
using static Android.Widget.CompoundButton;

namespace nl.ixvazo
{
    /// <summary>
    /// With NoHistory the activity is not kept in the back stack once the user leaves it.
    /// </summary>
    [Activity(Label = "ActivityFilter", NoHistory = true, Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityFilter : ActivityBase
    {
        /// <summary>
        /// Display texts for the point-group rows, paired with DataManager.PoiGroupFilter.Items by
        /// position, so the first item gets the first text; the eight entries set the limit used by
        /// the TakeWhile in OnCreate.
        /// </summary>
        public readonly string[] ItemsTranslates = { "Map_Filter_8564".Translate("Vissteiger of visstoep"),
                                                        "Map_Filter_8565".Translate("Aangepaste visstek"),
                                                        "Map_Filter_13364".Translate("Trailerhelling"),
                                                        "Map_Filter_13363".Translate("Winkel met hengelsport"),
                                                        "Map_Filter_16705".Translate("Zeeaas-adres"),
                                                        "Map_Filter_13365".Translate("Visbootjesverhuur"),
                                                        "Map_Filter_13366".Translate("Zee opstapschip/charter"),
                                                        "Map_Filter_13370".Translate("Forelvisvijver")
                                                        };


        /// <summary>
        /// Holds the point-group rows followed by the fish-spot row; OnSave relies on the fish-spot
        /// row being the last child.
        /// </summary>
        private LinearLayout _filter;
        /// <summary>
        /// Holds the water rows, which OnSave reads back by position.
        /// </summary>
        private LinearLayout _filterWater;
        private LinearLayout _buttonSave;

        /// <summary>
        /// Checkbox tint shared by every row; it is built in OnCreate before any row is added so
        /// AddFilter and AddFilterFishSpot can assign it.
        /// </summary>
        private ColorStateList _colorStateList;

        private TextView _buttonSaveTitle;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // InitActivity must run before any row is added, because it looks up and empties the
            // containers that AddFilter and AddFilterFishSpot fill.
            SetActivity(Resource.Layout.ActivityFilter, false, "", false);
            InitActivity();

            // Both the unchecked and checked states map to white, so the box keeps the same tint
            // in either state.
            _colorStateList = new ColorStateList(
                new[]
                {
                    new[] {-Android.Resource.Attribute.StateChecked}, // unchecked
                    new[] {Android.Resource.Attribute.StateChecked}  // checked
                },
                new[]
                {
                    (int) Android.Graphics.Color.White,
                    (int) Android.Graphics.Color.White
                }
            );

            // Alpha 230 of 255 gives a nearly opaque black backdrop behind the filter list.
            var colorDrawable = new ColorDrawable(Android.Graphics.Color.Black) { Alpha = 230 };
            var filterLayout = FindViewById<LinearLayout>(Resource.Id.linFilter);
            filterLayout.Background = colorDrawable;

            //fill filters
            int i = 0;
            // A failure while building the group rows is swallowed; rows already added stay and
            // the fish-spot and water rows below are still built.
            try
            {
                if (DataManager.PoiGroupFilter.Items != null)
                {
                    // TakeWhile stops once i passes 7, so at most eight items get a row. Because i
                    // counts every item visited, including any whose key AddFilter skips, each
                    // item stays paired with the text at its own position.
                    foreach (var item in DataManager.PoiGroupFilter.Items.TakeWhile(item => i <= 7))
                    {
                        // The item's ExternalId as text is the key looked up in Session.Filters.
                        AddFilter(_filter, ItemsTranslates[i], item.PinImage, item.ExternalId.ToString());
                        i += 1;
                    }
                }
            }
            catch (Exception)
            {
                //ignore the error
            }
            

            //fishspot filter
            AddFilterFishSpot(_filter);

            //filterwater
            AddFilter(_filterWater, "Map_NightFishing".Translate("Nachtviswateren"), "pin_water1", "water1");
            AddFilter(_filterWater, "Map_ThirdRod".Translate("Derde hengel wateren"), "pin_water2", "water2");
            AddFilter(_filterWater, "Map_Lodging".Translate("Wateren met nachtverblijf"), "pin_water3", "water3");

        }

        private void InitActivity()
        {
            _filterWater = (LinearLayout)FindViewById(Resource.Id.linFilterWater);
            // Emptying the containers first leaves each holding only the rows generated in
            // OnCreate.
            _filterWater.RemoveAllViews();

            _filter = (LinearLayout)FindViewById(Resource.Id.linFilter);
            _filter.RemoveAllViews();

            _buttonSave = (LinearLayout)FindViewById(Resource.Id.linButtonSave);
            _buttonSave.Background = AppUtils.CreateButton(AppUtils.CustomButtonType.Orange);
            // Tapping the apply button runs OnSave.
            _buttonSave.Click+= OnSave;

            _buttonSaveTitle = (TextView)_buttonSave.FindViewById(Resource.Id.textFilter);
            _buttonSaveTitle.SetTypeface(IxvaZoApp.Medium, TypefaceStyle.Normal);
            _buttonSaveTitle.Text = "Map_Filter_Apply".Translate("Filter toepassen");
        }

        private void OnSave(object sender, EventArgs e)
        {
            // FilterChanged is true only after a checkbox was toggled since the last OnResume;
            // otherwise nothing is written and the caller gets Canceled.
            if (Session.FilterChanged)
            {
                //filter / cats
                if (_filter != null)
                {
                    // ChildCount - 1 stops before the last child, the fish-spot row handled below.
                    // Example: eight group rows plus the fish-spot row give ChildCount 9, so i
                    // runs from 0 to 7.
                    for (int i = 0; i < _filter.ChildCount - 1; i++)
                    {
                        var filterLayout = (LinearLayout) _filter.GetChildAt(i);
                        var chkFilter = (AppCompatCheckBox)filterLayout?.FindViewById(Resource.Id.chkFilter);
                        if (chkFilter == null)
                            return;

                        // filter
                        if (Session.Filters.ContainsKey(chkFilter.ContentDescription))
                        {
                            Session.Filters[chkFilter.ContentDescription] = chkFilter.Checked;
                        }
                    }
                }
                    
                //fishspot filters
                var tblFilterRowFishSpot = (LinearLayout)_filter?.GetChildAt(_filter.ChildCount - 1);
                AppCompatCheckBox chkFilterFisSpot = (AppCompatCheckBox)tblFilterRowFishSpot?.FindViewById(Resource.Id.chkFilter);
                if (chkFilterFisSpot == null)
                    return;
                // The fish-spot choice is stored as the text of the bool, under the same setting
                // name AddFilterFishSpot reads at start.
                AppUtils.SetInstelling(this, "chkVisstekken", chkFilterFisSpot.Checked.ToString());
       

                //filter water
                for (int i = 0; i < 3; i++)
                {
                    // Index 0 to 2 matches the three water rows added in OnCreate.
                    var filterLayout= (LinearLayout)_filterWater?.GetChildAt(i);
                    var chkFilter = (AppCompatCheckBox)filterLayout?.FindViewById(Resource.Id.chkFilter);
                    if (chkFilter == null)
                        return;

                    // filter
                    if (Session.Filters.ContainsKey(chkFilter.ContentDescription))
                    {
                        Session.Filters[chkFilter.ContentDescription] = chkFilter.Checked;
                    }
                }

                // Persists the updated Session.Filters before the Ok result is returned along with
                // the launching intent.
                Session.SaveFilters(this);
                SetResult(Result.Ok, Intent);
            }
            else
            {
                SetResult(Result.Canceled, Intent);
            }

            // Finish runs in both branches, so the screen closes once the choice is recorded.
            Finish();
        }

        /// <summary>
        /// Builds one row for key id with label text and the drawable named img. It is added to
        /// view only when Session.Filters already holds id, so unknown keys produce no row. The
        /// change handler is attached after Checked is set, so loading the stored state does not
        /// mark the filter as changed.
        /// </summary>
        private void AddFilter(ViewGroup view, string text, string img, string id)
        {
            var inflater = LayoutInflater.From(this);
            var header = (LinearLayout)inflater.Inflate(Resource.Layout.ActivityFilterRow, _filter, false);

            var chkFilter = (AppCompatCheckBox)header.FindViewById(Resource.Id.chkFilter);
            var imgItem = (ImageView)header.FindViewById(Resource.Id.imgFilterItem);
            var txtFilter = (TextView)header.FindViewById(Resource.Id.txtFilter);

            // fill filter
            if (Session.Filters.ContainsKey(id))
            {
                chkFilter.ContentDescription = id;              
                chkFilter.SupportButtonTintList = _colorStateList;
                chkFilter.Checked = Session.Filters[id];
                chkFilter.CheckedChange += OnFilterCheckChange;
                txtFilter.Text = text;
                // Looks up the drawable resource by its name in this app's package.
                var resourceId = this.Resources.GetIdentifier(img, "drawable", this.PackageName);
                imgItem.SetImageDrawable(this.Resources.GetDrawable(resourceId, theme: null));
                view.AddView(header);
            }
        }

        /// <summary>
        /// Builds the fish-spot row. Unlike AddFilter, it always adds the row, takes its starting
        /// state from the stored setting with false as the default, and gives the checkbox a fixed
        /// ContentDescription that OnFilterCheckChange recognises.
        /// </summary>
        private void AddFilterFishSpot(LinearLayout tbl)
        {
            var inflater = LayoutInflater.From(this);
            var header = (LinearLayout)inflater.Inflate(Resource.Layout.ActivityFilterRow, _filter, false);

            var chkFilter = (AppCompatCheckBox)header.FindViewById(Resource.Id.chkFilter);
            var imgItem = (ImageView)header.FindViewById(Resource.Id.imgFilterItem);
            var txtFilter = (TextView)header.FindViewById(Resource.Id.txtFilter);
            
            // fill filter
            chkFilter.ContentDescription = "11144";
            chkFilter.SupportButtonTintList = _colorStateList;
            // The setting holds the text written by bool.ToString in OnSave, which
            // Convert.ToBoolean parses back.
            chkFilter.Checked = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkVisstekken", "false"));
            chkFilter.CheckedChange += OnFilterCheckChange;
            txtFilter.Text = "Map_Filter_Title".Translate("Visstekken (gebruikers)");
            var resourceId = this.Resources.GetIdentifier("pin_visstek", "drawable", this.PackageName);
            imgItem.SetImageDrawable(this.Resources.GetDrawable(resourceId, theme: null));
            tbl.AddView(header);
        }

        /// <summary>
        /// A toggle in either direction marks the filter as changed. Turning the fish-spot checkbox
        /// on also shows a notice whose single button only closes it.
        /// </summary>
        private void OnFilterCheckChange(object sender, CheckedChangeEventArgs e)
        {
            Session.FilterChanged = true;

            if (sender is AppCompatCheckBox button)
                if (button.ContentDescription == "11144" && button.Checked)
                {
                    new AlertDialog.Builder(this)
                        .SetTitle("Map_Warning_FishingSpot_Title".Translate("Let op:"))
                        .SetMessage("Map_FishingSpot_Body".Translate(
                            "Visstekken zijn aangemaakt door gebruikers en geven niet aan of je er wel of niet mag vissen. Klik hiervoor op het water zelf."))
                        .SetPositiveButton("Common_Ok".Translate("Ok"), (IDialogInterfaceOnClickListener)null)
                        .Show();
                }
        }

        protected override void OnResume()
        {
            // Runs after OnCreate has built the rows and each time the screen returns, so only
            // toggles made while it is shown count for OnSave.
            base.OnResume();
            //set filter off
            Session.FilterChanged = false;
        }
    }
}
