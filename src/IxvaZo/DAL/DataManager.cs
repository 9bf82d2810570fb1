/*
 * Maps stored point-of-interest groups and fish areas to the lists the rest of the app reads,
 * keeping each in a lazily filled static cache. The group cache is built once by matching database
 * rows against a fixed set of external ids and giving each match a pin image. The fish-area cache
 * is cleared by every save or delete, so the next read reloads from the database.
 */
using System.Collections.Generic;
using System.Linq;
using IxvaZo.BL;
using IxvaZo.DL;

namespace IxvaZo.DAL
{
    public static class DataManager
    {
        #region PoiGroupFilter
        public static class PoiGroupFilter
        {
            /// <summary>
            /// ExternalIds and Images are parallel arrays: the entry at index i in Images is the
            /// pin for the group whose external id is at index i, so both must keep the same length
            /// and order.
            /// </summary>
            public static readonly string[] ExternalIds = new string[] { "8564", "8565", "13364", "13363", "16705", "13365", "13366", "13370" };
            public static readonly string[] Images = new string[] { "pin_steiger", "pin_aangepaste_visstek", "pin_trailer", "pin_winkel", "pin_winkel", "pin_bootverhuur", "pin_zeecharter", "pin_forelvijver" };

            private static List<PoiGroup> poigroups;
            public static List<PoiGroup> Items
            {
                get
                {
                    // While the group table is empty the cache stays null and null is returned;
                    // the load is retried on the next read.
                    if (poigroups == null && Database.CountTable<PoiGroup>() > 0)
                    {
                        poigroups = new List<PoiGroup>();
                        var models = Database.GetItems<PoiGroup>();

                        // The outer loop over ExternalIds sets the order of the list, so groups
                        // come back in array order rather than database order, and rows whose id
                        // is not listed are left out.
                        for (int i = 0; i < ExternalIds.Count(); i++)
                        {
                            foreach (var item in models)
                            {
                                if (item.ExternalId.ToString() == ExternalIds[i])
                                {
                                    item.PinImage = Images[i];
                                    poigroups.Add(item);
                                }
                            }
                        }
                    }
                    return poigroups;
                }
            }

            /// <summary>
            /// Keeps the cached groups whose external id, as a string, appears in filter.
            /// </summary>
            public static List<PoiGroup> Filter(string[] filter)
            {
                var list = new List<PoiGroup>();
                // Items is null while the group table is empty, which gives an empty list.
                foreach (var item in Items ?? new List<PoiGroup>())
                {
                    if (filter.Contains(item.ExternalId.ToString()))
                    {
                        list.Add(item);
                    }
                }
                return list;
            }
        }
        #endregion
        #region FishAreas

        /// <summary>
        /// Null means not loaded; each save or delete below resets it to null.
        /// </summary>
        public static IEnumerable<FishArea> FishAreas;

        public static IEnumerable<FishArea> GetFishAreas()
        {
            if (FishAreas == null)
            {
                // Where and OrderBy are deferred, so the stored value re-runs the name filter and
                // sort over the loaded rows each time it is enumerated.
                FishAreas = Database.GetItems<FishArea>().Where(f => !string.IsNullOrEmpty(f.Name)).OrderBy(f => f.Name);
            }
            return FishAreas;
        }

        public static List<FishArea> GetFishAreaBySearch(string search)
        {
            List<FishArea> fishAreas = GetFishAreas().ToList();
            // A search of zero or one character returns every area; otherwise the match is a
            // case-insensitive substring test against the trimmed search. Names are never null
            // here because GetFishAreas drops empty ones.
            if (!string.IsNullOrEmpty(search) && search.Length > 1)
            {
                fishAreas = fishAreas.Where(i => i.Name.ToLower().Contains(search.ToLower().Trim())).ToList();
            }
            return fishAreas;
        }

        public static string SaveFishArea(FishArea item)
        {
            FishAreas = null;
            return Database.SaveItem<FishArea>(item);
        }

        public static void SaveFishAreas(IEnumerable<FishArea> items)
        {
            FishAreas = null;
            Database.SaveItems<FishArea>(items);
        }

        public static int DeleteFishArea(string id)
        {
            FishAreas = null;
            return Database.DeleteItem<FishArea>(id);
        }

        public static void DeleteFishAreas()
        {
            FishAreas = null;
            Database.ClearTable<FishArea>();
        }
        #endregion        
    }
}
