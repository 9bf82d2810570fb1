/*
 * Checks the database queries and DataManager's caches against a TempDatabase that each test
 * creates and disposes, since xUnit builds a new instance of the class for every test. Areas,
 * fishing spots, facilities and their groups are saved through Database, then read back through
 * IxvaZoDatabase or DataManager and compared as sorted id lists or as name lists. Database and
 * DataManager are static, so what one test stores or caches is shared state. The last two tests
 * need no database: they check a FishArea's shape test and its permission rules on the object
 * alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using IxvaZo.BL;
using IxvaZo.BL.Contracts;
using IxvaZo.DAL;
using IxvaZo.DL;
using Newtonsoft.Json;
using Xunit;

namespace IxvaZo.Tests
{
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// One per test, because xUnit makes a new instance for each test; Dispose below releases
        /// it when the test ends.
        /// </summary>
        private readonly TempDatabase db = new TempDatabase();

        public void Dispose() => db.Dispose();

        // The map view: latitudes 52.0 to 52.5, longitudes 5.0 to 5.5.
        private static readonly Boundingbox View = new Boundingbox(52.5, 5.0, 52.0, 5.5);

        private static FishArea Area(string id, double tlLat, double tlLon, double brLat, double brLon) =>
            new FishArea { Id = id, Name = id, LattitudeTopLeft = tlLat, LongitudeTopLeft = tlLon, LattitudeBottomRight = brLat, LongitudeBottomRight = brLon };

        /// <summary>
        /// Spans latitudes 52.1 to 52.4 and longitudes 5.1 to 5.4, wholly inside View, so only the
        /// three filter fields decide whether a bounding-box query keeps it.
        /// </summary>
        private static FishArea InView(string id, bool night, bool rod, string stay)
        {
            var area = Area(id, 52.4, 5.1, 52.1, 5.4);
            area.NightFishingCard = night;
            area.ThirdFishingRod = rod;
            area.OverNightStay = stay;
            return area;
        }

        /// <summary>
        /// Ordinal sorting makes the result independent of the order a query returns rows in; for
        /// example, ids inside and around in either order both give around,inside.
        /// </summary>
        private static string Ids(IEnumerable<IBusinessEntity> items) =>
            string.Join(",", items.Select(i => i.Id).OrderBy(i => i, StringComparer.Ordinal));

        /// <summary>
        /// Builds an AreaStringZip value: the rings as JSON arrays of [latitude, longitude] pairs,
        /// gzip-compressed, then base64. The gzip stream is disposed before ToArray so that its
        /// final block is in the buffer; ToArray still works on a MemoryStream that has been
        /// closed.
        /// </summary>
        private static string Zip(params double[][][] rings)
        {
            using (var buffer = new MemoryStream())
            {
                using (var gzip = new GZipStream(buffer, CompressionMode.Compress))
                {
                    var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(rings));
                    gzip.Write(json, 0, json.Length);
                }
                return Convert.ToBase64String(buffer.ToArray());
            }
        }

        private static void SaveGroups(params int[] externalIds)
        {
            foreach (var id in externalIds)
                Database.SaveItem(new PoiGroup { Id = id.ToString(), ExternalId = id, Name = "group " + id });
        }

        [Fact]
        public void Job16_QueriesFindWhatIsInView()
        {
            var shapeDate = new DateTime(2020, 5, 1);
            var area = InView("a1", false, false, null);
            area.ModifiedShape = shapeDate;
            Database.SaveItem(area);
            Database.SaveItem(new FishingSpot { Id = "s1", Latitude = 52.2, Longitude = 5.2 });
            // Latitude 53.2 is north of View's 52.5, so s2 must be left out.
            Database.SaveItem(new FishingSpot { Id = "s2", Latitude = 53.2, Longitude = 5.2 });
            SaveGroups(8564);
            Database.SaveItem(new Poi { Id = "p1", Latitude = 52.2, Longitude = 5.2, PoiGroupExternalIds = "8564" });

            Assert.Equal("a1", Ids(IxvaZoDatabase.GetFishAreasInBoundingbox(View)));
            Assert.Equal("s1", Ids(IxvaZoDatabase.GetFishingSpotsInBoundingbox(View)));
            // The group filter holds the group saved just above, so p1 with external id 8564
            // passes.
            Assert.Equal("p1", Ids(IxvaZoDatabase.GetPoisInBoundingboxFilter(View, DataManager.PoiGroupFilter.Items)));
            Assert.Equal("a1", Ids(IxvaZoDatabase.GetEmptyFishAreas()));
            Assert.Equal("a1", IxvaZoDatabase.GetFishAreaWithKey("a1").Id);
            Assert.Null(IxvaZoDatabase.GetFishAreaWithKey("unknown"));
            Assert.Equal(shapeDate, IxvaZoDatabase.GetFishAreaModifiedShapeWithKey("a1"));
        }

        [Theory]
        [InlineData("plain", "around,inside")]
        [InlineData("orig", "inside")]
        [InlineData("JK", "around,inside")]
        [InlineData("ws", "around,inside")]
        public void BoundingboxVariantsFindWatersAroundAndInsideTheView(string variant, string expected)
        {
            // inside lies within View, around encloses View entirely, and outside touches none of
            // it.
            Database.SaveItems(new[]
            {
                Area("inside", 52.4, 5.1, 52.1, 5.4),
                Area("around", 53.0, 4.5, 51.5, 6.0),
                Area("outside", 54.0, 7.0, 53.5, 7.5),
            });

            var found = variant switch
            {
                "plain" => IxvaZoDatabase.GetFishAreasInBoundingbox(View),
                "orig" => IxvaZoDatabase.GetFishAreasInBoundingbox_orig(View),
                "JK" => IxvaZoDatabase.GetFishAreasInBoundingbox_JK(View),
                _ => IxvaZoDatabase.GetFishAreasInBoundingbox_ws(View),
            };

            // Only orig gives a different result: it keeps inside but leaves out around, the area
            // that encloses View.
            Assert.Equal(expected, Ids(found));
        }

        [Theory]
        [InlineData("plain", true, "all")]
        [InlineData("plain", false, "all,nonight,norod,nostay")]
        [InlineData("JK", true, "all")]
        [InlineData("JK", false, "all,nonight,norod,nostay")]
        [InlineData("ws", true, "all")]
        [InlineData("ws", false, "all,nonight,norod,nostay")]
        public void BoundingboxFiltersNarrowOnlyWhenSet(string variant, bool filtersOn, string expected)
        {
            // Each area except all lacks exactly one of the three things the filters ask for.
            Database.SaveItems(new[]
            {
                InView("all", true, true, "ja"),
                InView("nonight", false, true, "ja"),
                InView("norod", true, false, "ja"),
                InView("nostay", true, true, "nee"),
            });
            // The stay value is matched in lower case.
            string stay = filtersOn ? "Ja" : "";

            // With the filters off, both flags are false and the stay text is empty, and every
            // area is expected back; with them on, only all comes back.
            var found = variant switch
            {
                "plain" => IxvaZoDatabase.GetFishAreasInBoundingbox(View, filtersOn, filtersOn, stay),
                "JK" => IxvaZoDatabase.GetFishAreasInBoundingbox_JK(View, filtersOn, filtersOn, stay),
                _ => IxvaZoDatabase.GetFishAreasInBoundingbox_ws(View, filtersOn, filtersOn, stay),
            };

            Assert.Equal(expected, Ids(found));
        }

        [Fact]
        public void FacilitiesAreKeptByTheirGroupFilter_GivenAsExternalIdsOrAsGroups()
        {
            // No groups are stored yet: filtering them gives none.
            Assert.Empty(DataManager.PoiGroupFilter.Filter(new[] { "8565" }));
            // Only kept is inside View with 8565 among its comma-separated group ids: other has
            // another group, none has no groups, and away lies at latitude 53.2.
            Database.SaveItems(new[]
            {
                new Poi { Id = "other", Latitude = 52.2, Longitude = 5.2, PoiGroupExternalIds = "8564" },
                new Poi { Id = "kept", Latitude = 52.2, Longitude = 5.2, PoiGroupExternalIds = "13363,8565" },
                new Poi { Id = "none", Latitude = 52.2, Longitude = 5.2 },
                new Poi { Id = "away", Latitude = 53.2, Longitude = 5.2, PoiGroupExternalIds = "8565" },
            });

            Assert.Equal("kept", Ids(IxvaZoDatabase.GetPoisInBoundingboxFilter(View, new[] { "8565" })));
            // A PoiGroup list gives the same result through its ExternalId 8565, even though no
            // group is stored in this test.
            Assert.Equal("kept", Ids(IxvaZoDatabase.GetPoisInBoundingboxFilter(View, new List<PoiGroup> { new PoiGroup { Id = "pg8565", ExternalId = 8565 } })));
        }

        [Fact]
        public void EmptyFishAreasSizeSkipsNonPositiveSizes()
        {
            // Worked sum: empty (10) and null (5) have no shape and count; zero and negative are
            // skipped for their size; shaped has AreaStringZip abc and is left out; 10 + 5 = 15.
            Database.SaveItems(new[]
            {
                new FishArea { Id = "empty", AreaStringZip = "", ShapeSize = 10 },
                new FishArea { Id = "null", ShapeSize = 5 },
                new FishArea { Id = "zero", AreaStringZip = "", ShapeSize = 0 },
                new FishArea { Id = "negative", ShapeSize = -3 },
                new FishArea { Id = "shaped", AreaStringZip = "abc", ShapeSize = 100 },
            });

            Assert.Equal(15, IxvaZoDatabase.GetEmptyFishAreasSize());
        }

        [Fact]
        public void CleanPoiRemovesUnknownGroupsAndFacilitiesWithoutGroups()
        {
            SaveGroups(8564, 999);
            Database.SaveItems(new[]
            {
                new Poi { Id = "grouped", PoiGroupExternalIds = "8564" },
                new Poi { Id = "ungrouped" },
            });

            // Expected to delete group 999 and the facility without groups, and to keep 8564 and
            // grouped.
            IxvaZoDatabase.CleanPoi();

            Assert.Equal("8564", Ids(Database.GetItems<PoiGroup>()));
            Assert.Equal("grouped", Ids(Database.GetItems<Poi>()));
        }

        [Fact]
        public void Job17_DataManagerCachesGroupsAndWaters()
        {
            SaveGroups(8564, 13370);
            DataManager.SaveFishAreas(new[] { Area("Grote Vijver", 0, 0, 0, 0), Area("Kanaal", 0, 0, 0, 0) });

            Assert.Equal(2, DataManager.PoiGroupFilter.Items.Count);
            Assert.Equal("13370", Ids(DataManager.PoiGroupFilter.Filter(new[] { "13370" })));
            // A lower-case part of a name finds the area, so the search ignores case.
            Assert.Equal("Grote Vijver", Ids(DataManager.GetFishAreaBySearch("vijver")));
            // Once read, GetFishAreas hands back the very list held in FishAreas, not a new one.
            Assert.Same(DataManager.GetFishAreas(), DataManager.FishAreas);
        }

        [Fact]
        public void PoiGroupsComeInExternalIdsOrderWithTheirPins()
        {
            SaveGroups(13370, 999, 8565, 8564);

            var items = DataManager.PoiGroupFilter.Items;

            Assert.Equal(new[] { 8564, 8565, 13370 }, items.Select(g => g.ExternalId));
            // Groups come back ordered by external id, without 999, and each one carries its own
            // pin image.
            Assert.Equal(new[] { "pin_steiger", "pin_aangepaste_visstek", "pin_forelvijver" }, items.Select(g => g.PinImage));
        }

        [Theory]
        [InlineData("x", "Alpha,Beta,Gamma")]
        [InlineData(" ALP ", "Alpha")]
        public void SearchFiltersFromTwoCharacters(string search, string expected)
        {
            Database.SaveItems(new[]
            {
                new FishArea { Id = "3", Name = "Gamma" },
                new FishArea { Id = "1", Name = "Alpha" },
                new FishArea { Id = "2", Name = "Beta" },
                new FishArea { Id = "4", Name = "" },
            });

            // A one-character search is expected to return every named area sorted by name,
            // leaving out the empty name; the spaced, upper-case ALP is trimmed and matched
            // regardless of case.
            var names = DataManager.GetFishAreaBySearch(search).Select(f => f.Name);

            Assert.Equal(expected, string.Join(",", names));
        }

        [Theory]
        [InlineData("save", "Alpha,Beta")]
        [InlineData("saveMany", "Alpha,Beta")]
        [InlineData("delete", "")]
        [InlineData("deleteAll", "")]
        public void WritesClearTheFishAreaCache(string write, string expected)
        {
            // GetFishAreas fills the cache before the write, so the assertions below show that
            // each kind of write empties it.
            Database.SaveItem(new FishArea { Id = "1", Name = "Alpha" });
            DataManager.GetFishAreas();
            var beta = new FishArea { Id = "2", Name = "Beta" };

            switch (write)
            {
                case "save": DataManager.SaveFishArea(beta); break;
                case "saveMany": DataManager.SaveFishAreas(new[] { beta }); break;
                case "delete": DataManager.DeleteFishArea("1"); break;
                default: DataManager.DeleteFishAreas(); break;
            }

            Assert.Null(DataManager.FishAreas);
            Assert.Equal(expected, string.Join(",", DataManager.GetFishAreas().Select(f => f.Name)));
        }

        [Theory]
        [InlineData(52.35, 5.35, true)]
        [InlineData(52.5, 5.2, false)]
        [InlineData(52.15, 5.15, false)]
        public void CoordinateIsInAreaUsesTheOuterRingAndItsHole(double lat, double lon, bool expected)
        {
            // The first ring is the outer square 52.0–52.4 by 5.0–5.4, the second a hole 52.1–52.2
            // by 5.1–5.2. Traced: (52.35, 5.35) is inside the square and outside the hole, so
            // true; (52.5, 5.2) lies north of the square; (52.15, 5.15) falls in the hole, so
            // false.
            var area = new FishArea
            {
                AreaStringZip = Zip(
                    new[] { new[] { 52.0, 5.0 }, new[] { 52.4, 5.0 }, new[] { 52.4, 5.4 }, new[] { 52.0, 5.4 } },
                    new[] { new[] { 52.1, 5.1 }, new[] { 52.2, 5.1 }, new[] { 52.2, 5.2 }, new[] { 52.1, 5.2 } }),
            };

            Assert.Equal(expected, area.CoordinateIsInArea(new Coordinate(lat, lon)));
        }

        [Theory]
        // Water documents (VISpas, kleine, zee), then the user's (kleine, zee, VISpas).
        [InlineData(false, false, false, false, false, true, FishingPermission.NoFishBadge)]
        [InlineData(false, true, false, true, false, false, FishingPermission.Allowed)]
        [InlineData(true, false, false, true, false, true, FishingPermission.NotAllowed)]
        [InlineData(true, false, false, false, false, true, FishingPermission.Allowed)]
        [InlineData(false, false, true, false, true, false, FishingPermission.Allowed)]
        [InlineData(false, false, true, false, false, true, FishingPermission.NotAllowed)]
        public void FishingPermissionFollowsTheDocuments(bool vispas, bool kleine, bool zee,
            bool userKleine, bool userZee, bool userVispas, FishingPermission expected)
        {
            var area = new FishArea { VISpas = vispas, KleineVISpas = kleine, ZeeVISpas = zee };

            // The badge list is empty in every row, so only the flags decide; for example, a sea
            // water with the user's zee document is Allowed, but with only the user's VISpas it is
            // NotAllowed.
            Assert.Equal(expected, area.getFishingPermission(new List<FishBadge>(), userKleine, userZee, userVispas));
        }
    }
}
