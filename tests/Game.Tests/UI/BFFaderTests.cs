/*
 * Tests BFFader's Show and Hide by stepping EngineLoop time and reading the CanvasGroup's alpha
 * and interactable flag. MakeFader builds the object with a 0.5 s fade and steps one frame so the
 * new components start before a test calls Show or Hide. The expected values follow from the
 * timings. With Delay 0.25, a Step of 0.2 is still inside the delay, so the object stays inactive
 * at alpha 0. A further 0.3 reaches 0.25 into the fade, alpha 0.5, and another 0.3 finishes it.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
    /// <summary>
    /// BFFader through the frame loop: its fades run on LeanTween tweens.
    /// </summary>
    [Collection("EngineLoop")]
    public class BFFaderTests : IDisposable
    {
        public BFFaderTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        private static BFFader MakeFader(out CanvasGroup group)
        {
            GameObject go = new GameObject("fader");
            group = go.AddComponent<CanvasGroup>();
            BFFader fader = go.AddComponent<BFFader>();
            fader.Length = 0.5f;
            EngineLoop.Step(0.02f);
            return fader;
        }

        [Fact]
        public void Show_WaitsItsDelay_ActivatesTheObject_FadesIn_ThenCallsBack()
        {
            BFFader fader = MakeFader(out CanvasGroup group);
            fader.Delay = 0.25f;
            fader.gameObject.SetActive(false);
            bool done = false;

            fader.Show(() => done = true);
            // Input is enabled as soon as Show is called, before its delay or fade begins.
            Assert.True(group.interactable);

            EngineLoop.Step(0.2f);
            Assert.False(fader.gameObject.activeSelf);
            Assert.Equal(0f, group.alpha);

            EngineLoop.Step(0.3f);
            Assert.True(fader.gameObject.activeSelf);
            Assert.Equal(0.5f, group.alpha, 3);
            Assert.False(done);

            EngineLoop.Step(0.3f);
            Assert.Equal(1f, group.alpha);
            Assert.True(done);
            Assert.False(fader.IsTweening);
        }

        [Fact]
        public void Hide_BlocksInputOnlyWhenItsFadeEnds_AndAShowMidwayCancelsIt()
        {
            BFFader fader = MakeFader(out CanvasGroup group);
            fader.Show();
            EngineLoop.Step(0.6f);

            bool hidden = false;
            fader.Hide(() => hidden = true);
            EngineLoop.Step(0.25f);
            // Halfway through the hide (0.25 of 0.5 s) input is still accepted, and it turns off
            // only once alpha reaches 0.
            Assert.True(group.interactable);
            Assert.Equal(0.5f, group.alpha, 3);

            EngineLoop.Step(0.3f);
            Assert.False(group.interactable);
            Assert.Equal(0f, group.alpha);
            Assert.True(hidden);

            fader.Show();
            EngineLoop.Step(0.6f);
            hidden = false;
            fader.Hide(() => hidden = true);
            EngineLoop.Step(0.2f);
            // A Show 0.2 s into the hide cancels it, so the hide's callback never runs and the
            // group ends at full alpha with input on.
            fader.Show();
            EngineLoop.Step(1f);
            Assert.False(hidden);
            Assert.True(group.interactable);
            Assert.Equal(1f, group.alpha);
        }
    }
}
