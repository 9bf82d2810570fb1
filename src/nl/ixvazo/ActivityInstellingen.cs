/*
 * Android settings screen where the user chooses between a regular and a small fish badge option,
 * keeps a list of badge numbers, and picks one of three languages. InitActivity wires views and
 * handlers once from OnCreate. OnResume copies the session's badges into a local list and renders
 * it. Dialog edits change only that local list, and OnPause writes the option states to stored
 * settings and the list back to the session. The change handlers keep the two badge radios and the
 * three language radios exclusive in code, and taps reach them through their row layouts because
 * the radios themselves are made non-clickable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using nl.ixvazo.Core;
using IxvaZo.Core;
using IxvaZo;
using IxvaZo.BL;
using Xamarin.Essentials;
using AlertDialog = Android.App.AlertDialog;

namespace nl.ixvazo
{
    [Activity(Label = "ActivityInstelling", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ActivityInstellingen : ActivityBase
    {
        private TextView _info;
        private TextView _optionsTitle;
        private TextView _languagesTitle;
        private TextView _listTitle;
        private LinearLayout _listFishBadges;
        private LinearLayout _buttonAdd;
        private LinearLayout _buttonSmallFishBadge;
        private LinearLayout _buttonFishBadge;
        private TextView _titleSmallFishBadge;
        private TextView _titleFishBadge;
        private TextView _titleButtonAdd;
        private AppCompatRadioButton _checkBoxSmallFishBadge;
        private AppCompatRadioButton _checkBoxFishBadge;
        private LinearLayout _list;
        /// <summary>
        /// Local working copy of the badge numbers, edited by the dialogs and only pushed to the
        /// session in SaveSettings.
        /// </summary>
        private List<FishBadge> _fishBadges;
        private AppCompatRadioButton _checkBoxNL;
        private AppCompatRadioButton _checkBoxEN;
        private AppCompatRadioButton _checkBoxDE;
        private TextView _titleNL;
        private TextView _titleDE;
        private TextView _titleEN;

        /// <summary>
        /// Lazily creates an empty list on read, so assigning null (as OnResume does) is a way to
        /// reset it and the next read starts fresh.
        /// </summary>
        public List<FishBadge> FishBadges
        {
            get => _fishBadges ?? (_fishBadges = new List<FishBadge>());
            set => _fishBadges = value;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetActivity(Resource.Layout.activityinstellingen, true, "Settings_Menu".Translate("Menu"), false);
            InitActivity();
        }

        private void InitActivity()
        {
            // info
            _info = FindViewById<TextView>(Resource.Id.activityInstellingen_info);
            _info.Background = AppUtils.CreateRoundedBackground(20, "#014493", false);

            // vispassen:
            var layoutFishBadge = FindViewById<LinearLayout>(Resource.Id.layout_activityInstellingen_VISpas);
            layoutFishBadge.Background = AppUtils.CreateRoundedBackground(20, "#eeeeee", false);
            _optionsTitle = layoutFishBadge.FindViewById<TextView>(Resource.Id.txt_layout_activityInstellingen_VISpas);
            _optionsTitle.Background = AppUtils.CreateHeader();
            _buttonAdd = (LinearLayout)FindViewById(Resource.Id.actInstellingen_buttonAdd);
            _buttonAdd.Click += ButtonAddClick;
            _titleButtonAdd = (TextView)_buttonAdd.FindViewById(Resource.Id.actInstellingen_buttonAdd_title);
            _titleFishBadge = (TextView)FindViewById(Resource.Id.actInstellingen_fishbadge_title);
            _titleSmallFishBadge = (TextView)FindViewById(Resource.Id.actInstellingen_smallFishBadge_title);
            _checkBoxSmallFishBadge = (AppCompatRadioButton)FindViewById(Resource.Id.actInstellingen_checkBoxVispassen);
            // The stored value is the text written by SaveSettings via bool.ToString, e.g. "True",
            // which Convert.ToBoolean parses case-insensitively; a missing setting falls back to
            // "false". Checked is set before the handler is attached so restoring the saved state
            // cannot open the clear-badges dialog.
            _checkBoxSmallFishBadge.Checked = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkKleineVispas", "false"));
            _checkBoxSmallFishBadge.CheckedChange += CheckBoxSmallFishBadgeCheckedChange;
            // Turning off Clickable leaves the row layout registered below as the tap target; its
            // click handler sets the radios.
            _checkBoxSmallFishBadge.Clickable = false;
            _buttonSmallFishBadge = (LinearLayout)FindViewById(Resource.Id.actInstellingen_button_vispassen);
            _buttonSmallFishBadge.Click += OnButtonSmallFishBadgeClick;
            _checkBoxFishBadge = (AppCompatRadioButton)FindViewById(Resource.Id.actInstellingen_checkBoxVispas);
            _checkBoxFishBadge.Checked = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkVispas", "false"));
            _checkBoxFishBadge.CheckedChange += CheckBoxFishBadgeCheckedChange;
            _checkBoxFishBadge.Clickable = false;
            _buttonFishBadge = (LinearLayout)FindViewById(Resource.Id.actInstellingen_button_vispas);
            _buttonFishBadge.Click += OnButtonFishBadgeClick;

            // languages
            var layoutLanguages = FindViewById<LinearLayout>(Resource.Id.activityInstellingen_talen);
            layoutLanguages.Background = AppUtils.CreateRoundedBackground(20, "#eeeeee", false);
            _languagesTitle = layoutLanguages.FindViewById<TextView>(Resource.Id.txt_layout_talen_instellingen);
            _languagesTitle.Background = AppUtils.CreateHeader();
            _titleNL = (TextView)FindViewById(Resource.Id.actInstellingen_talen_title_nl);
            _checkBoxNL = (AppCompatRadioButton)FindViewById(Resource.Id.actInstellingen_talen_checkbox_nl);
            _checkBoxNL.Tag = "nl";
            _checkBoxNL.Clickable = false;
            // The initial check is applied before CheckedChange is subscribed, so setup does not
            // run OnLanguageChecked, which would write UserInfo.Language and call
            // UpdateTranslations before the list title view below is found.
            if (UserInfo.Language == "nl")
            {
                _checkBoxNL.Checked = true;
            }
            _checkBoxNL.CheckedChange += OnLanguageChecked;

            _titleEN = (TextView)FindViewById(Resource.Id.actInstellingen_talen_title_en);
            _checkBoxEN = (AppCompatRadioButton)FindViewById(Resource.Id.actInstellingen_talen_checkbox_en);
            _checkBoxEN.Tag = "en";
            _checkBoxEN.Clickable = false;
            if (UserInfo.Language == "en")
            {
                _checkBoxEN.Checked = true;
            }
            _checkBoxEN.CheckedChange += OnLanguageChecked;

            _titleDE = (TextView)FindViewById(Resource.Id.actInstellingen_talen_title_de);
            _checkBoxDE = (AppCompatRadioButton)FindViewById(Resource.Id.actInstellingen_talen_checkbox_de);
            _checkBoxDE.Tag = "de";
            _checkBoxDE.Clickable = false;
            if (UserInfo.Language == "de")
            {
                _checkBoxDE.Checked = true;
            }
            _checkBoxDE.CheckedChange += OnLanguageChecked;

            // OnLanguageChecked unchecks every radio in this list except the sender, so all three
            // must be added for the languages to stay exclusive.
            _languageRadioButtons.Add(_checkBoxNL);
            _languageRadioButtons.Add(_checkBoxEN);
            _languageRadioButtons.Add(_checkBoxDE);

            var nlButton = (LinearLayout)this.FindViewById(Resource.Id.actInstellingen_talen_layout_nl);
            // Each language row gets the same handler, which reaches the radio through the row's
            // view nesting.
            nlButton.Click += ToggleCheckBox;
            var enButton = (LinearLayout)this.FindViewById(Resource.Id.actInstellingen_talen_layout_en);
            enButton.Click += ToggleCheckBox;
            var deButton = (LinearLayout)this.FindViewById(Resource.Id.actInstellingen_talen_layout_de);
            deButton.Click += ToggleCheckBox;

            // fishbadge nummers
            _list = FindViewById<LinearLayout>(Resource.Id.layout_actInstellingen_ListVISpassen);
            _list.Background = AppUtils.CreateRoundedBackground(20, "#eeeeee", false);
            _listTitle = _list.FindViewById<TextView>(Resource.Id.txt_layout_actInstellingen_ListVISpassen);
            _listTitle.Background = AppUtils.CreateHeader();
            _listFishBadges = (LinearLayout)FindViewById(Resource.Id.layout_actInstellingen_ListVISpassen_vispassen);

            // Runs after every view is found because it writes text into views from all three
            // sections.
            UpdateTranslations();
        }

        /// <summary>
        /// Expects the row layout's first child to be a ViewGroup whose first child is the radio;
        /// any other shape is ignored silently. Checking the radio fires OnLanguageChecked, which
        /// does the real work.
        /// </summary>
        private void ToggleCheckBox(object sender, EventArgs e)
        {
            if (!(sender is LinearLayout parentLayout))
            {
                return;
            }

            if (!(parentLayout.GetChildAt(0) is ViewGroup childLayout))
            {
                return;
            }

            if (childLayout.GetChildAt(0) is AppCompatRadioButton radio)
            {
                radio.Checked = true;
            }
        }

        /// <summary>
        /// Filled in InitActivity with the NL, EN and DE radios; the initializer ensures the list
        /// exists before then.
        /// </summary>
        private readonly List<AppCompatRadioButton> _languageRadioButtons = new List<AppCompatRadioButton>();
        
        private void OnLanguageChecked(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Unchecking the other radios below re-enters this handler with IsChecked false, and
            // this early return ends those nested calls.
            if (!e.IsChecked)
            {
                return;
            }

            var radio = sender as AppCompatRadioButton;
            // The Tag holds the language code set in InitActivity ("nl", "en" or "de"); a radio
            // without one changes nothing.
            if (string.IsNullOrWhiteSpace(radio?.Tag?.ToString()))
            {
                return;
            }

            var toUncheck = _languageRadioButtons
                .Where(r => r != radio);

            foreach (var other in toUncheck)
            {
                other.Checked = false;
            }

            // Stores the tag as the active language, then refreshes every label so the screen
            // switches at once, e.g. tapping the DE row sets "de" and redraws the titles.
            UserInfo.Language = radio?.Tag?.ToString();
            UpdateTranslations();
        }

        private void UpdateTranslations()
        {
            AppUtils.SetInstelling(this, "txtLocatie", ""); // removes location-data for sure. (to ensure the correct language is displayed on ActivityKaart)

            // Toolbar titles
            Title = "Home_Settings".Translate("Menu");

            // Info tekst
            _info.Text = "FishBadges_Info".Translate("Door uw VISpasnummer(s) hieronder in te voeren kunt u op de kaart meteen zien waar u wel of niet mag vissen.");
            _optionsTitle.Text = "FishBadges_Settings".Translate("VISpas instellingen:");
            _titleFishBadge.Text = "FishBadges_Option_FishingCard".Translate("Ik heb een VISpas(nummer):");
            _titleSmallFishBadge.Text = "FishBadges_Option_SmallCard".Translate("Ik heb een kleine VISpas");
            _titleButtonAdd.Text = "FishBadges_Option_Add".Translate("VISpas nummer toevoegen");

            _languagesTitle.Text = "FishBadges_Lang_Title".Translate("Taalinstellingen:");
            _titleNL.Text = "FishBadges_Option_Lang_NL".Translate("Nederlands");
            _titleEN.Text = "FishBadges_Option_Lang_EN".Translate("Engels");
            _titleDE.Text = "FishBadges_Option_Lang_DE".Translate("Duits");

            _listTitle.Text = "FishBadges_ConnectedCardNumber".Translate("Reeds gekoppelde VISpasnummers:");
        }

        /// <summary>
        /// Unchecking the regular option first and then checking the small one fires
        /// CheckBoxSmallFishBadgeCheckedChange, which may ask to clear existing badge numbers.
        /// </summary>
        private void OnButtonSmallFishBadgeClick(object sender, EventArgs e)
        {
            _checkBoxFishBadge.Checked = false;
            _checkBoxSmallFishBadge.Checked = true;
        }

        private void OnButtonFishBadgeClick(object sender, EventArgs e)
        {
            _checkBoxFishBadge.Checked = true;
            _checkBoxSmallFishBadge.Checked = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Saving on pause is the only point where radio states and badge edits leave this
            // screen.
            SaveSettings("OnPause");
        }

        /// <summary>
        /// The argument is only appended to the label passed to Session.SaveFishbadges.
        /// </summary>
        private void SaveSettings(string savedFrom = "")
        {
            // Instellingen:
            AppUtils.SetInstelling(this, "chkKleineVispas", _checkBoxSmallFishBadge.Checked.ToString());
            AppUtils.SetInstelling(this, "chkVispas", _checkBoxFishBadge.Checked.ToString());

            // Visakaarten:
            Session.FishBadges = null;
            FishBadges.ForEach(item => { Session.FishBadges.Add(new FishBadge { Id = item.Id }); });

            Session.SaveFishbadges("Settings | " + savedFrom);
        }

        private void CheckBoxFishBadgeCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            AppUtils.Log("VISPAS = " + _checkBoxFishBadge.Checked);
            // Only the transition to checked matters; unchecking this radio from the other handler
            // just logs and returns here.
            if (!_checkBoxFishBadge.Checked)
            {
                return;
            }

            // Clearing the small option keeps the two options exclusive; re-setting this radio to
            // true does not raise another change, because its state is already true.
            _checkBoxSmallFishBadge.Checked = false;
            _checkBoxFishBadge.Checked = true;
        }

        private void CheckBoxSmallFishBadgeCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (_checkBoxSmallFishBadge.Checked)
            {
                _checkBoxFishBadge.Checked = false;
                _checkBoxSmallFishBadge.Checked = true;
            }

            // Choosing the small option while numbers exist shows a confirmation: yes clears the
            // list through OnYesRemoveAllClicked, no unchecks both options through OnNoClicked.
            if (_checkBoxSmallFishBadge.Checked && FishBadges.Count > 0)
            {
                ShowAlert(DialogType.CLEAR_FISHBADGES_KLEINEVISPAS_DIALOG_ID, "", OnYesRemoveAllClicked, OnNoClicked, null);
            }
        }

        private void ButtonAddClick(object sender, EventArgs e)
        {
            // Index -1 tells AlertFishBadge to add a new entry instead of editing one.
            AlertFishBadge(-1);
        }

        private void ShowFishBadges()
        {
            var indexAdd = 0;
            // Any stored number forces the regular option on and unchecks the small option. The
            // small option is unchecked first, so checking the regular one cannot trigger the
            // clear-all dialog.
            if (FishBadges.Count > 0)
            {
                _checkBoxSmallFishBadge.Checked = false;
                _checkBoxFishBadge.Checked = true;
                _list.Visibility = ViewStates.Visible;
            }
            else
            {
                _list.Visibility = ViewStates.Gone;
            }
            // The rows are rebuilt from scratch on every call, so each add, edit or delete
            // re-renders the whole list.
            _listFishBadges.RemoveAllViews();

            foreach (var item in FishBadges)
            {
                var view = (LinearLayout)Android.Views.LayoutInflater.From(this).Inflate(Resource.Layout.activityinstellingen_listitem, _listFishBadges, false);
                var text = (TextView)view.FindViewById(Resource.Id.txt_listitem_activityinstellingen_vispasnummer);
                text.Text = item.Id;
                var edit = (ImageView)view.FindViewById(Resource.Id.img_listitem_activityinstellingen_vispasnummer_aanpassen);
                // The row's list position is stored as text in ContentDescription, and the click
                // handlers parse it back, e.g. the third row carries "2" and its edit icon calls
                // AlertFishBadge(2).
                edit.ContentDescription = indexAdd.ToString();
                edit.Click += (sender, args) => AlertFishBadge(Convert.ToInt32((sender as ImageView)?.ContentDescription));
                var delete = (ImageView)view.FindViewById(Resource.Id.img_listitem_activityinstellingen_vispasnummer_verwijderen);
                delete.ContentDescription = indexAdd.ToString();
                delete.Click += (sender, args) => DeleteFishBadge(Convert.ToInt32((sender as ImageView)?.ContentDescription));
                var lijn = view.FindViewById<View>(Resource.Id.listitem_activityinstellingen_vispasnummer_lijn);
                // The separator line is hidden on the first row and shown on every later row, so
                // lines appear only between entries.
                lijn.Visibility = ViewStates.Invisible;
                if (indexAdd > 0)
                {
                    lijn.Visibility = ViewStates.Visible;
                }
                _listFishBadges.AddView(view);
                indexAdd++;
            }
        }

        /// <summary>
        /// Holds the position chosen for deletion while the confirmation dialog is open;
        /// OnYesRemoveClicked reads it and sets it back to -1.
        /// </summary>
        private int _index;

        private void DeleteFishBadge(int index)
        {
            _index = index;
            ShowAlert(DialogType.VERWIJDER_FISHBADGE_DIALOG_ID, "", OnYesRemoveClicked, OnNothingClicked, null);
        }

        /// <summary>
        /// An index of -1 opens an empty input that appends a new badge, and any other index
        /// pre-fills and overwrites that entry. The text is taken as entered. Cancel leaves the
        /// list unchanged.
        /// </summary>
        public void AlertFishBadge(int index)
        {
            var dialog = new AlertDialog.Builder(this);
            dialog.SetTitle("FishBadgeInput_Alert_Title".Translate("Voer uw VISpasnummer in:"));

            var input = (EditText)LayoutInflater.From(this).Inflate(Resource.Layout.activityinstellingen_vispasinput, null, false);
            if (index != -1)
            {
                input.Text = FishBadges[index].Id;
            }
            dialog.SetView(input);

            dialog.SetPositiveButton("Common_Ok".Translate("Ok"), (sender, args) =>
            {
                if (index != -1)
                {
                    FishBadges[index].Id = input.Text;
                }
                else
                {
                    var visaKaart = new FishBadge { Id = input.Text };
                    FishBadges.Add(visaKaart);
                }
                // The list is redrawn before the options are set; with at least one badge,
                // ShowFishBadges already checks the regular option, and the lines after it repeat
                // that choice.
                ShowFishBadges();
                dialog.Dispose();

                _checkBoxFishBadge.Checked = true;
                _checkBoxSmallFishBadge.Checked = false;
            });

            dialog.SetNegativeButton("Common_Cancel".Translate("Annuleren"), (sender, args) => { });

            dialog.Show();
        }

        private void OnNoClicked()
        {
            // Declining the clear-all prompt leaves neither option checked and keeps the numbers.
            _checkBoxFishBadge.Checked = false;
            _checkBoxSmallFishBadge.Checked = false;
        }

        private void OnYesRemoveClicked()
        {
            // A -1 here means no position is pending, so nothing is removed but the list is still
            // redrawn.
            if (_index != -1)
            {
                FishBadges.RemoveAt(_index);
                _index = -1;
            }
            ShowFishBadges();
        }

        private void OnYesRemoveAllClicked()
        {
            // After clearing, ShowFishBadges hides the list section because the count is zero.
            FishBadges.Clear();
            ShowFishBadges();
        }

        /// <summary>
        /// Serves as the no-action callback for the single-delete confirmation.
        /// </summary>
        private static void OnNothingClicked()
        {
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Visakaarten:
            FishBadges = null;
            Session.FishBadges.ForEach(item => { FishBadges.Add(new FishBadge { Id = item.Id }); });
            ShowFishBadges();
        }
    }
}
