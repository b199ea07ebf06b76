/*
 * Checks the screen helpers in UIHelpers. Filling a container should reuse its existing children,
 * add any that are missing and hide any left over. An indicator should be placed at the screen
 * point of a world object. Durations, past times and epoch dates should format as shown, and hex
 * strings should read as colours. The engine loop is reset before and after every test, and the
 * shared collection keeps these tests from running alongside others that use it.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
    /// <summary>
    /// How the screens write times and read colours, and fill their containers.
    /// </summary>
    [Collection("EngineLoop")]
    public class UIHelpersTests : IDisposable
    {
        public UIHelpersTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            // Resetting again on teardown keeps state from this test out of the next test in the
            // collection.
            EngineLoop.Reset();
        }

        [Fact]
        public void AContainer_ReusesItsChildren_MakesWhatIsMissing_AndHidesWhatIsLeftOver()
        {
            GameObject panel = new GameObject("Costs");
            GameObject template = new GameObject("CostText");
            template.AddComponent<TMPro.TextMeshProUGUI>();
            template.transform.SetParent(panel.transform, false);

            // The template already sits under the panel as its first child, so three values give
            // three children. The template itself comes back as shown[0], and the other two are
            // new objects.
            var shown = UIHelpers.SetupContainer<TMPro.TextMeshProUGUI, int>(template, panel, new[] { 5, 10, 20 }, (text, amount) => text.SetText(amount.ToString()));
            Assert.Equal(3, panel.transform.childCount);
            Assert.Same(template.transform, shown[0]);
            Assert.Equal(new[] { "5", "10", "20" }, shown.ConvertAll(t => t.GetComponent<TMPro.TextMeshProUGUI>().text));

            // Asking for one item keeps child 0 active and deactivates the other two rather than
            // destroying them, so the child count stays at 3.
            shown = UIHelpers.SetupContainer(template, panel, 1);
            Assert.Single(shown);
            Assert.Equal(3, panel.transform.childCount);
            Assert.True(panel.transform.GetChild(0).gameObject.activeSelf);
            Assert.False(panel.transform.GetChild(1).gameObject.activeSelf);
            Assert.False(panel.transform.GetChild(2).gameObject.activeSelf);
        }

        [Fact]
        public void AWorldObjectsIndicator_SitsAtItsScreenPoint_RaisedByAnOffsetInCanvasUnits()
        {
            Camera camera = new GameObject("Camera").AddComponent<Camera>();
            GameObject building = new GameObject("Building");
            building.transform.position = new Vector3(0f, 0f, 10f);
            Canvas canvas = new GameObject("Overlay").AddComponent<Canvas>();
            canvas.scaleFactor = 2f;
            GameObject indicator = new GameObject("Indicator");
            indicator.transform.SetParent(canvas.transform, false);

            // The building sits 10 units in front of the default camera, so it projects to the
            // screen centre. The 70 offset is multiplied by the canvas scale factor of 2, giving
            // 140 pixels.
            Vector3 position = UIHelpers.PositionOffsetFromGameObject(camera, building, indicator.transform, new Vector3(0f, 70f));

            Assert.Equal(Screen.width / 2f, position.x, 3);
            Assert.Equal(Screen.height / 2f + 140f, position.y, 3);
            Assert.Equal(0f, position.z);
        }

        [Fact]
        public void Durations_ShowTheirTwoLargestUnits_AndTimeLeftCountsAStartedSecond()
        {
            Assert.Equal("45s", UIHelpers.SecondsToTimeString(45));
            // Once minutes appear, the seconds unit is shown even when it is zero.
            Assert.Equal("4m 0s", UIHelpers.SecondsToTimeString(240));
            // 3959 seconds shows as 1h 5m: the leftover 59 seconds are dropped, not rounded up
            // into a minute.
            Assert.Equal("1h 5m", UIHelpers.SecondsToTimeString(3600 + 5 * 60 + 59));
            Assert.Equal("2d 3h", UIHelpers.SecondsToTimeString(2 * 86400 + 3 * 3600 + 120));
            Assert.Equal("0s", UIHelpers.SecondsToTimeString(-5));

            // A started second counts as a whole one: 200 ms shows as 1s, and 60.5 s shows as 1m
            // 1s.
            Assert.Equal("1s", UIHelpers.ToTimeString(TimeSpan.FromMilliseconds(200)));
            Assert.Equal("1m 1s", UIHelpers.ToTimeString(TimeSpan.FromSeconds(60.5)));

            Assert.Equal("2:05", UIHelpers.GetTimeRemaining(125));
            // Minutes are not rolled into hours, so 4500 seconds reads 75:00.
            Assert.Equal("75:00", UIHelpers.GetTimeRemaining(4500));
        }

        [Fact]
        public void PastTimes_ShowTheirLargestUnit_AndDatesReadMillisecondsSinceTheEpoch()
        {
            // 200 minutes shows only its largest whole unit, 3h, and a time in the future shows
            // 0s.
            Assert.Equal("3h", UIHelpers.PastTimeToString(DateTime.UtcNow - TimeSpan.FromMinutes(200)));
            Assert.Equal("2d", UIHelpers.PastTimeToString(DateTime.UtcNow - TimeSpan.FromHours(50)));
            Assert.Equal("0s", UIHelpers.PastTimeToString(DateTime.UtcNow + TimeSpan.FromMinutes(1)));

            long millis = (long)(new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Utc) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            // The expected text is built through ToLocalTime, so the check holds in any time zone.
            string expected = new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("M/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(expected, UIHelpers.ToDateString(millis, "M/dd/yyyy"));
        }

        [Fact]
        public void HexColours_ReadRGBAndAnOptionalAlpha()
        {
            Color gold = UIHelpers.HexToColor("FFCE00FF");
            Assert.Equal(new Color(1f, 206f / 255f, 0f, 1f), gold);
            Assert.Equal(new Color(0f, 0f, 1f, 1f), UIHelpers.HexToColor("#0000FF"));
            // 0x80 is 128, and 128/255 is about 0.502, which matches 0.5 to two places.
            Assert.Equal(0.5f, UIHelpers.HexToColor("00000080").a, 2);
        }
    }
}
