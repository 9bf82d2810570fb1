/*
 * Shows a Google map of fishing waters, fishing spots and points of interest inside the visible
 * region, and opens a detail screen when one of them is tapped. OnCreate sets the layout, wires
 * the views and asks the MapView for its map. When the map arrives, the location permission is
 * checked and InitKaart puts the camera at the start point. The first camera change takes a
 * snapshot of the view and calls LoadData, which stores the visible bounds in _boundingBox and
 * queues LoadOverlays; LoadOverlays clears the map and redraws areas, spots and markers from the
 * database. Later camera moves only show the refresh button, and ButtonLoadClick compares the
 * saved _current* snapshot with the live camera to decide whether to reload. Markers carry a type
 * letter plus id in their snippet, and map taps are tested against _lstFishAreas; both feed the
 * detail screens, while Core.Session filters shape what gets loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Gms.Common;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using IxvaZo;
using IxvaZo.BL;
using IxvaZo.DL;
using Color = Android.Graphics.Color;
using static IxvaZo.TranslateExtensions;
using Xamarin.Essentials;
using nl.ixvazo.Core;
using IxvaZo.Core;

namespace nl.ixvazo
{
    /// <summary>
    /// Portrait-only activity that other components may start with a plain view intent. It reads
    /// the extras "gps", "lat", "lon" and "external".
    /// </summary>
    [Activity(Label = "ActivityKaart", Theme = "@style/MyTheme", ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault })]
    public class ActivityKaart : ActivityBase
    {


        private MapView _mapView;
        private GoogleMap _map;
        // Stays true until the first camera change, so the automatic snapshot and data load in
        // OnCameraChanged happen once; after that, camera moves only reveal the refresh button.
        private bool _init = true;
        // Last known device position, taken from Geolocation or from the map's location layer.
        // While it is null, LocateGps returns without moving the camera.
        private LatLng _myLocation;
        private LinearLayout _layoutLegenda;
        private LinearLayout _layoutMap;
        private LinearLayout _buttonLoad, _buttonPosition, _buttonMapType, _buttonLegenda;
        private TextView _buttonLoadTitle;
        private LinearLayout _listLegenda;
        private LinearLayout _legendaArea;
        private TextView _textFilter;
        // Visible bounds at the time of the last LoadData, shared by AddFishAreas, AddFishingSpots
        // and AddVoorzieningen. It is null until the first load, and AddFishingSpots checks for
        // that.
        private Boundingbox _boundingBox;
        // Snapshot of the camera target, the visible corners and the zoom, written by
        // SetCurrentMapValues. ButtonLoadClick compares it with the live camera to tell whether
        // the view has moved since the last snapshot.
        private LatLng _currentCenter;
        private LatLng _currentSouthwest;
        private LatLng _currentNortheast;
        private float _currentZoomLevel;
        private double _latitude, _longitude;
        // Marker position for the external point; it is copied from the start coordinates only
        // when the "external" extra is true.
        private double _latitudeExternal, _longitudeExternal;
        private bool _boolExternal;
        // _showFishingSpots comes from the "chkVisstekken" setting and is re-read after the filter
        // screen returns. _useGps comes from the "gps" extra, which defaults to true.
        private bool _showFishingSpots, _useGps;
        // requestcode zorgt ervoor dat terugkomend resultaat weer gekoppled kan worden aan activiteit
        private const int FilterRequestCode = 2;

        // These three flags are read from settings in InitActivity. They choose the legend texts
        // and are passed to getFishingPermission when polygons are coloured.
        private bool _boolKleineVispas;
        private bool _boolZeeVispas;
        private bool _boolVispas;

        // Fish areas from the most recent AddFishAreas query, used by HandleMapClick to hit-test
        // taps. When the query returns null or the zoom is below 13, the previous list is kept.
        private List<FishArea> _lstFishAreas;
        // Bridges the map-type dialog's item click to MapTypeClicked, passing the chosen item
        // index.
        private MyClickListener _optionClickListener;
        // Order matters here: SetActivity finds _textFilter, which InitActivity then styles, and
        // the listener must exist before the map-type dialog can be opened.
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetActivity(Resource.Layout.activitykaart, "");

            // With "gps" false, the device position is still fetched in StartListening, but the
            // camera is not moved to it.
            _useGps = Intent.GetBooleanExtra("gps", true);
            if (!_useGps && !string.IsNullOrEmpty(Intent.GetStringExtra("locatie")))
            {
                var zoek = Intent.GetStringExtra("locatie");
            }
            // Placeholder values; InitKaart replaces them from the "lat"/"lon" extras once the map
            // is ready.
            _latitude = 0;
            _longitude = 0;

            _optionClickListener = new MyClickListener(MapTypeClicked);

            InitActivity(bundle);
        }

        // Runs from the map-ready handler as async void, so InitKaart continues without waiting.
        // Only on Granted does it fetch a position once and turn on the map's location layer. The
        // built-in location button is hidden because the layout's own position button calls
        // LocateGps. Without permission, _myLocation stays null.
        private async void CheckPermissions()
        {
            var status = await AppUtils.CheckPermissions(this);
            if (status == PermissionStatus.Granted)
            {
                await StartListening();

                // _map is checked again after the awaits because this method runs on after the
                // map-ready handler has returned.
                if (_map != null)
                {
                    _map.MyLocationEnabled = true;
                    _map.UiSettings.MyLocationButtonEnabled = false;
                    _map.MyLocationChange += OnMyLocationChange;
                }
                
            }
        }

        // Makes a single location request at best accuracy rather than subscribing to updates;
        // later updates come from OnMyLocationChange. Every failure is swallowed, and only a
        // disabled location feature leads to AppUtils.CheckGpsEnabled.
        private async Task StartListening()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Best);
                Xamarin.Essentials.Location location = await Xamarin.Essentials.Geolocation.GetLocationAsync(request);

                if (location != null)
                {
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");

                    _myLocation = new LatLng(location.Latitude, location.Longitude);
                    // When GPS mode is on, the camera jumps to the fix and data is reloaded for
                    // that view.
                    if(_useGps)
                        LocateGps();
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
            }
            catch (FeatureNotEnabledException fneEx)
            {
                // Handle not enabled on device exception
                AppUtils.CheckGpsEnabled(this);
            }
            catch (PermissionException pEx)
            {

            }
            catch (Exception ex)
            {
                // Unable to get location
            }
        }

        // Ring orientation test, summing (lat_i − lat_prev)·(lon_i + lon_prev) over every edge,
        // starting from the closing edge. With latitude on the first axis, a non-positive sum
        // means clockwise when seen with north up and east right. Example: (0,0),(0,1),(1,1),(1,0)
        // as (lat,lon) goes east then north, so it is counter-clockwise; the edge terms are 0, 0,
        // 2 and 0, the sum is 2, and the method returns false. A zero-area ring returns true, and
        // an empty list throws on region[lCnt - 1].
        public bool IsClockwise(List<Coordinate> region)
        {
            int lCnt = region.Count;
            var pt = region[lCnt - 1];
            double DPolygonArea2 = 0.0;
            for (int li = 0; li < lCnt; li++)
            {
                var p = region[li];
                DPolygonArea2 += (p.Latitude - pt.Latitude) *
                                 (p.Longitude + pt.Longitude);
                pt = p;
            }

            return DPolygonArea2 <= 0;
        }

        void OnCameraChanged(object sender, GoogleMap.CameraChangeEventArgs e)
        {
            // Zoom is refreshed on every camera change, but bounds and center are captured only in
            // the first-change branch below.
            _currentZoomLevel = _map.CameraPosition.Zoom;
            if (_init)
            {
                SetCurrentMapValues();
                LoadData();
                
            }

            _init = false;
            
            // Any camera movement offers a manual reload; LoadData hides the button again.
            AppUtils.SetButton(this, _buttonLoad, ViewStates.Visible);
            System.Console.WriteLine("OnCameraChange - " + e.Position + " zoom - " + _currentZoomLevel);
        }

        void OnMyLocationChange(object sender, GoogleMap.MyLocationChangeEventArgs e)
        {
            // Only subscribed after location permission is granted. A null location leaves the
            // previous value in place.
            if (e.Location != null) _myLocation = new LatLng(e.Location.Latitude, e.Location.Longitude);
        }

        #region "KAART ACTIONS"

        // Called from the map-ready handler, so _map is normally set here. SetMapView applies the
        // stored map type and SetLegenda builds the legend before the camera is placed.
        protected void InitKaart()
        {
            SetMapView();
            SetLegenda();
            // Fixed fallback coordinates are used when the caller passes no start point.
            _latitude = Intent.GetDoubleExtra("lat", 52.18958);
            _longitude = Intent.GetDoubleExtra("lon", 5.29524);
           
            // The setting is stored as text; Convert.ToBoolean accepts only "true" or "false" in
            // any case and throws on anything else.
            _showFishingSpots = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkVisstekken", "false"));
            _boolExternal = Intent.GetBooleanExtra("external", false);
            // In external mode the start point is also remembered, so LoadOverlays can mark it
            // with AddVismaatPoi on every redraw.
            if (_boolExternal)
            {
                _latitudeExternal = _latitude;
                _longitudeExternal = _longitude;
            }

            if (_map != null)
            {
                _map.UiSettings.MyLocationButtonEnabled = false;
                _map.UiSettings.ZoomControlsEnabled = false;
                // These handlers drive the screen: CameraChange triggers the first load and the
                // refresh button, MarkerClick opens spot or POI details, and MapClick opens
                // fish-area details.
                _map.CameraChange += OnCameraChanged;
                _map.MarkerClick += HandleMarkerClick;
                _map.MapClick += HandleMapClick;
            }

            try
            {
                // Initializes the Maps SDK before the factory classes are used. If Play Services
                // is missing, the error is only logged and camera setup continues.
                MapsInitializer.Initialize(this);
            }
            catch (GooglePlayServicesNotAvailableException e)
            {
                Console.WriteLine("catch google playservices not available exeption :" + e.Message);
            }

            AppUtils.Log("ZET KAART initKaart " + _latitude + "#" + _longitude);
            _currentCenter = new LatLng(_latitude, _longitude);
            // Starting at zoom 16 keeps the first load above the zoom-13 threshold below which
            // AddFishAreas draws nothing.
            _currentZoomLevel = 16;
            _map?.MoveCamera(CameraUpdateFactory.NewLatLngZoom(_currentCenter, _currentZoomLevel));
        }

        protected void LocateGps()
        {
            if (_myLocation == null) return;
            // Keeps the current zoom and only recentres. The snapshot and reload follow so the
            // refresh logic sees the new view as already loaded.
            var cameraposition = CameraUpdateFactory.NewLatLngZoom(_myLocation, _currentZoomLevel);
            _map.MoveCamera(cameraposition);
            SetCurrentMapValues();
            LoadData();
        }

        // Copies the live camera and visible bounds into the _current* fields; it does nothing
        // when the map is not ready yet. The corner values are computed only for logging.
        private void SetCurrentMapValues()
        {
            if (_map != null)
            {
                LatLngBounds bounds = _map.Projection.VisibleRegion.LatLngBounds;

                _currentNortheast = bounds.Northeast;
                _currentSouthwest = bounds.Southwest;
                _currentCenter = _map.CameraPosition.Target;
                _currentZoomLevel = _map.CameraPosition.Zoom;
                var west = bounds.Southwest.Longitude;
                var north = bounds.Northeast.Latitude;
                var east = bounds.Northeast.Longitude;
                var south = bounds.Southwest.Latitude;
                AppUtils.Log("SETCURRENT : " + west + "#" + north + " - " + east + "#" + south);
            }
        }
        #endregion

        #region Database

        private void LoadData()
        {
            // The refresh button is hidden until the next camera change, and the progress dialog
            // stays open until LoadOverlays dismisses it.
            AppUtils.SetButton(this, _buttonLoad, ViewStates.Invisible);

            ShowProgress(Translate("Loader_Progress_Title", "Gegevens laden"), Translate("Loader_Progress_Body", "Even geduld a.u.b. ..."));
            VisibleRegion region = _map.Projection.VisibleRegion;
            var west = region.LatLngBounds.Southwest.Longitude;
            var north = region.LatLngBounds.Northeast.Latitude;
            var east = region.LatLngBounds.Northeast.Longitude;
            var south = region.LatLngBounds.Southwest.Latitude;

            // Map bounds are mapped to a top-left/bottom-right box. Example: southwest (52.0, 5.0)
            // and northeast (52.1, 5.2) give a top-left of (52.1, 5.0) and a bottom-right of
            // (52.0, 5.2).
            _boundingBox = new Boundingbox()
            {
                TopLeftLatitude = north,
                TopLeftLongitude = west,
                BottomRightLatitude = south,
                BottomRightLongitude = east
            };

            // The queued work item immediately posts its whole body back to the UI thread.
            ThreadPool.QueueUserWorkItem(o => LoadOverlays());
        }

        protected void LoadOverlays()
        {
            // The entire redraw runs on the UI thread, including the database queries in the Add
            // methods. Their own RunOnUiThread calls therefore execute at once, because
            // Activity.RunOnUiThread runs the action immediately when already on the UI thread.
            RunOnUiThread(() =>
            {
                if (_map == null)
                {
                    DismissProgress();
                    return;
                }

                // Clear removes every marker and polygon, so each redraw rebuilds all overlays
                // from scratch in this order: external point, fish areas, spots, facilities.
                _map.Clear();

                if (_boolExternal)
                    AddVismaatPoi();
                
                AddFishAreas();
                if (_showFishingSpots) AddFishingSpots();
                // Facility markers are queried only when the session holds at least one filter.
                if (Core.Session.GetFilters().Any()) AddVoorzieningen();

                DismissProgress();
            });
        }
        #endregion

        // Must run before InitActivity, which sets the typeface on the _textFilter view found
        // here.
        protected void SetActivity(int layout, string title)
        {
            SetContentView(layout);

            Title = title;

            _textFilter = FindViewById<TextView>(Resource.Id.textFilter);
        }

        private void InitActivity(Bundle bundle)
        {
            var actionbarColor = new ColorDrawable(Color.Black);
            // An alpha of 200 out of 255 gives the legend area a mostly opaque black background.
            actionbarColor.Alpha = 200;

            _textFilter.SetTypeface(IxvaZoApp.Regular, TypefaceStyle.Normal);

            _legendaArea = (LinearLayout)FindViewById(Resource.Id.legendaArea);
            if (_legendaArea != null)
            {
                _legendaArea.Click += LegendaAreaClick;
                _legendaArea.Background = actionbarColor;
            }
            _listLegenda = (LinearLayout)FindViewById(Resource.Id.listLegenda);

            _mapView = FindViewById<MapView>(Resource.Id.mapView);
            // The MapView needs OnCreate forwarded before it can deliver a map; the matching
            // pause, resume, destroy and low-memory calls are forwarded further down.
            _mapView?.OnCreate(bundle);
            var mapReadyCallback = new IxvaZo.Core.OnMapReadyCallback();
            _mapView?.GetMapAsync(mapReadyCallback);
            // When the map arrives, it is stored first because both CheckPermissions and InitKaart
            // use _map. The permission check continues asynchronously while InitKaart runs.
            mapReadyCallback.MapReady += (sender, e) =>
            {
                _map = mapReadyCallback.Map;
                CheckPermissions();
                InitKaart();
            };

            _layoutLegenda = FindViewById<LinearLayout>(Resource.Id.layoutKaartLegenda);
            _layoutLegenda.Click += LayoutLegendaClick;

            _layoutMap = FindViewById<LinearLayout>(Resource.Id.layoutKaart);

            _buttonLegenda = (LinearLayout) FindViewById(Resource.Id.buttonMore);
            _buttonLegenda.Background =
                AppUtils.CreateRoundedBackground(10, "#000000", true, true);
            _buttonLegenda.Click += ButtonLegendaClick;

            _buttonPosition = (LinearLayout)FindViewById(Resource.Id.buttonLocatie);
            _buttonPosition.Background =
                AppUtils.CreateRoundedBackground(10, "#000000", true, true);
            _buttonPosition.Click += ButtonPositionClick;

            _buttonLoad = (LinearLayout)FindViewById(Resource.Id.buttonLoad);
            _buttonLoad.Background =
                AppUtils.CreateRoundedBackground(10, "#000000", true, true);
            _buttonLoad.Click += ButtonLoadClick;

            _buttonLoadTitle =
                _buttonLoad.FindViewById<TextView>(Resource.Id.buttonLoadTitle);

            _buttonLoadTitle.SetTypeface(IxvaZoApp.Medium, TypefaceStyle.Normal);
            _buttonLoadTitle.Text = Translate("Map_Refresh", "Ververs");
            // Hidden at start; OnCameraChanged makes it visible after the first camera move.
            _buttonLoad.Visibility = ViewStates.Invisible;

            _buttonMapType = (LinearLayout)FindViewById(Resource.Id.buttonMapType);
            _buttonMapType.Background =
                AppUtils.CreateRoundedBackground(10, "#000000", true, true);
            _buttonMapType.Click += ButtonMapTypeClick;

            // These setting strings go through Convert.ToBoolean, so a stored value other than
            // true or false throws here.
            _boolVispas = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkVispas", "false"));
            _boolKleineVispas = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkKleineVispas", "false"));
            _boolZeeVispas = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkZeeVispas", "false"));

            AppUtils.Log("ZEEVISPAS : " + _boolVispas);
            AppUtils.Log("ZEEVISPAS : " + _boolZeeVispas);
            AppUtils.Log("KLEINE VISPAS : " + _boolKleineVispas);

        }
        
        // Tapping the legend area itself collapses it again; ButtonLegendaClick toggles it the
        // same way from the more button.
        void LegendaAreaClick(object sender, EventArgs e)
        {
            _legendaArea.Visibility = (_legendaArea.Visibility == ViewStates.Gone) ? ViewStates.Visible : ViewStates.Gone;
        }

        void ButtonLegendaClick(object sender, EventArgs e)
        {
            _legendaArea.Visibility = (_legendaArea.Visibility == ViewStates.Gone) ? ViewStates.Visible : ViewStates.Gone;
        }

        void ButtonMapTypeClick(object sender, EventArgs e)
        {
            // The chosen item index reaches MapTypeClicked through _optionClickListener, which
            // stores it. SelectClicked then re-applies the stored setting via SetMapView.
            ShowAlert(DialogType.DIALOG_MAPSOORT, "", SelectClicked, null, _optionClickListener);
        }

        // Only successful results are handled; FilterRequestCode comes back from ActivityFilter,
        // which LayoutLegendaClick starts.
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode != Result.Ok) return;

            switch (requestCode)
            {
                case FilterRequestCode:
                    // Re-read because the filter screen may have changed the fishing-spot setting.
                    _showFishingSpots = Convert.ToBoolean(AppUtils.GetInstelling(this, "chkVisstekken", "false"));
                    if (_map?.CameraPosition == null) return;
                    // Below zoom 13 nothing is reloaded; the user is told to zoom in and only the
                    // snapshot is updated. At zoom 13 or more, data is reloaded only when the
                    // session reports a filter change.
                    if (_map.CameraPosition.Zoom < 13)
                    {
                        RunOnUiThread(() =>
                        {
                            var toast = Toast.MakeText(this, Translate("Map_Zoom", "U bent te ver uitgezoomd..."), ToastLength.Short);
                            if (toast != null) toast.Show();
                        });
                        SetCurrentMapValues();
                    }
                    else if (Core.Session.FilterChanged)
                    {
                        LoadData();
                    }
                    break;
            }
        }
        
        private void SetMapView()
        {
            if (_map == null) return;
            SetCurrentMapValues();
            // The stored dialog index is cast to MapType. Only Traffic and Satellite change the
            // map; any other value leaves the current type in place. Convert.ToInt32 throws if the
            // stored text is not a number.
            switch ((MapType)Convert.ToInt32(AppUtils.GetInstelling(this, "mapsoort", "0")))
            {
                case MapType.Traffic:
                    _map.MapType = GoogleMap.MapTypeNormal;
                    break;
                case MapType.Satellite:
                    _map.MapType = GoogleMap.MapTypeSatellite;
                    break;
            }
        }

        private void MapTypeClicked(int e)
        {
            var options = Resources.GetStringArray(Resource.Array.lstkaartsoort);
            // Persists the chosen index as text under "mapsoort", the key SetMapView reads.
            AppUtils.SetInstelling(this, "mapsoort", e.ToString());
        }


        private void SelectClicked()
        {
            SetMapView();
        }

        private void ButtonPositionClick(Object sender, EventArgs e)
        {
            LocateGps();
        }

        // The refresh button only becomes visible after OnCameraChanged has taken the first
        // snapshot, so the _current* fields are set by the time this runs.
        private void ButtonLoadClick(object sender, EventArgs e)
        {
            // Zoom 13 is the threshold shared with AddFishAreas and OnActivityResult; below it the
            // click only shows a hint and updates the snapshot.
            if (_map.CameraPosition.Zoom < 13)
            {
                RunOnUiThread(() =>
                {
                    var toast = Toast.MakeText(this, Translate("Map_Zoom","U bent te ver uitgezoomd..."), ToastLength.Short);
                    toast.Show();
                });
                SetCurrentMapValues();
                return;
            }

            // Reloads when the saved zoom is higher than the live one, or when the saved corners
            // or center differ from the live camera. LatLng.Equals compares exact values, so any
            // pan counts as a change.
            if (_currentZoomLevel > _map.CameraPosition.Zoom)
            {
                LoadData();
            }
            else if (!_currentNortheast.Equals(_map.Projection.VisibleRegion.LatLngBounds.Northeast) ||
                    !_currentSouthwest.Equals(_map.Projection.VisibleRegion.LatLngBounds.Southwest) ||
                    !_currentCenter.Equals(_map.CameraPosition.Target))
            {
                LoadData();
            }
            else
            {
                // If the view has not moved, a pending filter change alone triggers a reload, and
                // the flag is cleared here.
                if (Core.Session.FilterChanged)
                {
                    LoadData();
                    Core.Session.FilterChanged = false;
                }
            }
            // The snapshot is refreshed after every branch, so the next click compares against
            // this view.
            SetCurrentMapValues();
        }

        void LayoutLegendaClick(object sender, EventArgs e)
        {
            // The result returns to OnActivityResult under FilterRequestCode.
            StartActivityForResult(typeof(ActivityFilter), FilterRequestCode);
            OverridePendingTransition(Resource.Animation.slide_in_up, Resource.Animation.slide_out_up);
        }

        // Rebuilds the legend from scratch each time, inflating three rows from the same item
        // layout. Each row's text switches to the small-card wording when _boolKleineVispas is
        // set.
        private void SetLegenda()
        {
            _listLegenda.RemoveAllViews();

            // blauw
            var legendaItem = (LinearLayout)LayoutInflater.From(this).Inflate(Resource.Layout.listitem_kaartlegendakleur, null, false);
            var legendaText = (TextView)legendaItem.FindViewById(Resource.Id.legendaTitle);
            legendaText.Text = Translate("FishArea_Legend_Blue", "Je mag hier vissen met de VISpas en de geselecteerde filters zijn hier van toepassing");
            if (_boolKleineVispas)
            {
                legendaText.Text = Translate("FishArea_Legend_BlueSmallCard", "Je mag hier vissen met de Kleine VISpas");
            }
            var legendaIcon = (ImageView)legendaItem.FindViewById(Resource.Id.legendaIcon);
            legendaIcon.SetImageResource(Resource.Drawable.ic_map_water_lightblue);

            // oranje
            var legendaItem1 = (LinearLayout)LayoutInflater.From(this).Inflate(Resource.Layout.listitem_kaartlegendakleur, null, false);
            legendaText = (TextView)legendaItem1.FindViewById(Resource.Id.legendaTitle);
            legendaText.Text = Translate("FishArea_Legend_Orange", "Je mag hier vissen met de VISpas van een specifieke vereniging (klik op het water)");
            if (_boolKleineVispas)
            {
                legendaText.Text = Translate("FishArea_Legend_OrangeSmallCard", "Je mag hier niet vissen met een Kleine VISpas");
            }
            legendaIcon = (ImageView)legendaItem1.FindViewById(Resource.Id.legendaIcon);
            legendaIcon.SetImageResource(Resource.Drawable.ic_map_water_orange);
            
            // lichtblauw
            var legendaItem2 = (LinearLayout)LayoutInflater.From(this).Inflate(Resource.Layout.listitem_kaartlegendakleur, null, false);
            legendaText = (TextView)legendaItem2.FindViewById(Resource.Id.legendaTitle);
            legendaText.Text = Translate("FishArea_Legend_LightBlue", "Je mag hier niet vissen met een VISpas/onbekend of de geselecteerde filters zijn niet van toepassing (niet aanklikbaar)");
            if (_boolKleineVispas)
            {
                legendaText.Text = Translate("FishArea_Legend_LightBlueSmallCard", "Je mag hier niet vissen met een Kleine VISpas/onbekend of de geselecteerde filters zijn niet van toepassing (niet aanklikbaar)");
            }
            legendaIcon = (ImageView)legendaItem2.FindViewById(Resource.Id.legendaIcon);
            legendaIcon.SetImageResource(Resource.Drawable.ic_map_water_purplelight);


            _listLegenda.AddView(legendaItem);
            _listLegenda.AddView(legendaItem1);
            _listLegenda.AddView(legendaItem2);

            // The same three session keys (water1, water2, water3) steer the area query in
            // AddFishAreas. Here they only decide whether the label reads as an active filter.
            var isQuestionable = false;
            var isAllowed = false;
            var isAllowedExternal = false;
            if (Core.Session.Filters.ContainsKey("water2")) isAllowed = Core.Session.Filters["water2"];
            if (Core.Session.Filters.ContainsKey("water3")) isAllowedExternal = Core.Session.Filters["water3"];
            if (Core.Session.Filters.ContainsKey("water1")) isQuestionable = Core.Session.Filters["water1"];

            if (isAllowed || isAllowedExternal || isQuestionable)
                _textFilter.Text = Translate("Map_Filter_Active", "Filter actief");
            else
                _textFilter.Text = Translate("Map_Filter_Inactive", "Filter");
        }


        private void AddFishingSpots()
        {
            // Does nothing before the first LoadData has set the bounding box.
            if (_boundingBox == null) return;
            if (IxvaZoDatabase.GetFishingSpotsInBoundingbox(_boundingBox) != null)
            {
                List<FishingSpot> spots =
                    IxvaZoDatabase.GetFishingSpotsInBoundingbox(_boundingBox)
                        .ToList();

                AppUtils.Log("FISHINGSPOTS : #" + spots.Count);

                foreach (FishingSpot location in spots)
                {
                    AppUtils.Log("FISHINGSPOT : " + location.Name + " - " + location.City);

                    MarkerOptions marker = new MarkerOptions();
                    marker.SetPosition(new LatLng(location.Latitude, location.Longitude));
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.water));
                    marker.SetTitle(location.Name);
                    // The "s" prefix in the snippet tells HandleMarkerClick that this marker is a
                    // fishing spot; the rest of the snippet is the spot id.
                    marker.SetSnippet("s" + location.Id);

                    RunOnUiThread(() =>
                    {
                        _map.AddMarker(marker);
                    });
                }
            }
        }

        private void AddVoorzieningen()
        {
            // Uses the current session filters to pick which facilities within the box are
            // returned.
            List<Poi> pois = IxvaZoDatabase.GetPoisInBoundingboxFilter(_boundingBox, Core.Session.GetFilters()).ToList();

            AppUtils.Log("VOORZIENINGEN : #" + pois.Count);

            foreach (Poi location in pois)
            {
                AppUtils.Log("VOORZIENING : " + location.Name + " - " + location.City);

                MarkerOptions marker = new MarkerOptions();
                marker.SetPosition(new LatLng(location.Latitude, location.Longitude));

                // The pin drawable is looked up by name from the first group's PinImage, so each
                // Poi is expected to have at least one group. GetIdentifier returns 0 when no
                // drawable has that name.
                var iMarker = Resources.GetIdentifier(location.PoiGroups[0].PinImage, "drawable", PackageName);

                marker.SetIcon(BitmapDescriptorFactory.FromResource(iMarker));
                marker.SetTitle(location.Name);
                // The "p" prefix marks a facility for HandleMarkerClick.
                marker.SetSnippet("p" + location.Id);

                RunOnUiThread(() =>
                {
                    _map.AddMarker(marker);
                });
            }
        }

        private void HandleMarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            // Snippets are one type letter followed by the id. For example, "p42" opens
            // ActivityPOI with poi_id for id "42", and "s7" opens ActivityFishingspot. The
            // external-point marker has no snippet, so it is ignored.
            var marker = e.Marker;

            if (marker.Snippet != null)
            {
                var snippet = marker.Snippet;
                var id = snippet.Substring(1);

                if (snippet.StartsWith("p"))    // voorziening
                {
                    var poi = Database.GetItem<Poi>(id);
                    if (poi != null)
                    {
                        var detail = new Intent();
                        detail.SetClass(this, typeof(ActivityPOI));
                        detail.PutExtra("poi_id", poi.Id);
                        // The detail screen receives the same pin image name that was used for the
                        // marker.
                        detail.PutExtra("poi_marker", poi.PoiGroups[0].PinImage);
                        StartActivity(detail);
                    }
                }

                if (snippet.StartsWith("s"))
                {
                    var water = Database.GetItem<FishingSpot>(id);
                    if (water != null)
                    {
                        var detail = new Intent();
                        detail.SetClass(this, typeof(ActivityFishingspot));
                        detail.PutExtra("spot_id", water.Id);
                        StartActivity(detail);
                    }
                }
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Saves the current view before pausing, and dismisses the progress dialog so it is
            // not left open.
            SetCurrentMapValues();
            _mapView?.OnPause();
            DismissProgress();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // MapView depends on the host activity to forward its lifecycle calls; this and the
            // following overrides pass each event through when the view exists.
            _mapView?.OnDestroy();
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            _mapView?.OnLowMemory();
        }

        protected override void OnResume()
        {
            base.OnResume();
            AppUtils.Log("ONRESUME");
            _mapView?.OnResume();
        }

        // fishare details
        private void HandleMapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            // Checks the tapped point against every loaded fish area. When areas overlap, the last
            // match in list order wins. Any exception ends the handler silently.
            AppUtils.Log("HandleMapClick");
            try
            {
                if (e.Point == null) return;
                Coordinate coord = new Coordinate(e.Point.Latitude, e.Point.Longitude);
                FishArea selectedArea = null;

                if (_lstFishAreas != null && _lstFishAreas.Count > 0)
                {
                    foreach (FishArea areaItem in _lstFishAreas.Where(areaItem => areaItem.CoordinateIsInArea(coord)))
                    {
                        selectedArea = areaItem;
                    }
                }

                if (selectedArea == null) return;
                var fisharea = new Intent();
                fisharea.SetClass(this, typeof(ActivityFisharea));
                fisharea.PutExtra("area_id", selectedArea.Id);
                StartActivity(fisharea);
            }
            catch (Exception)
            {
                return;
            }
        }


        public void AddFishAreas()
        {
            // Below zoom 13 no areas are drawn and _lstFishAreas keeps its previous contents for
            // tap testing.
            if (_map.CameraPosition.Zoom < 13) { return; }

            try
            {
                var isQuestionable = false;
                var isAllowed = false;
                var isAllowedExternal = false;
                var validated = "";

                // Session flags pick the query. water2 sets isAllowed, water3 sets validated to
                // "ja", and water1 sets isQuestionable. With all of them false or absent, the
                // unfiltered query is used.
                if (Core.Session.Filters != null && Core.Session.Filters.Count > 0)
                {
                    if (Core.Session.Filters.ContainsKey("water2")) isAllowed = Core.Session.Filters["water2"];
                    if (Core.Session.Filters.ContainsKey("water3"))
                    {
                        isAllowedExternal = Core.Session.Filters["water3"];
                        if (isAllowedExternal) validated = "ja";
                    }
                    if (Core.Session.Filters.ContainsKey("water1")) isQuestionable = Core.Session.Filters["water1"];
                }

                if (isAllowed || isAllowedExternal || isQuestionable)
                {
                    var lst = IxvaZoDatabase.GetFishAreasInBoundingbox(_boundingBox, isQuestionable, isAllowed, validated);
                    if (lst != null)
                    {
                        _lstFishAreas = lst.ToList();
                    }
                }
                else
                {
                    var lst = IxvaZoDatabase.GetFishAreasInBoundingbox(_boundingBox);
                    if (lst != null)
                    {
                        _lstFishAreas = lst.ToList();
                    }
                }

                List<PolygonOptions> lstPolygons = new List<PolygonOptions>();


                // i only counts areas for the log line.
                var i = 0;
                if (_lstFishAreas != null)
                {
                    foreach (FishArea area in _lstFishAreas)
                    {
                        var lst = area.AreaListCoordinates;
                        AppUtils.Log("## AREA : " + i + " " + area.Name + " - " + area.Description);
                        try
                        {
                            if (lst != null && lst.Count > 0)
                            {
                                // Permission depends on the session's badges and the three card
                                // flags, and it picks the colours of this area's outer rings.
                                var perm = area.getFishingPermission(Core.Session.FishBadges, _boolKleineVispas, _boolZeeVispas, _boolVispas);
                                AppUtils.Log("AREA COORDINATE COUNT  : " + lst.Count);
                                var count = 0;
                                // Rings are read in order. A counter-clockwise ring starts a new
                                // polygon and commits the previous one if it has points, while a
                                // clockwise ring becomes a hole in the current polygon. Example:
                                // rings [A ccw, h cw, B ccw] give polygon A with hole h, committed
                                // when B starts, and then B, committed after the loop.
                                PolygonOptions areaPolygon = new PolygonOptions();
                                foreach (var lstInner in lst)
                                {
                                    if (!IsClockwise(lstInner))
                                    {
                                        // The first ring's polygon is the empty one created above,
                                        // so nothing is committed for it.
                                        if (count > 0 && areaPolygon.Points != null && areaPolygon.Points.Count > 0) lstPolygons.Add(areaPolygon);
                                        areaPolygon = new PolygonOptions();
                                        // lst[count] is the same ring as lstInner, because count
                                        // goes up once per loop pass.
                                        for (int j = 0; j < lst[count].Count; j++)
                                        {
                                            areaPolygon.Add(new LatLng(lst[count][j].Latitude, lst[count][j].Longitude));
                                        }

                                        areaPolygon.InvokeStrokeWidth(2);
                                        // NoFishBadge and NotAllowed share the dark stroke and
                                        // light tint, Allowed is blue, and any other value keeps
                                        // the PolygonOptions default colours.
                                        switch (perm)
                                        {
                                            case FishingPermission.NoFishBadge:
                                                areaPolygon.InvokeStrokeColor((int)AppUtils.GetColor(Resource.Color.color_water_purpledark));
                                                areaPolygon.InvokeFillColor((int)AppUtils.GetColor(Resource.Color.color_water_tintfilter_purplelight));
                                                break;
                                            case FishingPermission.Allowed:
                                                areaPolygon.InvokeStrokeColor((int)AppUtils.GetColor(Resource.Color.color_water_blue));
                                                areaPolygon.InvokeFillColor((int)AppUtils.GetColor(Resource.Color.color_water_blue));
                                                break;
                                            case FishingPermission.NotAllowed:
                                                areaPolygon.InvokeStrokeColor((int)AppUtils.GetColor(Resource.Color.color_water_purpledark));
                                                areaPolygon.InvokeFillColor((int)AppUtils.GetColor(Resource.Color.color_water_tintfilter_purplelight));
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        List<LatLng> regionInner = new List<LatLng>();
                                        for (int j = 0; j < lst[count].Count; j++)
                                        {
                                            regionInner.Add(new LatLng(lst[count][j].Latitude, lst[count][j].Longitude));
                                        }

                                        // Rings with fewer than three points are not added as
                                        // holes. A clockwise ring that comes first attaches its
                                        // hole to a polygon with no points, which is then not
                                        // added.
                                        if (regionInner.Count > 2)
                                        {
                                            Java.Util.ArrayList arrayPoints = new Java.Util.ArrayList(regionInner.ToArray());
                                            areaPolygon.AddHole(arrayPoints);
                                        }
                                    }
                                    count++;
                                }
                                // Commits the last polygon of this area; a polygon with no outer
                                // points is dropped.
                                if(areaPolygon.Points.Count > 0) lstPolygons.Add(areaPolygon);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in one area is logged, and the loop goes on to the next
                            // area.
                            AppUtils.Log("Overlay_FishArea() " + area.Name + " : " + ex.Message);
                        }

                        i++;
                    }
                }

                // Each polygon is added in its own try, so one rejected polygon does not stop the
                // rest from being drawn.
                RunOnUiThread(() =>
                {
                    foreach (PolygonOptions poly in lstPolygons)
                    {
                        try
                        {
                            _map.AddPolygon(poly);
                        }
                        catch (Exception e)
                        {
                            AppUtils.Log("FOUT " + e.Message);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Errors outside the per-area handling are reported to App Center Crashes.
                Crashes.TrackError(ex);
            }
        }


        public void AddVismaatPoi()
        {
            // The marker has no snippet, so HandleMarkerClick does not open a detail screen for
            // it.
            MarkerOptions marker = new MarkerOptions();
            marker.SetPosition(new LatLng(_latitudeExternal, _longitudeExternal));
            marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.location_extern_active));

            RunOnUiThread(() =>
            {
                _map.AddMarker(marker);
            });
        }

        // Java-bridged dialog listener, needed because the Android dialog API expects an
        // IDialogInterfaceOnClickListener object. It forwards only the clicked item index to the
        // given action.
        public class MyClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
        {
            private readonly Action<int> _onClick;

            public MyClickListener(Action<int> onClick)
            {
                _onClick = onClick;
            }

            public void OnClick(IDialogInterface dialog, int which)
            {
                _onClick(which);
            }
        }
    }
}
