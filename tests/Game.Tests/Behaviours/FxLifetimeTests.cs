using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class FxLifetimeTests : IDisposable
    {
        public FxLifetimeTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void DeactivateHidesTheObjectTimeSecondsAfterEachActivation()
        {
            GameObject go = new GameObject("Fx");
            go.SetActive(false);
            go.AddComponent<FX_Deactivate>().time = 1f;

            go.SetActive(true);
            EngineLoop.Step(0.5f);
            Assert.True(go.activeSelf);
            EngineLoop.Step(0.6f);
            Assert.False(go.activeSelf);

            go.SetActive(true);
            EngineLoop.Step(0.5f);
            Assert.True(go.activeSelf);
            EngineLoop.Step(0.6f);
            Assert.False(go.activeSelf);
        }

        [Fact]
        public void LifespanDestroysTheObjectATenthOfASecondAfterItsLifespan()
        {
            GameObject go = new GameObject("Fx");
            go.AddComponent<FX_Lifespan>().lifespan = 0.5f;

            EngineLoop.Step(0.05f);
            EngineLoop.Step(0.5f);
            Assert.True(go != null);
            EngineLoop.Step(0.1f);
            Assert.True(go == null);
        }
    }
}
