/*
 * Checks that BFLightingManager keeps only the child named by CurrentLightSet active and falls
 * back to DefaultLightSet when that is null. It also checks that a second manager destroys itself
 * and leaves the first one's default in place. Changes take effect on the next engine step.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Lighting
{
    [Collection("EngineLoop")]
    public class BFLightingManagerTests : IDisposable
    {
        public BFLightingManagerTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void OnlyTheCurrentLightSetStaysActiveAndTheDefaultStandsInWhenNoneIsSet()
        {
            GameObject lighting = new GameObject("Lighting");
            GameObject day = new GameObject("Day");
            GameObject night = new GameObject("Night");
            day.transform.SetParent(lighting.transform, false);
            night.transform.SetParent(lighting.transform, false);
            BFRenderSettings nightSettings = night.AddComponent<BFRenderSettings>();
            day.AddComponent<BFRenderSettings>();
            lighting.AddComponent<BFLightingManager>();
            BFLightingManager.DefaultLightSet = "Day";

            EngineLoop.Step(0.02f);
            Assert.True(day.activeSelf);
            Assert.False(night.activeSelf);
            // The lookup finds Night's settings even while its object is inactive.
            Assert.Same(nightSettings, BFLightingManager.GetRenderSettings("Night"));

            BFLightingManager.CurrentLightSet = "Night";
            // Turned back on by hand to show that the next step switches it off again.
            day.SetActive(true);
            EngineLoop.Step(0.02f);
            Assert.False(day.activeSelf);
            Assert.True(night.activeSelf);

            BFLightingManager.CurrentLightSet = null;
            EngineLoop.Step(0.02f);
            Assert.True(day.activeSelf);
            Assert.False(night.activeSelf);

            // A name with no matching child turns every set off instead of using the default.
            BFLightingManager.CurrentLightSet = "Dusk";
            EngineLoop.Step(0.02f);
            Assert.False(day.activeSelf);
            Assert.False(night.activeSelf);
        }

        [Fact]
        public void ASecondLightingManagerRemovesItself()
        {
            new GameObject("Lighting").AddComponent<BFLightingManager>();
            BFLightingManager.DefaultLightSet = "Day";
            GameObject extra = new GameObject("Room lighting");
            extra.AddComponent<BFLightingManager>();
            EngineLoop.Step(0.02f);

            // Unity's overloaded == reports a destroyed object as null, which Assert.Null would
            // not see.
            Assert.True(extra == null);
            Assert.Equal("Day", BFLightingManager.DefaultLightSet);
        }
    }
}
