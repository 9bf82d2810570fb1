/*
 * Drives ApiParser against the web API from stubs/Api, which ApiServer runs in this process on a
 * loopback port, and checks what ends up in the local database. xUnit builds a new instance of the
 * class for every test, so each test gets its own TempDatabase and a server freshly loaded from
 * seed.json, and Dispose removes both afterwards. Sync runs the three update jobs in a fixed
 * order: pois, then waters, then fishing spots. The tests compare sorted id strings from Ids and
 * GroupExternalIds against literals matching the seed. The account tests go through the server's
 * token-guarded routes, and the last two tests aim the parser at an address where nothing useful
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IxvaZo.BL;
using IxvaZo.BL.Contracts;
using IxvaZo.DAL;
using IxvaZo.DL;
using IxvaZo.SAL;
using Xunit;

namespace IxvaZo.Tests
{
    /// <summary>ApiParser's jobs against the stand-in web API and its seed data (stubs/Api/seed.json).</summary>
    public class ApiParserTests : IDisposable
    {
        // The seed changed some items and deleted others after this date.
        private static readonly DateTime Split = new DateTime(2020, 1, 1);
        // The seed's tiny JPEG.
        private const string Jpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAABAAEBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z";

        /// <summary>
        /// Field initializers run before the constructor body, so the server is already up, and
        /// IXVAZO_API_URL already points at it, when the parameterless ApiParser is created below.
        /// </summary>
        private readonly TempDatabase db = new TempDatabase();
        private readonly ApiServer server = new ApiServer();
        private readonly ApiParser parser;
        /// <summary>
        /// Receives the Size of every UpdateProgress event in arrival order; the shape assertions
        /// compare it with stored ShapeSize values.
        /// </summary>
        private readonly List<int> progress = new List<int>();

        public ApiParserTests()
        {
            parser = new ApiParser();
            parser.UpdateProgress += (sender, e) => progress.Add(((UpdateProgressEventArgs)e).Size);
        }

        /// <summary>
        /// The server goes first, which puts IXVAZO_API_URL back to its earlier value, and then the
        /// temporary database goes.
        /// </summary>
        public void Dispose()
        {
            server.Dispose();
            db.Dispose();
        }

        /// <summary>
        /// Ordinal sorting makes the joined string deterministic; it sorts as text (for example
        /// "10" before "9"), which does no harm with the equal-length ids used here.
        /// </summary>
        private static string Ids<T>() where T : IBusinessEntity, new() =>
            string.Join(",", Database.GetItems<T>().Select(i => i.Id).OrderBy(i => i, StringComparer.Ordinal));

        /// <summary>
        /// ExternalId is turned into text before sorting so the result lines up with
        /// DataManager.PoiGroupFilter.ExternalIds, which the tests sort with the same ordinal
        /// comparer.
        /// </summary>
        private static string GroupExternalIds() =>
            string.Join(",", Database.GetItems<PoiGroup>().Select(g => g.ExternalId.ToString()).OrderBy(i => i, StringComparer.Ordinal));

        /// <summary>
        /// Every job must report success; passing since selects the overloads that take a start
        /// moment.
        /// </summary>
        private void Sync(DateTime? since = null)
        {
            Assert.True(since == null ? parser.UpdatePois() : parser.UpdatePois(since.Value));
            Assert.True(since == null ? parser.UpdateFishAreas(true) : parser.UpdateFishAreas(since.Value, true));
            Assert.True(since == null ? parser.UpdateFishingSpots() : parser.UpdateFishingSpots(since.Value));
        }

        [Fact]
        public void FullSync_InSmallPages_StoresEverythingCleanedAndWithShapes()
        {
            // Two per page is far below the stub's default of 200; if the value reaches the stub
            // as pagesize, the eight facilities come in four pages.
            parser.PageSize = 2;
            Sync();

            // The foreign group and the facility without a group are cleaned away; the facility whose
            // only group is foreign stays.
            Assert.Equal(string.Join(",", DataManager.PoiGroupFilter.ExternalIds.OrderBy(i => i, StringComparer.Ordinal)), GroupExternalIds());
            Assert.Equal("2001,2002,2003,2004,2005,2006,2007,2008", Ids<Poi>());
            Assert.Equal("3001,3002,3003", Ids<FishingSpot>());

            // Waters come without shapes; each with a shape is fetched (one progress event each), the
            // one without is dropped.
            Assert.Equal("1001,1002,1003,1005", Ids<FishArea>());
            var areas = Database.GetItems<FishArea>().ToList();
            // The stub sets ShapeSize to the length of the base64 AreaStringZip it builds, so each
            // stored water must keep that pairing.
            Assert.All(areas, a => Assert.Equal(a.ShapeSize, a.AreaStringZip.Length));
            // Both sides are sorted, so only the multiset counts: one event per stored water, each
            // reporting that water's ShapeSize, in any order.
            Assert.Equal(areas.Select(a => a.ShapeSize).OrderBy(s => s), progress.OrderBy(s => s));

            // The lake has a hole and covers the zoom-16 view around the facilities and spots.
            var lake = Database.GetItem<FishArea>("1001");
            // Two rings: the outer boundary plus the hole.
            Assert.Equal(2, lake.AreaListCoordinates.Count);
            // The first point must count as inside the lake and the second, farther north and
            // east, as outside.
            Assert.True(lake.CoordinateIsInArea(new Coordinate(52.18958, 5.29524)));
            Assert.False(lake.CoordinateIsInArea(new Coordinate(52.21, 5.32)));
            // Corners go top-left then bottom-right, ±0.0127 in latitude and ±0.0116 in longitude
            // around the point above: 52.20228, 5.28364 to 52.17688, 5.30684.
            var view = new Boundingbox(52.18958 + 0.0127, 5.29524 - 0.0116, 52.18958 - 0.0127, 5.29524 + 0.0116);
            // Only the lake falls in that box, while all eight facilities and all three spots do.
            Assert.Equal("1001", string.Join(",", IxvaZoDatabase.GetFishAreasInBoundingbox(view).Select(a => a.Id)));
            Assert.Equal(8, IxvaZoDatabase.GetPoisInBoundingbox(view).Count());
            Assert.Equal(3, IxvaZoDatabase.GetFishingSpotsInBoundingbox(view).Count());
        }

        [Fact]
        public void SecondSync_SinceAnEarlierDate_AppliesDeletionsAndLaterChangesOnly()
        {
            // A full sync first, so the local state matches the seed before the older state is put
            // back by hand.
            Sync();
            // Kept to show later that a water with no change after Split keeps its stored shape.
            var shape1002 = Database.GetItem<FishArea>("1002").AreaStringZip;
            // What a device that synced before the split still holds: items deleted since, local
            // copies that differ, an older shape, a foreign group.
            Database.SaveItem(new PoiGroup { Id = "7777", ExternalId = 8565, Name = "Vervallen" });
            Database.SaveItem(new PoiGroup { Id = "9999", ExternalId = 9999, Name = "Campings" });
            Database.SaveItem(new Poi { Id = "2090", Name = "Deleted before the split", PoiGroupExternalIds = "8564" });
            Database.SaveItem(new Poi { Id = "2091", Name = "Deleted after the split", PoiGroupExternalIds = "8564" });
            foreach (var id in new[] { "2001", "2002" })
            {
                var poi = Database.GetItem<Poi>(id);
                poi.Name = "Local";
                Database.SaveItem(poi);
            }
            // 1090 borrows 1002's shape so that it is a complete water; the second sync must
            // remove it.
            Database.SaveItem(new FishArea { Id = "1090", Name = "Vervallen", AreaStringZip = shape1002, ShapeSize = shape1002.Length });
            // Setting 1003's ModifiedShape back makes its stored shape older than the server's.
            var area = Database.GetItem<FishArea>("1003");
            area.ModifiedShape = new DateTime(2019, 1, 1);
            Database.SaveItem(area);
            Database.SaveItem(new FishingSpot { Id = "3090", Name = "Vervallen" });
            // Only the events of the second sync should count.
            progress.Clear();

            parser.PageSize = 1;
            // The stub answers modifiedsince and deletedsince only with entries strictly later
            // than the given ticks, so anything changed or deleted before Split is not reported at
            // all.
            Sync(Split);

            Assert.Equal(string.Join(",", DataManager.PoiGroupFilter.ExternalIds.OrderBy(i => i, StringComparer.Ordinal)), GroupExternalIds());
            // 2090 stays because its deletion comes before Split and is never reported; 2091's
            // later deletion removes it.
            Assert.Equal("2001,2002,2003,2004,2005,2006,2007,2008,2090", Ids<Poi>());
            // 2001 keeps its local name because the server has no change for it after Split, while
            // 2002 gets the server's name back.
            Assert.Equal("Local", Database.GetItem<Poi>("2001").Name);
            Assert.Equal("Hengelsport Van Dam", Database.GetItem<Poi>("2002").Name);
            Assert.Equal("1001,1002,1003,1005", Ids<FishArea>());
            // 1090 is gone, and 1002 keeps the same shape that was fetched in the first sync.
            Assert.Equal(shape1002, Database.GetItem<FishArea>("1002").AreaStringZip);
            var changed = Database.GetItem<FishArea>("1003");
            // Exactly one progress event, for 1003, shows that only the water whose local
            // ModifiedShape was set back had its shape fetched again.
            Assert.Equal(new[] { changed.ShapeSize }, progress);
            Assert.Equal(new DateTime(2020, 6, 15, 10, 0, 0), changed.ModifiedShape);
            // The fetched shape has a single ring of seven points and no hole.
            Assert.Equal(7, Assert.Single(changed.AreaListCoordinates).Count);
            // The local-only spot 3090 is removed, and the seed's three spots stay.
            Assert.Equal("3001,3002,3003", Ids<FishingSpot>());
        }

        [Fact]
        public void ResourcesAndPictures_OfAWaterAFacilityAndASpot_LoadWithTheirImages()
        {
            var jpegStart = new byte[] { 0xFF, 0xD8 };
            var pngStart = new byte[] { 0x89, 0x50, 0x4E, 0x47 };

            // Water 1001 has two resources, a picture then a document, in that order; the
            // picture's bytes must start with the JPEG marker.
            var water = parser.GetFishAreasResources("1001");
            Assert.Equal(new[] { ResourceType.Picture, ResourceType.Document }, water.Select(r => r.ResouceType));
            Assert.Equal(jpegStart, parser.GetPicture(water[0].Id, 0, "resource").Take(2));

            // Facility 2002 has one picture, 4003, whose MimeType comes back as "resource"; that
            // value is then passed on as GetPicture's last argument.
            var facility = Assert.Single(parser.GetProvisionPictures("2002"));
            Assert.Equal(("4003", "resource"), (facility.Id, facility.MimeType));
            // The stub ignores the size segment of both image routes, so 300 here and 600 below
            // still give the stored image.
            Assert.Equal(pngStart, parser.GetPicture(facility.Id, 300, facility.MimeType).Take(4));

            var spot = parser.GetFishingSpotPictures("3001");
            Assert.Equal("5001,5002", string.Join(",", spot.Select(p => p.Id)));
            // The stub returns the base64 it stored, so the decoded bytes must equal the seed's
            // JPEG exactly.
            Assert.Equal(Convert.FromBase64String(Jpeg), parser.GetPicture("5001", 600));

            // The stub answers 404 for an owner or image it does not know; the parser is expected
            // to give empty lists and a null image.
            Assert.Empty(parser.GetFishAreasResources("0"));
            Assert.Empty(parser.GetProvisionPictures("0"));
            Assert.Empty(parser.GetFishingSpotPictures("0"));
            Assert.Null(parser.GetPicture("0"));
        }

        [Fact]
        public void Account_CreateUserLoginAddSpotAndUploadPicture_InARow()
        {
            // CreateUser must return a non-empty value, and the new name and secret must then sign
            // in.
            Assert.False(string.IsNullOrEmpty(parser.CreateUser(new User { UserName = "piet", Secret = "geheim", Email = "piet@example.org" })));
            Assert.True(parser.Login("piet", "geheim"));

            // The stub stamps a posted spot with Store.Now, built from the local DateTime.Now, so
            // a moment read from the same clock just before the post lies before the new spot's
            // Modified.
            var before = DateTime.Now;
            var spot = parser.AddFishingSpot(new FishingSpot { Name = "Nieuwe stek", Note = "Baars", Latitude = 52.1905, Longitude = 5.2950 });
            Assert.False(string.IsNullOrEmpty(spot?.Id));
            // The returned spot must also be in the local database, under the Id the server
            // assigned.
            Assert.Equal("Nieuwe stek", Database.GetItem<FishingSpot>(spot.Id).Name);

            // The JPEG goes up as base64 text; the stub decodes it, refuses empty or invalid data
            // and files it under the spot.
            var picture = parser.FishingSpotUploadPicture(spot, Jpeg);
            Assert.False(string.IsNullOrEmpty(picture?.Id));
            Assert.Equal(picture.Id, Assert.Single(parser.GetFishingSpotPictures(spot.Id)).Id);
            Assert.Equal(Convert.FromBase64String(Jpeg), parser.GetPicture(picture.Id));

            // A later sync brings the posted spot back (and nothing older).
            Database.ClearTable<FishingSpot>();
            Assert.True(parser.UpdateFishingSpots(before));
            Assert.Equal(spot.Id, Ids<FishingSpot>());
        }

        [Fact]
        public void Account_WrongSecretEmptyNameOrNoLogin_IsRefused()
        {
            // A second profile with the same name gets a conflict from the stub, which CreateUser
            // is expected to report as an empty string.
            Assert.False(string.IsNullOrEmpty(parser.CreateUser(new User { UserName = "piet", Secret = "geheim" })));
            Assert.Equal("", parser.CreateUser(new User { UserName = "piet", Secret = "anders" }));

            // Each of these fails at the stub: a wrong secret, an unknown name, an empty name (the
            // colon would sit at index 0, and the stub needs it after 0), and an empty secret,
            // which matches no stored Secret.
            Assert.False(parser.Login("piet", "fout"));
            Assert.False(parser.Login("onbekend", "geheim"));
            Assert.False(parser.Login("", "geheim"));
            Assert.False(parser.Login("piet", ""));

            // No sign-in succeeded, so no token was issued, and both token-guarded posts must come
            // back null.
            Assert.Null(parser.AddFishingSpot(new FishingSpot { Name = "Zonder login", Latitude = 52.19, Longitude = 5.29 }));
            Assert.Null(parser.FishingSpotUploadPicture(new FishingSpot { Id = "3001" }, Jpeg));
            // The sync shows that neither post reached the server: three spots, and still two
            // pictures on 3001.
            Assert.True(parser.UpdateFishingSpots());
            Assert.Equal("3001,3002,3003", Ids<FishingSpot>());
            Assert.Equal(2, parser.GetFishingSpotPictures("3001").Count);
        }

        [Fact]
        public void ShapeFetch_WhenTheServerCannotBeReached_IsFalseAndKeepsTheWater()
        {
            // A water saved locally with a ShapeSize of 10 but no shape.
            Database.SaveItem(new FishArea { Id = "1001", Name = "Grote Plas", ShapeSize = 10 });
            // With nothing listening, the shape fetch fails, and the water must not be dropped.
            Assert.False(new ApiParser(Phone.ClosedPort()).UpdateEmptyFishAreas());
            Assert.Equal("1001", Ids<FishArea>());
        }

        [Theory]
        [InlineData("closed port")]
        [InlineData("wrong path")]
        public void Update_WhenTheServerCannotBeReached_IsFalse(string how)
        {
            string url;
            if (how == "wrong path")
            {
                // The server runs, but every request path gets an extra prefix that matches no
                // stub route, so each request gets 404.
                url = server.Url + "/nothing/here";
            }
            else
            {
                // Binding port 0 lets the system choose a free loopback port; after the listener
                // stops, nothing listens there.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var offline = new ApiParser(url);

            Assert.False(offline.UpdatePoiGroups());
            Assert.False(offline.UpdatePois());
            Assert.False(offline.UpdateFishAreas(true));
            Assert.False(offline.UpdateFishingSpots());
            Assert.False(offline.Login("piet", "geheim"));
            Assert.Equal("", offline.CreateUser(new User { UserName = "piet", Secret = "geheim" }));
            Assert.Null(offline.GetPicture("5001"));
            // Failed jobs must write nothing: all four tables of this test's database stay empty.
            Assert.Equal(0, Database.CountTable<PoiGroup>() + Database.CountTable<Poi>() + Database.CountTable<FishArea>() + Database.CountTable<FishingSpot>());
        }
    }
}
