/*
 * A shared base for portrait activities, holding screen setup, a progress dialog and an alert
 * dialog. OnCreate runs AppUtils.StartedFromOhterApp and initializes Xamarin.Essentials, OnStart
 * reports the screen to AppUtils.Track, and permission results are forwarded to Essentials.
 * ShowProgress and DismissProgress share the _loader field, and ShowAlert keeps at most one alert
 * in _alert. ChangeFocus makes an EditText show its hint as gray placeholder text while it is
 * empty.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using nl.ixvazo.Core;
using System;
using IxvaZo.Core;
using AlertDialog = Android.App.AlertDialog;
using AppCompatActivity = Android.Support.V7.App.AppCompatActivity;
using Color = Android.Graphics.Color;
using Dialog = Android.App.Dialog;

namespace nl.ixvazo
{
    [Activity(Label = "ActivityTemplate", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivityBase : AppCompatActivity
    {
        /// <summary>
        /// The alert currently shown, which ShowAlert dismisses before replacing it.
        /// </summary>
        private AlertDialog _alert;
        /// <summary>
        /// The current progress dialog. ShowProgress writes it and DismissProgress reads it, both
        /// inside RunOnUiThread.
        /// </summary>
        private AlertDialog _loader;

        /// <summary>
        /// The sender must be an EditText, or the cast throws. With Hint "Name": leaving an empty
        /// field sets Text to "Name" in gray_2, and focusing it again clears the text and switches
        /// to gray_3.
        /// </summary>
        public void ChangeFocus(object sender)
        {
            var e = (EditText)sender;

            if(e.HasFocus)
            { 
                e.SetTextColor(AppUtils.GetColor(Resource.Color.gray_3));

                if (e.Text == e.Hint)
                {
                    e.Text = string.Empty;
                }
            }
            else
            {
                // A field holding exactly the hint counts as empty, so the placeholder stays in
                // its lighter color.
                if(e.Text == String.Empty || e.Text == e.Hint)
                {
                    e.SetTextColor(AppUtils.GetColor(Resource.Color.gray_2));
                    e.Text = e.Hint;
                }
                else
                {
                    e.SetTextColor(AppUtils.GetColor(Resource.Color.gray_3));
                }
            }
        }

        /// <summary>
        /// With a header, the layout is set and then the title and up button are configured.
        /// Without one, the action bar is hidden before the layout is set.
        /// </summary>
        protected void SetActivity(int layout, bool header, string t, bool hideBar = false)
        {
            if (header)
            {
                SetContentView(layout);
                TitleColor = Color.White;
                Title = t;
                SupportActionBar.SetDefaultDisplayHomeAsUpEnabled(true);
            }
            else
            {
                SupportActionBar.Hide();
                SetContentView(layout);
            }
        }


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            AppUtils.StartedFromOhterApp(this);

            // Essentials needs this activity and bundle before its APIs are used. It also gets
            // permission results through OnRequestPermissionsResult below.
            Xamarin.Essentials.Platform.Init(this, bundle);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Java class names print as "class nl.ixvazo.X", so stripping the prefix reports
            // "nl.ixvazo.X".
            AppUtils.Track(this, this.Class.ToString().Replace("class ", ""));
        }

        public void ShowProgress(string title = "", string text = "")
        {
            // Builds and shows the dialog on the UI thread, so this can be called from background
            // work. Each call closes the dialog shown before and replaces _loader with a new one.
            RunOnUiThread(() =>
            {
                // These are raw pixels, as SetPadding takes them. The same value pads the dialog
                // on all sides and separates the spinner from the text.
                int dialog_margin = 30;
                // Set up layout.
                var linearLayout = new LinearLayout(this);
                linearLayout.Orientation = Orientation.Horizontal;
                linearLayout.SetPadding(dialog_margin, dialog_margin, dialog_margin, dialog_margin);
                linearLayout.SetGravity(GravityFlags.Center);
                var linearLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent){ Gravity = GravityFlags.Center};
                linearLayout.LayoutParameters = linearLayoutParams;

                // Set up progress bar.
                var progressBar = new ProgressBar(this) { Indeterminate = true };
                progressBar.SetPadding(0, 0, dialog_margin, 0);
                progressBar.LayoutParameters = linearLayoutParams;

                // Set up textview.
                var textViewLayoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent) { Weight = 100 };
                var llMain = new LinearLayout(this) { LayoutParameters = textViewLayoutParams, Orientation = Orientation.Vertical };

                var textViewTitle = new TextView(this) { Text = title };
                textViewTitle.SetTextColor(Color.ParseColor("#000000"));
                textViewTitle.SetTextSize(ComplexUnitType.Sp, 16);
                textViewTitle.SetTypeface(Typeface.DefaultBold, TypefaceStyle.Normal);
                textViewTitle.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                var textViewContent = new TextView(this) { Text = text };
                textViewContent.SetTextColor(Color.ParseColor("#000000"));
                textViewContent.SetTextSize(ComplexUnitType.Sp, 14);
                textViewContent.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                llMain.AddView(textViewTitle);
                llMain.AddView(textViewContent);

                linearLayout.AddView(progressBar);
                linearLayout.AddView(llMain);

                // Show dialog.
                var dialog = new AlertDialog.Builder(this);
                dialog.SetCancelable(true);
                dialog.SetView(linearLayout);
                _loader?.Dismiss();
                _loader = dialog.Create();
                _loader.Show();

                var d = _loader.Window;

                // Once the dialog is shown, its window is set to wrap content so the dialog
                // shrinks to the layout instead of its default width.
                if (d != null)
                {
                    var layoutPams = new WindowManagerLayoutParams();
                    layoutPams.CopyFrom(_loader.Window.Attributes);
                    layoutPams.Width = ViewGroup.LayoutParams.WrapContent;
                    layoutPams.Height = ViewGroup.LayoutParams.WrapContent;
                    _loader.Window.Attributes = layoutPams;
                }
            });
        }

        public void DismissProgress()
        {
            RunOnUiThread(() =>
            {
                // Does nothing when no dialog is showing or the activity is finishing or
                // destroyed. _loader is not cleared, so a later call relies on IsShowing.
                if (_loader != null && _loader.IsShowing && !IsFinishing && !IsDestroyed)
                {
                    _loader.Dismiss();
                }
            });
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials gets the results before the base class so its pending permission requests
            // can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Unlike the progress methods, this does not switch to the UI thread. Callers on
        /// background threads have to post it to the UI thread themselves.
        /// </summary>
        public void ShowAlert(DialogType type, string message = "", Action positive = null, Action negative = null, IDialogInterfaceOnClickListener option = null)
        {
            _alert?.Dismiss();

            _alert = AppUtils.GenerateAlert(this, type, message, positive, negative, option);

            _alert.Show();
        }
    }
}
