using System;
using Android.Gms.Maps;

namespace IxvaZo.Core
{
    /// <summary>
    /// Hands the map on through the MapReady event once it is ready.
    /// </summary>
    public class OnMapReadyCallback : Java.Lang.Object, IOnMapReadyCallback
    {
        public GoogleMap Map { get; private set; }

        public event EventHandler MapReady;

        public void OnMapReady(GoogleMap googleMap)
        {
            Map = googleMap;
            MapReady?.Invoke(this, EventArgs.Empty);
        }
    }
}
