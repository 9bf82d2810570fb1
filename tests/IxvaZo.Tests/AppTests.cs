/*
 * Exercises the app's screens by driving a Phone with command strings such as tap, type, back,
 * dialog and screen, and reading the text it returns. One SyncedApp, shared by every test in the
 * "app" collection, starts the web API server and performs a first start against it. Most tests
 * then work on a Phone made by Copy from that first start's data folder and dispose it at the end
 * of their using block. Each screen command adds one record, and the tests index the result of
 * Phone.Screens in that order. Lines such as "opens: ..." for launched intents are matched against
 * the whole output.
 */
using System;
using System.IO;
using Xunit;

namespace IxvaZo.Tests
{
    /// <summary>
    /// The web API replacement, and a data folder after a first start against it (the database
    /// unpacked and synced), which each test copies.
    /// </summary>
    public sealed class SyncedApp : IDisposable
    {
        /// <summary>
        /// Property initializers run before the constructor body, so Api.Url exists when the Phone
        /// below is given it.
        /// </summary>
        public ApiServer Api { get; } = new ApiServer();
        public Phone Phone { get; }
        public string FirstStart { get; }

        public SyncedApp()
        {
            Phone = new Phone { ApiUrl = Api.Url };
            // The first start ends with a screen command, whose record the start test reads.
            FirstStart = Phone.Run("screen");
        }

        /// <summary>
        /// Each call gives a new Phone on the fixture's data folder with the same API address;
        /// tests that change state use this, not the fixture's own Phone.
        /// </summary>
        public Phone Copy() => new Phone(Phone.DataFolder) { ApiUrl = Api.Url };

