/*
 * Shows a searchable list of FishArea records and opens a detail screen for the row that is
 * tapped. InitActivity wires up the search box and the list. When the view attaches, a progress
 * dialog appears and SetLijst loads the unfiltered list; after that, each text change runs
 * SetLijst again with the typed text. SetLijst stores the latest search in _search, so results of
 * an older query that arrive late are dropped. Tapping a row passes that row's Id to
 * ActivityFisharea.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using Android.Graphics.Drawables;

using IxvaZo.Adapters;
using static IxvaZo.Util;

using IxvaZo.BL;
using IxvaZo.DAL;

using IxvaZo;
using nl.ixvazo.Core;

namespace nl.ixvazo
{
	[Activity(Label = "ActivityLijst", Theme = "@style/MyTheme", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class ActivityLijst : ActivityBase
	{
        private EditText tbxZoeken;
        private FishAreaAdapter listAdapter;
        private ListView lstVisstekken;
        /// <summary>
        /// Most recent search text given to SetLijst; the UI callback compares against it to drop
        /// results of a query that a newer one replaced.
        /// </summary>
        private string _search;

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            SetActivity(Resource.Layout.activity_lijst, true, "Home_Button_WaterList".Translate("Lijst met alle wateren"));

            InitActivity();
        }
        private void InitActivity()
        {
            tbxZoeken = (EditText)FindViewById(Resource.Id.tbxZoeken);
            tbxZoeken.AfterTextChanged += TbxZoeken_AfterTextChanged;
            tbxZoeken.FocusChange += TbxZoeken_FocusChange;
            tbxZoeken.Hint = "List_Options_Search".Translate("Zoek een water...");
            // The handler is already attached, but the text now equals the hint, so
            // TbxZoeken_AfterTextChanged skips the search and the hint serves as placeholder text.
            tbxZoeken.Text = tbxZoeken.Hint;

            lstVisstekken = FindViewById<ListView>(Resource.Id.lstVisstekken);
            lstVisstekken.DividerHeight = 1;
            lstVisstekken.ItemClick += LstVisstekken_ItemClick;
        }

        public async override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            this.ShowProgress("Loader_Progress_Title".Translate("Gegevens laden"), "Loader_Progress_Body".Translate("Even geduld a.u.b. ..."));

            // An empty search text loads the unfiltered list; SetLijst dismisses the progress
            // dialog whether or not the load succeeds.
            await SetLijst("");
        }
        /// <summary>
        /// The query runs on a worker thread and only the adapter swap goes back to the UI thread.
        /// Any exception is swallowed, so a failed search leaves the previous list on screen.
        /// A search that a later one overtook leaves the list alone.
        /// </summary>
        private async Task SetLijst(string search)
        {
            _search = search;
            await Task.Run(() =>
           {
               try
               {
                   List<FishArea> items = DataManager.GetFishAreaBySearch(search);
                   if (items != null)
                   {

                       this.RunOnUiThread(() =>
                       {
                           // Example: typing "a" and then "ab" starts two queries; if the "a"
                           // query finishes last, _search is already "ab", so its items are
                           // discarded.
                           if (search != _search) return;
                           listAdapter = new FishAreaAdapter(this, items);
                           lstVisstekken.Adapter = listAdapter;

                           this.DismissProgress();

                       });
                   }

               }
               catch (Exception)
               {

               }
               finally
               {
                   // Runs on the worker thread after every attempt, including when the query
                   // returned null or threw, so the dialog never stays open.
                   DismissProgress();
               }
           });         

        }

        private void TbxZoeken_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            ChangeFocus(sender);
        }
        private async void TbxZoeken_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            // No search runs before the first load has created listAdapter, and none runs while
            // the box still shows the hint text.
            if (tbxZoeken != null && tbxZoeken.Text != tbxZoeken.Hint && listAdapter != null)
            {
                await SetLijst(tbxZoeken.Text);
                this.RunOnUiThread(() =>
                {
                });
            }
        }

        private void LstVisstekken_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes the adapter that the most recent completed search installed.
            FishArea item = listAdapter.GetItemAtPosition(e.Position);

            Intent nextActivity = new Intent();
            nextActivity.SetClass(this, typeof(ActivityFisharea));
            nextActivity.PutExtra("area_id", item.Id);
            StartActivity(nextActivity);
        }
    }
}
