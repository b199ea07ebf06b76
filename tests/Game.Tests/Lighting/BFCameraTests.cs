/*
 * Checks the size of the offscreen target BFCamera renders into in each render mode, and that
 * depth texture modes are counted per user. The field initialisers save the static defaults and
 * Dispose puts them back, so one test's changes don't reach later tests.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests.Lighting
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which the shared engine loop and
    /// the static defaults require.
    /// </summary>
    [Collection("EngineLoop")]
    public class BFCameraTests : IDisposable
    {
        readonly float mRatio = BFCamera.DefaultFrameBufferRenderRatio;
        readonly int mMaxWidth = BFCamera.DefaultMaxRenderTargetWidth;

        public BFCameraTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            BFCamera.DefaultFrameBufferRenderRatio = mRatio;
            BFCamera.DefaultMaxRenderTargetWidth = mMaxWidth;
            EngineLoop.Reset();
        }

        [Fact]
        public void CameraRendersOffscreenAtTheScaledCappedSizeTakingTheDefaultsInDefaultMode()
        {
            BFCamera.DefaultFrameBufferRenderRatio = 0.5f;
            BFCamera.DefaultMaxRenderTargetWidth = 800;
            BFCamera bfCamera = new GameObject("Main").AddComponent<BFCamera>();
            // In default mode this instance ratio is ignored: the 0.5 default halves the height,
            // and the width is held at the 800 cap.
            bfCamera.FrameBufferRenderRatio = 1f;

            EngineLoop.Step(0.02f);
            RenderTexture target = bfCamera.Camera.targetTexture;
            Assert.Equal(800, target.width);
            Assert.Equal(Screen.height / 2, target.height);

            bfCamera.Mode = BFCamera.RenderMode.Forward;
            EngineLoop.Step(0.02f);
            Assert.Equal(Screen.width, bfCamera.Camera.targetTexture.width);
            Assert.Equal(Screen.height, bfCamera.Camera.targetTexture.height);
        }

        [Fact]
        public void DepthTextureModeStaysOnUntilTheLastUserDisablesIt()
        {
            BFCamera bfCamera = new GameObject("Main").AddComponent<BFCamera>();
            // Depth is enabled twice, so it takes two disables before it clears.
            bfCamera.EnableDepthTextureMode(DepthTextureMode.Depth);
            bfCamera.EnableDepthTextureMode(DepthTextureMode.Depth);
            bfCamera.EnableDepthTextureMode(DepthTextureMode.DepthNormals);

            bfCamera.DisableDepthTextureMode(DepthTextureMode.Depth);
            bfCamera.DisableDepthTextureMode(DepthTextureMode.DepthNormals);
            Assert.Equal(DepthTextureMode.Depth, bfCamera.Camera.depthTextureMode);

            bfCamera.DisableDepthTextureMode(DepthTextureMode.Depth);
            Assert.Equal(DepthTextureMode.None, bfCamera.Camera.depthTextureMode);
        }
    }
}
