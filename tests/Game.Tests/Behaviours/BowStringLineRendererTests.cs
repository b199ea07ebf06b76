/*
 * Builds a unit hierarchy with two objects named right_weapon. It checks that a
 * BowStringLineRenderer, once its bow is activated, takes as drawPoint the one beneath the bow's
 * origin ancestor, and that after one loop step the line's second point tracks it.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class BowStringLineRendererTests : IDisposable
    {
        public BowStringLineRendererTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        [Fact]
        public void StringEndFollowsTheRightWeaponUnderTheNearestOrigin()
        {
            GameObject unit = new GameObject("Unit");
            // A decoy at (9,9,9) directly under the unit, outside origin; drawPoint must not be
            // this one.
            Child(unit, "right_weapon", new Vector3(9f, 9f, 9f));
            GameObject origin = Child(unit, "origin", Vector3.zero);
            GameObject hand = Child(Child(origin, "rig", Vector3.zero), "hand", new Vector3(0f, 1f, 0f));
            GameObject weapon = Child(hand, "right_weapon", new Vector3(1f, 0f, 0f));
            GameObject bow = Child(Child(origin, "body", Vector3.zero), "bow", new Vector3(0f, 0f, 2f));
            bow.SetActive(false);
            LineRenderer line = bow.AddComponent<LineRenderer>();
            BowStringLineRenderer bowString = bow.AddComponent<BowStringLineRenderer>();

            bow.SetActive(true);
            Assert.Same(weapon.transform, bowString.drawPoint);

            weapon.transform.position = new Vector3(3f, 4f, 5f);
            EngineLoop.Step(0.02f);
            // The expected point is the weapon's world position (3,4,5) minus the bow's world
            // position (0,0,2), since origin and body sit at zero and nothing is rotated or
            // scaled.
            Assert.Equal(new Vector3(3f, 4f, 3f), line.GetPosition(1));
        }
    }
}
