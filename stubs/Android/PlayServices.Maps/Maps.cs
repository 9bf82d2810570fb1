// Stand-in for Google Play Services Maps (Android.Gms.Maps, .Model) and Android.Gms.Common: a map
// that keeps its camera, polygons and markers. The visible region is worked out from the camera on
// a fixed 1080x1920 px screen in Web Mercator with 256 px tiles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Widget;
using Device;

namespace Android.Gms.Common
{
    public class GooglePlayServicesNotAvailableException : Exception
    {
        public GooglePlayServicesNotAvailableException(int errorCode) : base("Google Play Services not available: " + errorCode) { }
    }
}

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : FrameLayout
    {
        internal GoogleMap Map;

        public MapView(Context context) : base(context) { }

        /// <summary>
        /// These lifecycle calls do nothing here, while the real MapView needs them forwarded to
        /// create, resume, pause and release its map.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState) { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnDestroy() { }
        public void OnLowMemory() { }

        public void GetMapAsync(IOnMapReadyCallback callback) => Phone.Looper.Post(() =>
        {
            if (Map == null) Map = new GoogleMap();
            callback.OnMapReady(Map);
        });
    }

    public static class MapsInitializer
    {
        public static void Initialize(Context context) { }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal LatLng Target;
        internal float Zoom;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate { Target = latLng, Zoom = zoom };
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool ZoomControlsEnabled { get; set; }
    }

    public sealed class Projection : Java.Lang.Object
    {
        const double Tile = 256;

        internal Projection(CameraPosition camera)
        {
            double world = Tile * Math.Pow(2, camera.Zoom);
            double x = (camera.Target.Longitude + 180) / 360 * world;
            double sin = Math.Sin(camera.Target.Latitude * Math.PI / 180);
            double y = (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * world;
            // Half the whole phone screen is used, not the MapView's own size as in the real
            // Projection, and bearing and tilt are not modelled. Screen corners at the far west or
            // east of the world can therefore give longitudes outside -180..180.
            double hw = Phone.ScreenWidth / 2.0, hh = Phone.ScreenHeight / 2.0;
            LatLng At(double px, double py) => new LatLng(
                90 - 360 * Math.Atan(Math.Exp((py / world - 0.5) * 2 * Math.PI)) / Math.PI,
                px / world * 360 - 180);
            var farLeft = At(x - hw, y - hh);
            var farRight = At(x + hw, y - hh);
            var nearLeft = At(x - hw, y + hh);
            var nearRight = At(x + hw, y + hh);
            VisibleRegion = new VisibleRegion(nearLeft, nearRight, farLeft, farRight, new LatLngBounds(nearLeft, farRight));
        }

        public VisibleRegion VisibleRegion { get; }
    }

    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;

        internal readonly List<Polygon> Polygons = new List<Polygon>();
        internal readonly List<Marker> Markers = new List<Marker>();

        internal GoogleMap() { }

        public int MapType { get; set; } = MapTypeNormal;
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);
        public Projection Projection => new Projection(CameraPosition);
        public UiSettings UiSettings { get; } = new UiSettings();
        public bool MyLocationEnabled { get; set; }

        public event EventHandler<CameraChangeEventArgs> CameraChange;
        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;

        public void MoveCamera(CameraUpdate update)
        {
            var position = new CameraPosition(update.Target, Math.Max(2f, Math.Min(21f, update.Zoom)));
            CameraPosition = position;
            Phone.Looper.Post(() => CameraChange?.Invoke(this, new CameraChangeEventArgs(position)));
        }

        public void Clear()
        {
            Polygons.Clear();
            Markers.Clear();
        }

        public Polygon AddPolygon(PolygonOptions options)
        {
            var p = new Polygon(options);
            Polygons.Add(p);
            return p;
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var m = new Marker(options);
            Markers.Add(m);
            return m;
        }

        internal void Tap(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));
        internal void Tap(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));
        internal void Located(Android.Locations.Location location)
        {
            if (MyLocationEnabled) MyLocationChange?.Invoke(this, new MyLocationChangeEventArgs(location));
        }

        public class CameraChangeEventArgs : EventArgs
        {
            public CameraChangeEventArgs(CameraPosition position) { Position = position; }
            public CameraPosition Position { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point) { Point = point; }
            public LatLng Point { get; }
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
            public bool Handled { get; set; } = true;
        }

        public class MyLocationChangeEventArgs : EventArgs
        {
            public MyLocationChangeEventArgs(Android.Locations.Location location) { Location = location; }
            public Android.Locations.Location Location { get; }
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// The values are stored as given. The real LatLng clamps latitude to -90..90 and wraps
        /// longitude into -180..180, so Equals here compares the raw values.
        /// </summary>
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        public override bool Equals(object obj) => obj is LatLng o && o.Latitude == Latitude && o.Longitude == Longitude;
        public override int GetHashCode() => Latitude.GetHashCode() * 31 + Longitude.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "lat/lng: ({0},{1})", Latitude, Longitude);
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
    }

    public sealed class VisibleRegion : Java.Lang.Object
    {
        public VisibleRegion(LatLng nearLeft, LatLng nearRight, LatLng farLeft, LatLng farRight, LatLngBounds latLngBounds)
        {
            NearLeft = nearLeft; NearRight = nearRight; FarLeft = farLeft; FarRight = farRight; LatLngBounds = latLngBounds;
        }
        public LatLng NearLeft { get; }
        public LatLng NearRight { get; }
        public LatLng FarLeft { get; }
        public LatLng FarRight { get; }
        public LatLngBounds LatLngBounds { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
        public LatLng Target { get; }
        public float Zoom { get; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "CameraPosition{{target={0}, zoom={1}}}", Target, Zoom);
    }

    public class PolygonOptions : Java.Lang.Object
    {
        public IList<LatLng> Points { get; } = new List<LatLng>();
        public IList<IList<LatLng>> Holes { get; } = new List<IList<LatLng>>();
        public float StrokeWidth { get; private set; } = 10;
        public int StrokeColor { get; private set; } = unchecked((int)0xFF000000);
        public int FillColor { get; private set; }

        public PolygonOptions Add(LatLng point) { Points.Add(point); return this; }
        public PolygonOptions AddHole(Java.Lang.IIterable points) { Holes.Add(points.Cast<LatLng>().ToList()); return this; }
        public PolygonOptions InvokeStrokeWidth(float width) { StrokeWidth = width; return this; }
        public PolygonOptions InvokeStrokeColor(int color) { StrokeColor = color; return this; }
        public PolygonOptions InvokeFillColor(int color) { FillColor = color; return this; }
    }

    public class Polygon : Java.Lang.Object
    {
        internal Polygon(PolygonOptions o)
        {
            Points = o.Points.ToList();
            Holes = o.Holes.Select(h => (IList<LatLng>)h.ToList()).ToList();
            StrokeWidth = o.StrokeWidth; StrokeColor = o.StrokeColor; FillColor = o.FillColor;
        }
        public IList<LatLng> Points { get; }
        public IList<IList<LatLng>> Holes { get; }
        public float StrokeWidth { get; }
        public int StrokeColor { get; }
        public int FillColor { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal string Name;
        public override string ToString() => Name;
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor { Name = Phone.Res.FileName("Drawable", resourceId) };
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions o) { Position = o.Position; Title = o.Title; Snippet = o.Snippet; Icon = o.Icon; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        internal BitmapDescriptor Icon;
    }
}
