/*
 * Steps a BFRandomFader through the shared EngineLoop and samples the CanvasGroup alpha on its
 * GameObject, which the test reads without adding a CanvasGroup itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    /// <summary>
    /// Tests in the EngineLoop collection do not run in parallel, and Reset runs before and after
    /// each one so loop state never carries over.
    /// </summary>
    [Collection("EngineLoop")]
    public class BFRandomFaderTests : IDisposable
    {
        public BFRandomFaderTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void FadesUpToMaxOpacityThenBackDown()
        {
            GameObject go = new GameObject("Glow");
            BFRandomFader fader = go.AddComponent<BFRandomFader>();
            fader.MinOpacity = 0f;
            fader.MaxOpacity = 1f;
            fader.Speed = 0.5f;
            CanvasGroup group = go.GetComponent<CanvasGroup>();

            List<float> alphas = new List<float>();
            for (int i = 0; i < 7; i++)
            {
                EngineLoop.Step(0.5f);
                alphas.Add(group.alpha);
            }

            // Speed 0.5 over 0.5 s steps moves the alpha 0.25 per step. The first sample is still
            // 0, the fifth reaches 1, the sixth holds at 1, and then the alpha falls.
            Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f, 1f, 1f, 0.75f }, alphas.ToArray());
        }
    }
}
