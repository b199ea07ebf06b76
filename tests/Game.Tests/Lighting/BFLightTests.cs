/*
 * Compares BFLight.CalculateScreenAABB with the tangent lines to the light's range sphere, for a
 * light straight ahead of the camera and one off to the side, and checks that the light is listed
 * among the active point lights.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Lighting
{
    [Collection("EngineLoop")]
    public class BFLightTests : IDisposable
    {
        public BFLightTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>Screen coordinate of the tangent to a circle of radius r at (offset, depth), seen from the origin.</summary>
        static float Edge(float offset, float depth, float r, float sign, float pixels, float halfTan)
        {
            // Atan2 gives the angle to the sphere's centre and Asin(r / distance) half the angle
            // the sphere spans; sign picks the low or high edge, and tan over halfTan maps that
            // edge from -1..1 onto pixels.
            double angle = Math.Atan2(offset, depth) + sign * Math.Asin(r / Math.Sqrt(offset * offset + depth * depth));
            return (float)(pixels * 0.5 * (1.0 + Math.Tan(angle) / halfTan));
        }

        [Fact]
        public void PointLightScreenBoundsFollowItsViewSpacePosition()
        {
            Camera camera = new GameObject("Camera").AddComponent<Camera>();
            BFLight light = new GameObject("Torch").AddComponent<BFLight>();
            light.Light.range = 2f;
            // Half of the Camera's default 60 degree vertical field of view.
            float halfTanY = (float)Math.Tan(30.0 * Math.PI / 180.0);
            // Scaled by the screen's aspect ratio for the horizontal axis.
            float halfTanX = halfTanY * Screen.width / Screen.height;

            foreach (Vector3 view in new[] { new Vector3(0f, 0f, 10f), new Vector3(5f, -3f, 8f) })
            {
                // The camera moves instead of the light: only their offset in view space counts.
                light.transform.position = new Vector3(1f, 2f, 3f);
                camera.transform.position = light.transform.position - view;

                Rect rect = BFLight.CalculateScreenAABB(camera, light.Light);

                // Compared to two decimal places.
                Assert.Equal(Edge(view.x, view.z, 2f, -1f, Screen.width, halfTanX), rect.xMin, 2);
                Assert.Equal(Edge(view.x, view.z, 2f, 1f, Screen.width, halfTanX), rect.xMax, 2);
                Assert.Equal(Edge(view.y, view.z, 2f, -1f, Screen.height, halfTanY), rect.yMin, 2);
                Assert.Equal(Edge(view.y, view.z, 2f, 1f, Screen.height, halfTanY), rect.yMax, 2);
            }
            Assert.Contains(light, BFLight.ActivePointLights);
        }
    }
}
