/*
 * Tests BFRelativeSlider by resting a RectTransform at an anchored position and stepping
 * EngineLoop. Show moves it by OffsetPos, so (10, 20) plus (0, 100) gives (10, 120). Hide returns
 * it to the rest point. A Hide partway through a Show cancels that Show.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
    /// <summary>
    /// BFRelativeSlider through the frame loop: it slides by OffsetPos from where it rests.
    /// </summary>
    [Collection("EngineLoop")]
    public class BFRelativeSliderTests : IDisposable
    {
        public BFRelativeSliderTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void Show_SlidesByTheOffset_AndHideMidwayCancelsItAndSlidesBack()
        {
            GameObject go = new GameObject("slider");
            RectTransform rect = (RectTransform)go.transform;
            rect.anchoredPosition = new Vector2(10f, 20f);
            BFRelativeSlider slider = go.AddComponent<BFRelativeSlider>();
            slider.OffsetPos = new Vector2(0f, 100f);
            int shown = 0;

            slider.Show(() => shown++);
            EngineLoop.Step(0.6f);
            Assert.Equal(new Vector2(10f, 120f), rect.anchoredPosition);
            Assert.Equal(1, shown);

            slider.Hide();
            EngineLoop.Step(0.6f);
            Assert.Equal(new Vector2(10f, 20f), rect.anchoredPosition);

            slider.Show(() => shown++);
            EngineLoop.Step(0.2f);
            // After 0.2 s the slide is partway, with y strictly between 20 and 120. The Hide then
            // cancels it, so the second Show's callback never runs and shown stays 1.
            Assert.True(rect.anchoredPosition.y > 20f && rect.anchoredPosition.y < 120f);
            slider.Hide();
            EngineLoop.Step(0.6f);
            Assert.Equal(new Vector2(10f, 20f), rect.anchoredPosition);
            Assert.Equal(1, shown);
        }
    }
}
