using System;
using IxvaZo.BL.Contracts;
using Newtonsoft.Json;
using SQLite;

namespace IxvaZo.BL
{
    public class PoiGroup : IBusinessEntity
    {
        [PrimaryKey]
        public string Id { get; set; }
        public int ExternalId { get; set; }
        public string Name { get; set; }
        public DateTime Modified { get; set; }

        /// <summary>
        /// The drawable name of the group's map pin, set by DataManager.PoiGroupFilter.
        /// </summary>
        [Ignore, JsonIgnore]
        public string PinImage { get; set; }
    }
}
