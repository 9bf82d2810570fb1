namespace IxvaZo.BL
{
    /// <summary>
    /// Generic Boundingbox class, used to determine which area is displayed on the map
    /// </summary>
    public class Boundingbox
    {
        /// <summary>
        /// TopLeft latitude 
        /// </summary>
        public double TopLeftLatitude { get; set; }

        /// <summary>
        /// TopLeft Longitude
        /// </summary>
        public double TopLeftLongitude { get; set; }

        /// <summary>
        /// BottomRight latitude 
        /// </summary>
        public double BottomRightLatitude { get; set; }

        /// <summary>
        /// BottomRight Longitude
        /// </summary>
        public double BottomRightLongitude { get; set; }

        /// <summary>
        /// All edges default to 0, which matches almost nothing until set.
        /// </summary>
        public Boundingbox() { }

        /// <summary>
        /// Top-left latitude is expected to be the larger latitude and top-left longitude the
        /// smaller longitude; the queries assume this order.
        /// </summary>
        public Boundingbox(double tlLat, double tlLon, double brLat, double brLon) { TopLeftLatitude = tlLat; TopLeftLongitude = tlLon; BottomRightLatitude = brLat; BottomRightLongitude = brLon; }
    }

   
}
