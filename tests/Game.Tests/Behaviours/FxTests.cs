/*
 * Checks four effect components by driving them with the EngineLoop test loop, which the
 * constructor and Dispose both reset so every test starts from an empty loop and leaves none
 * behind. The shared "EngineLoop" collection makes xUnit run these classes one after another,
 * because they all share that loop's state. Each test builds GameObjects, attaches one component,
 * moves simulated time forward with Step and then checks activeSelf, or checks whether the object
 * was destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class FxTests : IDisposable
    {
        public FxTests()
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
            // The object stays inactive while the component is added, so the countdown can only
            // begin when SetActive(true) turns it on.
            go.SetActive(false);
            go.AddComponent<FX_Deactivate>().time = 1f;

            go.SetActive(true);
            // After 0.5 s the object is still shown. After a further 0.6 s, 1.1 s in all, it has
            // passed time = 1 and is hidden.
            EngineLoop.Step(0.5f);
            Assert.True(go.activeSelf);
            EngineLoop.Step(0.6f);
            Assert.False(go.activeSelf);

            // Turning the object on a second time must start a fresh 1 s countdown, so the same
            // 0.5 s and 1.1 s checks hold again.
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

            // The two steps add up to 0.55 s, which is past the 0.5 s lifespan but before the
            // extra tenth at 0.6 s, so the object must still exist. The next 0.1 s step brings the
            // total to 0.65 s.
            EngineLoop.Step(0.05f);
            EngineLoop.Step(0.5f);
            // Unity's overloaded equality makes a destroyed object compare equal to null, so these
            // checks detect destruction.
            Assert.True(go != null);
            EngineLoop.Step(0.1f);
            Assert.True(go == null);
        }

        [Fact]
        public void ActivateRandomSwitchesOnExactlyOneOfItsEffects()
        {
            // The pick is random, so 30 fresh rounds give each case a chance to appear.
            for (int n = 0; n < 30; n++)
            {
                List<GameObject> fx = new List<GameObject>();
                for (int i = 0; i < 2; i++)
                {
                    fx.Add(new GameObject("Fx" + i));
                    fx[i].SetActive(false);
                }
                GameObject go = new GameObject("Picker");
                go.SetActive(false);
                go.AddComponent<FX_Activate_Random>().fx = fx;
                go.SetActive(true);
                EngineLoop.Step(0.02f);

                Assert.Single(fx.FindAll(f => f.activeSelf));
            }
            // A bad index or a null pick would show up as an "Error" line in the loop's log.
            Assert.DoesNotContain(EngineLoop.Log, line => line.StartsWith("Error"));
        }

        [Fact]
        public void HideOnPlayHidesTheObjectOnceAndLetsItBeShownLater()
        {
            GameObject go = new GameObject("Fx");
            go.AddComponent<FX_Hide_On_Play>();
            // The component hides its object as soon as it is added.
            Assert.False(go.activeSelf);

            // Showing the object again afterwards must last through a frame, which proves the
            // hiding happens once and does not repeat.
            go.SetActive(true);
            EngineLoop.Step(0.02f);
            Assert.True(go.activeSelf);
        }
    }
}
