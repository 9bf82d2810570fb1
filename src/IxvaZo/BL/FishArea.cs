/*
 * Keeps one fishing water as a SQLite row: its bounding box, its shape stored as compressed text,
 * and three flags for the fishing documents it accepts. AreaListCoordinates unpacks the shape into
 * coordinate rings each time it is read, and CoordinateIsInArea walks those rings with a
 * ray-crossing test. getFishingDocuments and getFishingPermission turn the flags into a display
 * list and into a verdict on the user's own documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using IxvaZo.BL.Contracts;
using Newtonsoft.Json;
using SQLite;

namespace IxvaZo.BL
{
    /// <summary>
    /// A fishing water with its bounding box, its zipped shape and the documents it accepts.
    /// </summary>
    public class FishArea : IBusinessEntity
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Modified { get; set; }
        public DateTime? ModifiedShape { get; set; }

        /// <summary>
        /// Base64 of the GZip of the JSON rings [[[lat,lon],...],...].
        /// </summary>
        public string AreaStringZip { get; set; }
        public int ShapeSize { get; set; }

        /// <summary>
        /// ActivityZoeken takes the midpoint of these two corners as the map centre when a search
        /// finds this water.
        /// </summary>
        public double LattitudeTopLeft { get; set; }
        public double LongitudeTopLeft { get; set; }
        public double LattitudeBottomRight { get; set; }
        public double LongitudeBottomRight { get; set; }

        public bool NightFishingCard { get; set; }
        public bool ThirdFishingRod { get; set; }
        public string OverNightStay { get; set; }

        public string FishingRightsOwner { get; set; }
        public string FishingRightsOwnerURL { get; set; }
        public string Exceptions { get; set; }
        public string SpecialConditions { get; set; }

        public bool VISpas { get; set; }
        public bool KleineVISpas { get; set; }
        public bool ZeeVISpas { get; set; }

        /// <summary>
        /// The rings of the shape; an empty list when there is no shape.
        /// </summary>
        [Ignore, JsonIgnore]
        public List<List<Coordinate>> AreaListCoordinates
        {
            get
            {
                if (string.IsNullOrEmpty(AreaStringZip))
                    return new List<List<Coordinate>>();
                using (var zipped = new MemoryStream(Convert.FromBase64String(AreaStringZip)))
                using (var reader = new StreamReader(new GZipStream(zipped, CompressionMode.Decompress)))
                {
                    // Decoding runs again on every read. Each stored pair goes in order as [lat,
                    // lon] to Coordinate, so a pair with fewer than two numbers throws.
                    var rings = JsonConvert.DeserializeObject<List<List<double[]>>>(reader.ReadToEnd());
                    return rings.Select(ring => ring.Select(p => new Coordinate(p[0], p[1])).ToList()).ToList();
                }
            }
        }

        /// <summary>
        /// Even-odd rule over all rings, so a point in a hole is outside.
        /// </summary>
        public bool CoordinateIsInArea(Coordinate coordinate)
        {
            bool inside = false;
            foreach (var ring in AreaListCoordinates)
            {
                // j trails i by one and starts at the last point, so every edge is tested once,
                // including the closing edge from the last point back to the first.
                for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                {
                    var a = ring[i];
                    var b = ring[j];
                    // An edge counts only when its ends lie on opposite sides of the point's
                    // latitude, which also skips horizontal edges and so avoids dividing by zero.
                    // The crossing longitude is then compared with the point's. Example: edge
                    // (0,0) to (2,2) and point (1, 0.5) cross at longitude 1, and 0.5 < 1, so the
                    // parity flips.
                    if ((a.Latitude > coordinate.Latitude) != (b.Latitude > coordinate.Latitude) &&
                        coordinate.Longitude < (b.Longitude - a.Longitude) * (coordinate.Latitude - a.Latitude) / (b.Latitude - a.Latitude) + a.Longitude)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        public bool checkVoorwaardenVISpas()
        {
            return VISpas;
        }

        public bool checkVoorwaardenZeeVISpas()
        {
            return ZeeVISpas;
        }

        public bool checkVoorwaardenKleineVISpas()
        {
            return KleineVISpas;
        }

        /// <summary>
        /// The names of the accepted documents, one a line.
        /// </summary>
        public string getFishingDocuments()
        {
            var documents = new List<string>();
            if (VISpas) documents.Add("VISpas");
            if (KleineVISpas) documents.Add("Kleine VISpas");
            if (ZeeVISpas) documents.Add("ZeeVISpas");
            return string.Join("\n", documents);
        }

        /// <summary>
        /// An area that accepts no document gives NoFishBadge whatever the user holds. A user with
        /// kleineVispas gets an answer from that flag alone. Otherwise the result is Allowed when
        /// the area accepts VISpas, or when the area and the user both have ZeeVISpas; an area with
        /// only ZeeVISpas and zeeVispas false gives NotAllowed.
        /// </summary>
        public FishingPermission getFishingPermission(List<FishBadge> fishBadges, bool kleineVispas, bool zeeVispas, bool vispas)
        {
            if (!VISpas && !KleineVISpas && !ZeeVISpas)
                return FishingPermission.NoFishBadge;
            if (kleineVispas)
                return KleineVISpas ? FishingPermission.Allowed : FishingPermission.NotAllowed;
            if (VISpas || (zeeVispas && ZeeVISpas))
                return FishingPermission.Allowed;
            return FishingPermission.NotAllowed;
        }
    }
}
