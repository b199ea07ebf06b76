/*
 * Checks the connectivity widget's offline panel by setting Application.internetReachability and
 * stepping the EngineLoop. The widget is given its panel and text while inactive, so both are in
 * place when it activates.
 */
using System;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class InternetConnectivityWidgetTests : IDisposable
    {
        public InternetConnectivityWidgetTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void PanelShowsOnlyAfterTenSecondsOfflineAndHidesOnReconnect()
        {
            GameObject go = new GameObject("Connectivity");
            go.SetActive(false);
            InternetConnectivityWidget widget = go.AddComponent<InternetConnectivityWidget>();
            widget.VisiblePanel = new GameObject("Panel");
            widget.TimeText = new GameObject("Time").AddComponent<TextMeshProUGUI>();
            go.SetActive(true);

            Application.internetReachability = NetworkReachability.NotReachable;
            EngineLoop.Step(0.5f);
            // A total of 10.5 s offline must not show the panel yet.
            for (int i = 0; i < 10; i++)
            {
                EngineLoop.Step(1f);
            }
            Assert.False(widget.VisiblePanel.activeSelf);

            // After 13.2 s of steps the panel is shown, and the text counts whole seconds: "12s".
            EngineLoop.Step(2.7f);
            Assert.True(widget.VisiblePanel.activeSelf);
            Assert.Equal("12s", widget.TimeText.text);

            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            EngineLoop.Step(0.1f);
            Assert.False(widget.VisiblePanel.activeSelf);

            // A reconnect resets the offline count, so 5 s offline afterwards stays below the
            // threshold.
            Application.internetReachability = NetworkReachability.NotReachable;
            EngineLoop.Step(5f);
            Assert.False(widget.VisiblePanel.activeSelf);
        }
    }
}
