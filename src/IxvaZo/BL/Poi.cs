/*
 * A map facility stored as a SQLite row. Its group membership is kept as one comma-separated
 * string of external ids; PoiGroupsExternal splits that string, and PoiGroups matches the parts
 * against the groups held by DataManager.PoiGroupFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvaZo.BL.Contracts;
using IxvaZo.DAL;
using Newtonsoft.Json;
using SQLite;

namespace IxvaZo.BL
{
    /// <summary>
    /// A facility on the map, belonging to one or more POI groups.
    /// </summary>
    public class Poi : IBusinessEntity
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string Zipcode { get; set; }
        public string City { get; set; }
        public string Phone { get; set; }
        public string Internet { get; set; }
        public string Email { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime Modified { get; set; }

        /// <summary>
        /// The external ids of the groups, comma-separated; null when none.
        /// </summary>
        public string PoiGroupExternalIds { get; set; }

        [Ignore, JsonIgnore]
        public List<string> PoiGroupsExternal
        {
            get
            {
                if (string.IsNullOrEmpty(PoiGroupExternalIds))
                    return new List<string>();
                // Each part is trimmed, so "3, 7" yields "3" and "7". An empty part, such as the
                // one after a trailing comma, stays as an empty string.
                return PoiGroupExternalIds.Split(',').Select(s => s.Trim()).ToList();
            }
        }

        [Ignore, JsonIgnore]
        public List<PoiGroup> PoiGroups
        {
            get
            {
                var groups = DataManager.PoiGroupFilter.Items ?? new List<PoiGroup>();
                // Ids are compared as text, so the int ExternalId 7 matches "7". A null Items
                // gives no groups, and PoiGroupsExternal is split again for each group checked.
                return groups.Where(g => PoiGroupsExternal.Contains(g.ExternalId.ToString())).ToList();
            }
        }
    }
}
