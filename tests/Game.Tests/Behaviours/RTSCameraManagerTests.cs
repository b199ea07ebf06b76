/*
 * Checks RTSCameraManager playing a path of camera nodes by copying each node's position and field
 * of view onto one source camera. Node builds each node, and Run steps the EngineLoop while it
 * tracks the furthest x reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Behaviours
{
    [Collection("EngineLoop")]
    public class RTSCameraManagerTests : IDisposable
    {
        public RTSCameraManagerTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Each node carries its own Camera for the field of view, and TweenTime is the time taken
        /// to reach that node.
        /// </summary>
        static RTSCameraNode Node(float x, float fov, float tweenTime)
        {
            GameObject go = new GameObject("Node");
            go.transform.position = new Vector3(x, 0f, 0f);
            go.AddComponent<Camera>().fieldOfView = fov;
            RTSCameraNode node = go.AddComponent<RTSCameraNode>();
            node.TweenTime = tweenTime;
            return node;
        }

        /// <summary>Runs the frames and returns the furthest x the camera reached.</summary>
        static float Run(Camera camera, float seconds)
        {
            float furthest = camera.transform.position.x;
            // Run samples in 0.05 s frames, so 2 s gives 40 frames.
            for (float t = 0f; t < seconds; t += 0.05f)
            {
                EngineLoop.Step(0.05f);
                furthest = Mathf.Max(furthest, camera.transform.position.x);
            }
            return furthest;
        }

        [Fact]
        public void PlayOnceCutsThroughZeroTimeNodesTweensToTheOthersAndEndsBackOnTheFirst()
        {
            Camera source = new GameObject("Main").AddComponent<Camera>();
            RTSCameraManager manager = new GameObject("Cameras").AddComponent<RTSCameraManager>();
            manager.SourceCamera = source;
            manager.Nodes = new List<RTSCameraNode> { Node(0f, 60f, 0.5f), Node(10f, 40f, 0f), Node(20f, 30f, 1f) };
            EngineLoop.Step(0.05f);
            // After one frame the node's own camera is disabled, so only the source camera
            // renders.
            Assert.False(manager.Nodes[0].GetComponent<Camera>().enabled);

            manager.PlayOnce = true;
            // The node at x 10 has TweenTime 0, so one frame cuts straight to it. The tween toward
            // x 20 has then only just begun, which puts x between 10 and 11.
            EngineLoop.Step(0.05f);
            Assert.InRange(source.transform.position.x, 10f, 11f);

            // The camera reaches x 20 within 2 s. It then ends back on the first node, at x 0 with
            // its 60° field of view.
            Assert.Equal(20f, Run(source, 2f), 3);
            Assert.Equal(0f, source.transform.position.x, 3);
            Assert.Equal(60f, source.fieldOfView, 3);

            // A finished PlayOnce does not start again, so the camera stays at x 0.
            Assert.Equal(0f, Run(source, 2f), 3);
        }
    }
}
