/*
 * Drives copies of a shared app through scripted taps, typing and dialog answers, then asserts on
 * the text dumps each "screen" step returns. xUnit hands in the shared SyncedApp through the "app"
 * collection; each test disposes its own copy, so changes stay within that test. Phone.Screens
 * splits one run's output so each dump can be checked by index.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace IxvaZo.Tests
{
    /// <summary>
    /// Faults once found in the screens' own code, each through the device.
    /// </summary>
    [Collection("app")]
    public class ScreenFaultTests
    {
        private readonly SyncedApp app;

        public ScreenFaultTests(SyncedApp app)
        {
            this.app = app;
        }

        [Fact]
        public void FacilityFilter_IsStillTickedAfterARestart()
        {
            using (var phone = app.Copy())
            {
                // The first run only ticks filter 3 and saves; nothing is asserted until the map
                // is reopened below.
                phone.Run("type txtLocatie Grote Plas", "tap btnKaart", "tap layoutKaartLegenda", "tap chkFilter 3", "tap linButtonSave");
                var screens = Phone.Screens(phone.Run("tap btnKaart", "screen", "tap layoutKaartLegenda", "screen"));
                Assert.Contains("marker title=\"Hengelsport Van Dam\" snippet=\"p2002\"", screens[0]);
                Assert.DoesNotContain("Steiger De Haven", screens[0]);
                // Captures the checked state of every filter box in screen order.
                var ticked = Regex.Matches(screens[1], "view chkFilter AppCompatCheckBox text=\"\" checked=(true|false)").Select(m => m.Groups[1].Value);
                // Twelve boxes with only index 3 ticked, the one tapped above.
                Assert.Equal("false,false,false,true,false,false,false,false,false,false,false,false", string.Join(",", ticked));
            }
        }

        [Fact]
        public void ExternalStart_WithoutCoordinates_CentresOnTheDefault()
        {
            using (var phone = app.Copy())
            {
                Assert.Contains("map camera=52.18958,5.29524 zoom=16", phone.Start("external=true", "screen"));
            }
        }

        [Fact]
        public void WaterWithNightFishingOnly_ShowsOnlyTheNightFishingRow()
        {
            using (var phone = app.Copy())
            {
                var screen = phone.Run("tap btnLijst", "type tbxZoeken nachtvis", "tap lstVisstekken 0", "screen");
                Assert.Contains("view tableRowNightfishing", screen);
                Assert.Contains("view text7value2_nv", screen);
                Assert.DoesNotContain("view tableRowOvernightstay", screen);
                // The trailing space keeps this from matching text7value2_nv, which must be
                // present.
                Assert.DoesNotContain("view text7value2 ", screen);
            }
        }

        [Theory]
        [InlineData("positive", "checked=true", false)]
        [InlineData("negative", "checked=false", true)]
        public void SmallVispasWithNumbersListed_AsksToClearThem(string answer, string smallChecked, bool numbersKept)
        {
            using (var phone = app.Copy())
            {
                // Adding number 4242 before choosing the small VISpas is what makes the
                // clear-numbers dialog appear.
                var screens = Phone.Screens(phone.Run("tap linkInstellingen", "tap actInstellingen_buttonAdd", "type input 4242",
                    "dialog positive", "tap actInstellingen_button_vispassen", "screen", "dialog " + answer, "screen"));
                Assert.Contains("dialog title=\"Kleine VISpas\"", screens[0]);
                Assert.Contains("view actInstellingen_checkBoxVispassen AppCompatRadioButton text=\"\" " + smallChecked, screens[1]);
                Assert.Contains("view actInstellingen_checkBoxVispas AppCompatRadioButton text=\"\" checked=false", screens[1]);
                // Answering positive selects the small VISpas and removes 4242; negative leaves it
                // unselected and keeps the number.
                Assert.Equal(numbersKept, screens[1].Contains("text=\"4242\""));
            }
        }
    }
}
