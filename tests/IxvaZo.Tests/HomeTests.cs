/*
 * Drives the app's home screen through Phone processes and reads the screens they print. The
 * shared SyncedApp fixture of the app collection supplies the first start's output and its data
 * folder. Most tests run their commands on app.Copy(), and one runs them on a new Phone built from
 * the fixture's data folder.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace IxvaZo.Tests
{
    /// <summary>
    /// The home screen (ActivityZoeken) through the device.
    /// </summary>
    [Collection("app")]
    public class HomeTests
    {
        private readonly SyncedApp app;

        public HomeTests(SyncedApp app)
        {
            this.app = app;
        }

        /// <summary>
        /// Returns the text of the txtUpdate view in a screen dump, or an empty string when the
        /// screen has none.
        /// </summary>
        private static string LastUpdate(string screen) => Regex.Match(screen, "view txtUpdate TextView text=\"([^\"]*)\"").Groups[1].Value;

        [Fact]
        public void FirstStart_UpdatesFromTheApi_AndTheMapOpensOnASearchedWater()
        {
            // "Last update: " is 13 characters and the date 10 more, so the first 23 characters
            // drop any time that follows.
            Assert.Equal("Last update: " + DateTime.Now.ToString("dd-MM-yyyy"), LastUpdate(app.FirstStart).Substring(0, 23));
            using (var phone = app.Copy())
            {
                var screen = phone.Run("type txtLocatie nachtvis", "tap btnKaart", "screen");
                Assert.StartsWith("activity: ActivityKaart", screen);
                Assert.Contains("map camera=52.33000,5.45000 zoom=16", screen);
            }
        }

        [Fact]
        public void Update_AfterALastUpdateStoredInAnotherForm_StartsFromTheDatabaseDate()
        {
            using (var phone = app.Copy())
            {
                var prefs = Path.Combine(phone.DataFolder, "shared_prefs", "ixvazo.xml");
                // Before the restart, rewrites the stored lastupdate value into a date-time form
                // other than the one the app writes.
                File.WriteAllText(prefs, Regex.Replace(File.ReadAllText(prefs), "(name=\"lastupdate\">)[^<]*", "${1}31-12-2020 10:00:00"));
                var screen = phone.Run("screen");
                Assert.DoesNotContain("toast", screen);
                Assert.Equal("Last update: " + DateTime.Now.ToString("dd-MM-yyyy"), LastUpdate(screen).Substring(0, 23));
            }
        }

        [Fact]
        public void FailedUpdate_KeepsTheLastUpdate()
        {
            // Phone copies the fixture's files, and its ApiUrl defaults to a loopback port that
            // nothing listens on, so the update on this start fails.
            using (var phone = new Phone(app.Phone.DataFolder))
            {
                var screen = phone.Run("screen");
                Assert.Contains("toast \"Update failed, please try again later.\"", screen);
                Assert.Equal(LastUpdate(app.FirstStart), LastUpdate(screen));
            }
        }

        [Fact]
        public void Search_EmptyOrUnknown_OpensNothing()
        {
            using (var phone = app.Copy())
            {
                // The first screen follows a tap with an empty search field, the second a search
                // for an unknown name.
                var screens = Phone.Screens(phone.Run("tap btnKaart", "screen", "type txtLocatie Atlantis", "tap btnKaart", "screen"));
                Assert.StartsWith("activity: ActivityZoeken", screens[0]);
                Assert.Contains("toast \"Enter a place or water.\"", screens[0]);
                Assert.StartsWith("activity: ActivityZoeken", screens[1]);
                Assert.Contains("toast \"No water found.\"", screens[1]);
            }
        }
    }
}
