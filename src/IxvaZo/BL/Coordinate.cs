namespace IxvaZo.BL
{
    /// <summary>
    /// Generic Coordinate class, used to determine coordinates
    /// </summary>
    public class Coordinate
    {
        /// <summary>
        /// Longitude
        /// </summary>
        public double y { get; set; } = 0.0;

        /// <summary>
        /// Longitude
        /// </summary>
        public double Longitude { get { return y; } set { y = value; } }

        /// <summary>
        /// Latitude
        /// </summary>
        public double x { get; set; } = 0.0;

        /// <summary>
        /// Latitude
        /// </summary>
        public double Latitude { get { return x; } set { x = value; } }

        /// <summary>
        /// Both coordinates default to 0.0.
        /// </summary>
        public Coordinate() { }

        /// <summary>
        /// Latitude is stored in x and longitude in y; the named properties only forward to them.
        /// </summary>
        public Coordinate(double lat, double lon) { Latitude = lat; Longitude = lon; }
    }
}
