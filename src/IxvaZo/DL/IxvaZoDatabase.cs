/*
 * Answers map-view queries against the local database: fish areas, points of interest and fishing
 * spots that fall inside a bounding box, plus lookups by key and cleanup of point data. Init must
 * run first; it builds the single static instance that every query method reads through. A single
 * static lock serializes the queries, and each one materializes its result inside the lock. The
 * overloads that take night-fishing, third-rod and overnight-stay flags first run a box query,
 * then filter the returned list in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxvaZo.BL;
using IxvaZo.DAL;

namespace IxvaZo.DL
{
    public class IxvaZoDatabase : Database
    {
        /// <summary>
        /// Protected, so instances come only from Init or a subclass.
        /// </summary>
        protected IxvaZoDatabase(string path) : base(path)
        {
        }

        /// <summary>
        /// Shared by every static query, so at most one of them touches the connection at a time.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Null until Init has run; each query method dereferences it.
        /// </summary>
        public static IxvaZoDatabase me;

        protected static string dbLocation;

        public static void Init()
        {
            dbLocation = IxvaZoDatabase.DatabaseFilePath;

            me = new IxvaZoDatabase(dbLocation);
            me.InitializeDatabase();
        }

        /// <summary>
        /// Recomputed on each read from the database folder and the configured database name.
        /// </summary>
        public static string DatabaseFilePath
        {
            get
            {
                var basePath = Util.GetDBFolder();
                return Path.Combine(basePath, Constants.DatabaseName);
            }
        }

        public static IEnumerable<FishArea> GetEmptyFishAreas()
        {
            lock (locker)
            {
                // An empty string and null are distinct stored values, so both are tested to catch
                // every area without zipped shape data.
                return me.Table<FishArea>().Where(i => i.AreaStringZip == "" || i.AreaStringZip == null
                ).ToList();
            }
        }

        public static int GetEmptyFishAreasSize()
        {
            lock (locker)
            {
                // Nested lock on the same object is allowed because a thread may re-enter a lock
                // it already holds. Only positive sizes count; for sizes 10, 0 and 25 the sum is
                // 35, and no matching area gives 0.
                var areas = IxvaZoDatabase.GetEmptyFishAreas().Where(item => item.ShapeSize > 0);

                return areas.Sum(f => f.ShapeSize);
            }
        }

        public static FishArea GetFishAreaWithKey(string id)
        {
            lock (locker)
            {
                // Gives null when no row has this id.
                var item = me.Table<FishArea>().Where(f => f.Id == id).FirstOrDefault();
                return item;
            }
        }

        public static DateTime? GetFishAreaModifiedShapeWithKey(string id)
        {
            lock (locker)
            {
                // Reads only the ModifiedShape column of the matching row, or the default of that
                // type when no row matches.
                return me.Table<FishArea>().Where(f => f.Id == id).Select(f => f.ModifiedShape).FirstOrDefault();
            }
        }

        public static IEnumerable<FishArea> GetFishAreasInBoundingbox_orig(Boundingbox boundingbox)
        {
            lock (locker)
            {
                // Since && binds tighter than ||, this is two groups: the area's top-left corner
                // lies inside the view, or its bottom-right corner does. An area that covers the
                // whole view with both corners outside it is not returned.
                return me.Table<FishArea>().Where(i => i.LattitudeTopLeft <= boundingbox.TopLeftLatitude
                                                    && i.LattitudeTopLeft >= boundingbox.BottomRightLatitude
                                                    && i.LongitudeTopLeft >= boundingbox.TopLeftLongitude
                                                    && i.LongitudeTopLeft <= boundingbox.BottomRightLongitude
                                                    || i.LattitudeBottomRight <= boundingbox.TopLeftLatitude
                                                    && i.LattitudeBottomRight >= boundingbox.BottomRightLatitude
                                                    && i.LongitudeBottomRight >= boundingbox.TopLeftLongitude
                                                    && i.LongitudeBottomRight <= boundingbox.BottomRightLongitude
                ).ToList();
            }
        }

        /// <summary>
        /// Get areas which are in view (for imagelayer).
        /// Viewpoint of user/phone is used and returns this.
        /// </summary>
        /// <param name="boundingbox"></param>
        /// <returns></returns>
        public static IEnumerable<FishArea> GetFishAreasInBoundingbox(Boundingbox boundingbox)
        {
            lock (locker)
            {
                // Parameters bind to the placeholders in order: view bottom, view right, view top,
                // view left. The test assumes top latitude is above bottom and left longitude is
                // below right.
                try
                {
                    // Selects areas whose extent overlaps the view: area top edge at or above
                    // the view bottom edge, and so on. E.g. view latitudes 52.0 to 52.5 match
                    // areas spanning 51.8 to 52.7 or 52.1 to 52.3, but not one spanning 52.6 to 52.8.
                    string sql = "select * from FishArea where " +
                            "LattitudeTopLeft >= ?" +
                            " and LongitudeTopLeft <= ?" +
                            " and LattitudeBottomRight <= ?" +
                            " and LongitudeBottomRight >= ?";
                    // ToList runs inside the lock, so all rows are read before another query can
                    // start.
                    return me.DeferredQuery<FishArea>(sql,
                        boundingbox.BottomRightLatitude,
                        boundingbox.BottomRightLongitude,
                        boundingbox.TopLeftLatitude,
                        boundingbox.TopLeftLongitude).ToList();
                }
                catch (Exception ex)
                {
                    // On any query error the message is written to the console and null is
                    // returned instead of a list.
                    Console.WriteLine("FOUT GetFishAreasInBoundingbox : " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Get areas which are in view (for imagelayer).
        /// Viewpoint of user/phone is used and returns this.
        /// </summary>
        /// <param name="boundingbox"></param>
        /// <returns></returns>
        public static IEnumerable<FishArea> GetFishAreasInBoundingbox(Boundingbox boundingbox, bool nightfishingcard, bool thirdfishingrod, string overnightstay)
        {
            // Each flag filters only when set: a false flag or empty overnightstay adds no
            // condition, so false does not mean the area must lack that feature.
            var list = GetFishAreasInBoundingbox(boundingbox);

            if (nightfishingcard)
            {
                list = list.Where(r => r.NightFishingCard == nightfishingcard);
            }
            if (thirdfishingrod)
            {
                list = list.Where(r => r.ThirdFishingRod == thirdfishingrod);
            }
            if (!string.IsNullOrEmpty(overnightstay))
            {
                // The argument is lowercased but the stored value is not, so it matches only when
                // stored in lowercase.
                list = list.Where(r => r.OverNightStay == overnightstay.ToLower());
            }

            return list;
        }

        public static IEnumerable<FishArea> GetFishAreasInBoundingbox_JK(Boundingbox boundingbox)
        {
            lock (locker)
            {
                // An OR of corner tests: the area's top-left or bottom-right corner inside the
                // view, the area's top-right or bottom-left corner inside the view, or the view's
                // top-left corner inside the area. The last group tests the view's bottom latitude
                // within the area's latitudes, with the view's longitude span reaching the area's.
                return me.Table<FishArea>().Where(i => (
                                                    i.LattitudeTopLeft >= boundingbox.BottomRightLatitude
                                                    && i.LattitudeTopLeft <= boundingbox.TopLeftLatitude
                                                    && (i.LongitudeTopLeft >= boundingbox.TopLeftLongitude
                                                    && i.LongitudeTopLeft <= boundingbox.BottomRightLongitude)
                                                    || i.LattitudeBottomRight >= boundingbox.BottomRightLatitude
                                                    && i.LattitudeBottomRight <= boundingbox.TopLeftLatitude
                                                    && (i.LongitudeBottomRight >= boundingbox.TopLeftLongitude)
                                                    && i.LongitudeBottomRight <= boundingbox.BottomRightLongitude)
                                                    || (i.LattitudeTopLeft >= boundingbox.BottomRightLatitude
                                                    && i.LattitudeTopLeft <= boundingbox.TopLeftLatitude)  // maker start in view screen
                                                    && (i.LongitudeBottomRight >= boundingbox.TopLeftLongitude)
                                                    && (i.LongitudeBottomRight <= boundingbox.BottomRightLongitude)  // maker end in view screen
                                                    || (i.LattitudeBottomRight >= boundingbox.BottomRightLatitude
                                                    && i.LattitudeBottomRight <= boundingbox.TopLeftLatitude)
                                                    && (i.LongitudeTopLeft >= boundingbox.TopLeftLongitude
                                                    && i.LongitudeTopLeft <= boundingbox.BottomRightLongitude)

                                                    || (boundingbox.TopLeftLatitude >= i.LattitudeBottomRight
                                                    && boundingbox.TopLeftLatitude <= i.LattitudeTopLeft)
                                                    && (boundingbox.TopLeftLongitude >= i.LongitudeTopLeft
                                                    && boundingbox.TopLeftLongitude <= i.LongitudeBottomRight)

                                                    || (boundingbox.BottomRightLatitude >= i.LattitudeBottomRight
                                                    && boundingbox.BottomRightLatitude <= i.LattitudeTopLeft)
                                                    && (boundingbox.BottomRightLongitude >= i.LongitudeTopLeft
                                                    && boundingbox.TopLeftLongitude <= i.LongitudeBottomRight)
                ).ToList();
            }
        }

        public static IEnumerable<FishArea> GetFishAreasInBoundingbox_JK(Boundingbox boundingbox, bool nightfishingcard, bool thirdfishingrod, string overnightstay)
        {
            // Same flag filtering as the plain box overload, applied in memory to the list this
            // variant returns.
            var list = GetFishAreasInBoundingbox_JK(boundingbox);

            if (nightfishingcard)
            {
                list = list.Where(r => r.NightFishingCard == nightfishingcard);
            }
            if (thirdfishingrod)
            {
                list = list.Where(r => r.ThirdFishingRod == thirdfishingrod);
            }
            if (!string.IsNullOrEmpty(overnightstay))
            {
                list = list.Where(r => r.OverNightStay == overnightstay.ToLower());
            }

            return list;
        }

        public static IEnumerable<FishArea> GetFishAreasInBoundingbox_ws(Boundingbox boundingbox, bool nightfishingcard, bool thirdfishingrod, string overnightstay)
        {
            // Calls the single-argument overload below, then filters the list in memory as the
            // other flag overloads do.
            var list = GetFishAreasInBoundingbox_ws(boundingbox);

            if (nightfishingcard)
            {
                list = list.Where(r => r.NightFishingCard == nightfishingcard);
            }
            if (thirdfishingrod)
            {
                list = list.Where(r => r.ThirdFishingRod == thirdfishingrod);
            }
            if (!string.IsNullOrEmpty(overnightstay))
            {
                list = list.Where(r => r.OverNightStay == overnightstay.ToLower());
            }

            return list;
        }

        public static IEnumerable<FishArea> GetFishAreasInBoundingbox_ws(Boundingbox boundingbox)
        {
            lock (locker)
            {
                // Matches when either corner of the area lies in the view, or when the view's
                // top-left or bottom-right corner lies inside the area.
                return me.Table<FishArea>().Where(i => (i.LattitudeTopLeft <= boundingbox.TopLeftLatitude
                                                    && i.LattitudeTopLeft >= boundingbox.BottomRightLatitude
                                                    && i.LongitudeTopLeft >= boundingbox.TopLeftLongitude
                                                    && i.LongitudeTopLeft <= boundingbox.BottomRightLongitude
                                                    || i.LattitudeBottomRight <= boundingbox.TopLeftLatitude
                                                    && i.LattitudeBottomRight >= boundingbox.BottomRightLatitude
                                                    && i.LongitudeBottomRight >= boundingbox.TopLeftLongitude
                                                    && i.LongitudeBottomRight <= boundingbox.BottomRightLongitude)
                                                    || (boundingbox.TopLeftLatitude <= i.LattitudeTopLeft
                                                    && boundingbox.TopLeftLatitude >= i.LattitudeBottomRight
                                                    && boundingbox.TopLeftLongitude >= i.LongitudeTopLeft
                                                    && boundingbox.TopLeftLongitude <= i.LongitudeBottomRight 
                                                    // or just the corners on the streen like above     
                                                    || boundingbox.BottomRightLatitude <= i.LattitudeTopLeft
                                                    && boundingbox.BottomRightLatitude >= i.LattitudeBottomRight
                                                    && boundingbox.BottomRightLongitude >= i.LongitudeTopLeft
                                                    && boundingbox.BottomRightLongitude <= i.LongitudeBottomRight)
                ).ToList();
            }
        }

        /// <summary>
        /// Returns points inside the view, borders included; parameters follow the placeholders:
        /// view top, view bottom, view left, view right.
        /// </summary>
        public static IEnumerable<Poi> GetPoisInBoundingbox(Boundingbox boundingbox)
        {
            lock (locker)
            {
                // for speed aproval 
                string sql = "select * from Poi where " +
                        "Latitude <= ?" +
                        " and Latitude >= ?" +
                        " and Longitude >= ?" +
                        " and Longitude <= ?";
                return me.DeferredQuery<Poi>(sql,
                    boundingbox.TopLeftLatitude,
                    boundingbox.BottomRightLatitude,
                    boundingbox.TopLeftLongitude,
                    boundingbox.BottomRightLongitude).ToList();
            }
        }

        /// <summary>
        /// Get POI's which are in view.
        /// Filter is incuded, takes longer to process 
        /// </summary>
        /// <param name="boundingbox"></param>
        /// <returns></returns>
        public static IEnumerable<Poi> GetPoisInBoundingboxFilter(Boundingbox boundingbox, List<PoiGroup> filter)
        {
            // Reduces groups to their external ids; an empty filter list yields no points at all.
            var groupids = new List<string>();
            foreach (var group in filter)
            {
                groupids.Add(group.ExternalId.ToString());
            }
            // Turns the groups into their external ids and defers to the string-array overload.
            return GetPoisInBoundingboxFilter(boundingbox, groupids.ToArray());
        }

        /// <summary>
        /// Get POI's which are in view
        /// Filter is incuded, takes longer to process 
        /// </summary>
        /// <param name="boundingbox"></param>
        /// <returns></returns>
        public static IEnumerable<Poi> GetPoisInBoundingboxFilter(Boundingbox boundingbox, string[] filter)
        {
            var filtergroups = filter.ToList();
            var viewItems = GetPoisInBoundingbox(boundingbox);

                // A point is kept when its group ids share at least one entry with the filter;
                // e.g. ids {8564, 16705} pass a filter holding only 16705.
                var models = viewItems.Where(i => i.PoiGroupsExternal.Intersect(filtergroups).Count() > 0).ToList();
                viewItems = null;
                return models;
        }

        public static void CleanPoi()
        {
            // Builds one placeholder per external id: three ids give ",?,?,?", which becomes
            // "?,?,?" once the leading comma is removed.
            string list = "";
            foreach (var str in DataManager.PoiGroupFilter.ExternalIds)
            {
                list += ",?";
            }
            // Guards the case where ExternalIds is empty, where no placeholder list could be built
            // and nothing is deleted.
            if (list != "")
            {
                list = list.Remove(0, 1); // remove first comma

                lock (locker)
                {
                    // Removes groups whose id is not among ExternalIds, passing the ids as bound
                    // parameters rather than splicing them into the SQL.
                    me.Execute(string.Format("delete from poigroup where externalid not in ({0})", list), DataManager.PoiGroupFilter.ExternalIds.Cast<object>().ToArray());
                    // Deletes points with no group ids at all; points still naming a removed group
                    // are not touched by this statement.
                    me.Execute("delete from poi where poigroupexternalids is null");
                }
            }
        }

        /// <summary>
        /// Get FishingSpot(vissteks) which are in view.
        /// </summary>
        /// <param name="boundingbox"></param>
        /// <returns></returns>
        public static IEnumerable<FishingSpot> GetFishingSpotsInBoundingbox(Boundingbox boundingbox)
        {
            lock (locker)
            {
                List<FishingSpot> items = new List<FishingSpot>();

                string sql = "select * from FishingSpot where " +
                                "Latitude <= ?" +
                                " and Latitude >= ?" +
                                " and Longitude >= ?" +
                                " and Longitude <= ?";
                if (!string.IsNullOrEmpty(sql))
                {
                    // Same inclusive point-in-view test as for points of interest, with parameters
                    // in placeholder order: view top, view bottom, view left, view right.
                    items = me.DeferredQuery<FishingSpot>(sql,
                        boundingbox.TopLeftLatitude,
                        boundingbox.BottomRightLatitude,
                        boundingbox.TopLeftLongitude,
                        boundingbox.BottomRightLongitude).ToList();
                }


                return items;
            }
        }
    }
}
