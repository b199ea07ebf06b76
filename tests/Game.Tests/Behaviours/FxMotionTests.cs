/*
 * Runs FX_Transform_Follower and Drift through the shared EngineLoop. The follower should copy a
 * rotated, scaled target's position and rotation plus offsets, and with constrainToFloor set it
 * should change only its height. Drift should move by Direction per second in self or world space.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class FxMotionTests : IDisposable
    {
        public FxMotionTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Compares by distance under 0.001, so float error from the 90-degree rotations does not
        /// fail the test.
        /// </summary>
        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " but was " + actual);
        }

        [Fact]
        public void FollowerKeepsItsOffsetInTheTargetsSpaceAndCanBePinnedToTheFloor()
        {
            GameObject target = new GameObject("Target");
            target.transform.position = new Vector3(10f, 3f, 0f);
            target.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            target.transform.localScale = new Vector3(2f, 2f, 2f);
            FX_Transform_Follower follower = new GameObject("Follower").AddComponent<FX_Transform_Follower>();
            follower.follow = target;
            follower.position = true;
            follower.rotation = true;
            follower.offsetPosition = new Vector3(1f, 0f, 0f);
            follower.offsetRotation = new Vector3(0f, 10f, 0f);

            EngineLoop.Step(0.02f);
            // Offset (1,0,0) times scale 2 is (2,0,0), and yawed 90 degrees it points along -z. So
            // (10,3,0) + (0,0,-2) = (10,3,-2), and the yaw is 90 + 10 = 100.
            AssertNear(new Vector3(10f, 3f, -2f), follower.transform.position);
            AssertNear(new Vector3(0f, 100f, 0f), follower.transform.eulerAngles);

            follower.constrainToFloor = true;
            EngineLoop.Step(0.02f);
            // Only y is expected to change, to 8.25; x and z stay as before.
            AssertNear(new Vector3(10f, 8.25f, -2f), follower.transform.position);
        }

        [Fact]
        public void DriftMovesDirectionUnitsPerSecondInTheChosenSpace()
        {
            GameObject local = new GameObject("Local");
            local.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            Drift localDrift = local.AddComponent<Drift>();
            localDrift.Direction = new Vector3(2f, 0f, 0f);
            localDrift.Space = Space.Self;
            GameObject world = new GameObject("World");
            world.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            Drift worldDrift = world.AddComponent<Drift>();
            worldDrift.Direction = new Vector3(2f, 0f, 0f);
            worldDrift.Space = Space.World;

            EngineLoop.Step(0.25f);
            EngineLoop.Step(0.25f);

            // Two 0.25 s steps at 2 units per second move 1 unit. For the Self drift that is along
            // local x, which the 90-degree yaw turns to -z; for the World drift it is along world
            // x.
            AssertNear(new Vector3(0f, 0f, -1f), local.transform.position);
            AssertNear(new Vector3(1f, 0f, 0f), world.transform.position);
        }
    }
}
