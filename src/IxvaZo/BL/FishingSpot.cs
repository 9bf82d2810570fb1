/*
 * A fishing spot added by a user, stored as a SQLite row keyed by Id, with a postal address, a
 * position and the time it last changed.
 */
using System;
using IxvaZo.BL.Contracts;
using SQLite;

namespace IxvaZo.BL
{
    /// <summary>
    /// A fishing spot added by a user.
    /// </summary>
    public class FishingSpot : IBusinessEntity
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string StreetName { get; set; }
        public string HouseNumber { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Note { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime Modified { get; set; }
    }
}