        public void Dispose()
        {
            // The Phone is disposed before the server it talks to; ApiServer.Dispose then puts
            // IXVAZO_API_URL back.
            Phone.Dispose();
            Api.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one SyncedApp for the whole collection, hands it to each test class
    /// constructor that asks for it, and runs the collection's tests one after another.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<SyncedApp>
    {
    }

    /// <summary>
    /// The screens, used through the device as a user would.
    /// </summary>
    [Collection("app")]
    public class AppTests
    {
        private readonly SyncedApp app;

        public AppTests(SyncedApp app)
        {
            this.app = app;
        }

        [Fact]
        public void Start_UnpacksTheDatabaseAndOpensHome_ASecondStartKeepsDatabaseAndSettings()
        {
            // Index 0 is the record of the first start's screen command, which must show the home
            // activity.
            Assert.StartsWith("activity: ActivityZoeken", Phone.Screens(app.FirstStart)[0]);
            Assert.True(File.Exists(Path.Combine(app.Phone.DataFolder, "ixvazo.db3")));

            using (var phone = app.Copy())
            {
                // The language is switched to German in the settings; the API address then points
                // at a closed port, so the next Run can only show what the data folder already
                // holds.
                phone.Run("tap linkInstellingen", "tap actInstellingen_talen_layout_de", "back");
                phone.ApiUrl = Phone.ClosedPort();
                var again = Phone.Screens(phone.Run("tap btnLijst", "screen"));
                // The list row and the German title show that the database and the language
                // setting both survived.
                Assert.Contains("row lstVisstekken 0: Grote Plas", again[0]);
                Assert.Contains("title=\"Liste aller Gewässer\"", again[0]);
            }
        }

        [Fact]
        public void Start_CopiesALegacyFishbadgesFileOnce()
        {
            using (var phone = new Phone())
            {
                // This is a fresh Phone, not a copy: its data folder gets a legacy fishbadges.xml
                // holding one number before the app starts.
                File.WriteAllText(Path.Combine(phone.DataFolder, "fishbadges.xml"),
                    "<?xml version=\"1.0\"?><ArrayOfFishBadge><FishBadge><Id>1234567</Id></FishBadge></ArrayOfFishBadge>");
                var screen = phone.Run("tap linkInstellingen", "screen");
                // The number must appear among the settings' numbers, and the file must be gone
                // afterwards.
                Assert.Contains("view txt_listitem_activityinstellingen_vispasnummer TextView text=\"1234567\"", screen);
                Assert.False(File.Exists(Path.Combine(phone.DataFolder, "fishbadges.xml")));
            }
        }

        [Fact]
        public void ExternalStart_OpensTheMapAtTheGivenPlace()
        {
            using (var phone = app.Copy())
            {
                // An external start with coordinates must open the map centred there at zoom 16,
                // with an extern marker and with waters drawn.
                var screen = phone.Start("external=true lat=52.33 lon=5.45", "screen");
                Assert.StartsWith("activity: ActivityKaart", screen);
                Assert.Contains("map camera=52.33000,5.45000 zoom=16", screen);
                Assert.Contains("marker title=\"\" snippet=\"\" at=52.33000,5.45000 icon=location_extern_active", screen);
                Assert.Contains("polygon 0 points=", screen);
            }
        }

        [Fact]
        public void Map_DrawsWatersWithHoles_AndATapOpensTheWater()
        {
            using (var phone = app.Copy())
            {
                // The first maptap, north and east of the lake, is the point ApiParserTests
                // expects outside it and must leave the map open; the second, inside, must open
                // the water.
                var screens = Phone.Screens(phone.Run("type txtLocatie Grote Plas", "tap btnKaart", "screen",
                    "maptap 52.21 5.32", "screen", "maptap 52.19 5.295", "screen"));
                Assert.Contains("map camera=52.19000,5.30000 zoom=16", screens[0]);
                Assert.Contains("polygon 0 points=7 holes=1 stroke=#990072BC fill=#990072BC", screens[0]);
                Assert.StartsWith("activity: ActivityKaart", screens[1]);
                Assert.StartsWith("activity: ActivityFisharea", screens[2]);
                Assert.Contains("view textViewFishareaName TextView text=\"Grote Plas\"", screens[2]);
            }
        }

        [Fact]
        public void Map_TypeDialog_MyPosition_AndLegend()
        {
            using (var phone = app.Copy())
            {
                // Item 1 of the type dialog is picked and confirmed; after the GPS position is set
                // and the locate button is tapped, the camera must sit on that position with
                // type=2, and after buttonMore the legend icon must show.
                var screens = Phone.Screens(phone.Run("type txtLocatie Grote Plas", "tap btnKaart", "tap buttonMapType", "screen",
                    "dialog 1", "dialog positive", "gps 52.2 5.31", "tap buttonLocatie", "tap buttonMore", "screen"));
                Assert.Contains("dialog title=\"Map type\" message=\"\" items=[\"Traffic\",\"Satellite\"] checked=0", screens[0]);
                Assert.Contains("map camera=52.20000,5.31000 zoom=16 type=2", screens[1]);
                Assert.Contains("view legendaIcon ImageView image=ic_map_water_purplelight", screens[1]);
            }
        }

        [Fact]
        public void Map_RefreshBelowZoom13_AsksToZoomIn()
        {
            using (var phone = app.Copy())
            {
                // The map command sets zoom 12, one below the 13 in the test name, so the load
                // button must only raise the toast.
                var screen = phone.Run("type txtLocatie Grote Plas", "tap btnKaart", "map 52.19 5.30 12", "tap buttonLoad", "screen");
                Assert.Contains("toast \"You are zoomed out too far...\"", screen);
            }
        }

        [Fact]
        public void Filter_ShowsTheChosenFacilitiesAndSpots_WhoseMarkersOpenTheirDetails()
        {
            using (var phone = app.Copy())
            {
                // Boxes 0 and 8 are ticked and saved; unticking 8 later removes the spot marker
                // while facility 2001's marker stays, so box 8 governs the fishing spots here.
                var output = phone.Run("type txtLocatie Grote Plas", "tap btnKaart", "tap layoutKaartLegenda",
                    "tap chkFilter 0", "tap chkFilter 8", "dialog positive", "tap linButtonSave", "screen",
                    "marker Steiger De Haven", "tap laysRoute", "screen", "back", "marker Visstek Oeverlanden", "tap btnShare", "screen",
                    "back", "tap layoutKaartLegenda", "tap chkFilter 8", "tap linButtonSave", "screen");
                var screens = Phone.Screens(output);
                // The facility's snippet carries id 2001 after a p, and the spot's carries 3001
                // after an s; facility 2002's name is absent from the map.
                Assert.Contains("marker title=\"Steiger De Haven\" snippet=\"p2001\" at=52.19200,5.29300 icon=pin_steiger", screens[0]);
                Assert.Contains("marker title=\"Trailerhelling Noord\"", screens[0]);
                Assert.DoesNotContain("Hengelsport Van Dam", screens[0]);
                Assert.Contains("marker title=\"Visstek Oeverlanden\" snippet=\"s3001\"", screens[0]);
                Assert.Contains("view tvTitle TextView text=\"Steiger De Haven\"", screens[1]);
                Assert.Contains("opens: android.intent.action.VIEW http://maps.google.co.in/maps?q=52.192,5.293", output);
                Assert.Contains("view FishingSpot_Title TextView text=\"Visstek Oeverlanden\"", screens[2]);
                Assert.DoesNotContain("Visstek Oeverlanden", screens[3]);
                Assert.Contains("marker title=\"Steiger De Haven\"", screens[3]);
                Assert.Contains("opens: android.intent.action.SEND", output);
            }
        }

        [Fact]
        public void List_SearchesWaters_AndOpensTheDetail()
        {
            using (var phone = app.Copy())
            {
                // Zeearm is row 3 of the full list; typing zee must leave it as the only row.
                var screens = Phone.Screens(phone.Run("tap btnLijst", "screen", "type tbxZoeken zee", "screen", "tap lstVisstekken 0", "screen"));
                Assert.Contains("row lstVisstekken 3: Zeearm", screens[0]);
                Assert.Contains("row lstVisstekken 0: Zeearm", screens[1]);
                Assert.DoesNotContain("row lstVisstekken 1:", screens[1]);
                Assert.Contains("view textViewFishareaName TextView text=\"Zeearm\"", screens[2]);
                Assert.Contains("view tableRowThirdRod", screens[2]);
            }
        }

        [Fact]
        public void HelpAndAbout_ShowTheirTexts_AndAboutOpensMailAndStore()
        {
            using (var phone = app.Copy())
            {
                // The two taps on the about screen must launch a mail intent and a store intent,
                // which appear in the output after the screens.
                var output = phone.Run("tap linkHelp", "screen", "back", "tap linkInfo", "screen", "tap txtLink", "tap Info_Vismaatapp");
                var screens = Phone.Screens(output);
                Assert.Contains("view helptext_header2 TextView text=\"- Home screen:\"", screens[0]);
                Assert.Contains("view txtVersienummer TextView text=\"Version 193 - 1.93", screens[1]);
                Assert.Contains("opens: android.intent.action.SENDTO mailto:ixvazo@hengelbond.example", output);
                Assert.Contains("opens: android.intent.action.VIEW market://details?id=nl.mijnvismaat", output);
            }
        }

        [Fact]
        public void Settings_AddEditDeleteNumbers_AndLanguage_StoredOnPause()
        {
            using (var phone = app.Copy())
            {
                // Trace of the numbers: add 111 gives [111], add 222 gives [111,222], editing row
                // 1 gives [111,333], deleting row 0 leaves [333]; Dutch is then chosen and the
                // screen is recorded before back.
                var screens = Phone.Screens(phone.Run("tap linkInstellingen", "tap actInstellingen_buttonAdd", "type input 111",
                    "dialog positive", "tap actInstellingen_buttonAdd", "type input 222", "dialog positive",
                    "tap img_listitem_activityinstellingen_vispasnummer_aanpassen 1", "type input 333", "dialog positive",
                    "tap img_listitem_activityinstellingen_vispasnummer_verwijderen 0", "dialog positive",
                    "tap actInstellingen_talen_layout_nl", "screen", "back"));
                Assert.Contains("view txt_listitem_activityinstellingen_vispasnummer TextView text=\"333\"", screens[0]);
                Assert.DoesNotContain("text=\"111\"", screens[0]);
                Assert.Contains("view actInstellingen_checkBoxVispas AppCompatRadioButton text=\"\" checked=true", screens[0]);
                Assert.Contains("view txt_layout_talen_instellingen TextView text=\"Taalinstellingen:\"", screens[0]);

                // A new Run that opens the settings again must still show 333 with Dutch checked,
                // so both were stored before the earlier Run ended.
                var again = phone.Run("tap linkInstellingen", "screen");
                Assert.Contains("text=\"333\"", again);
                Assert.Contains("view actInstellingen_talen_checkbox_nl AppCompatRadioButton text=\"\" checked=true", again);
            }
        }

        [Fact]
        public void LocationOff_AsksToSwitchItOn_AndOpensTheSettings()
        {
            using (var phone = app.Copy())
            {
                // With GPS off, ticking chkGPS and opening the map must raise the Location dialog,
                // and confirming it opens the system location settings.
                var output = phone.Run("gps off", "tap chkGPS", "tap btnKaart", "screen", "dialog positive");
                Assert.Contains("dialog title=\"Location\"", output);
                Assert.Contains("opens: android.settings.LOCATION_SOURCE_SETTINGS", output);
            }
        }
    }
}
