/*
 * Checks the loader's display step on a real start against a local GameServer.Server. The fields
 * capture BFCamera's static defaults and SystemInfo.deviceModel when the class is built, and
 * Dispose writes them back along with the Full render mode. This matters because these statics are
 * process-wide and shared with the other tests of the EngineLoop collection. The tests check
 * camera values taken from the data file, an unlisted device, and a restart.
 */
using System;
using EVVONEX.Anvil;
using EVVONEX.Core.Loader;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The loader's display step: the data file's settings for the device as the camera's
    /// defaults, the lighting manager and the render mode's cameras.
    /// </summary>
    [Collection("EngineLoop")]
    public class DisplayStartTests : IDisposable
    {
        /// <summary>
        /// Read at construction, before any test changes them, so Dispose can restore them.
        /// </summary>
        readonly int mMaxWidth = BFCamera.DefaultMaxRenderTargetWidth;
        readonly int mMaxHeight = BFCamera.DefaultMaxRenderTargetHeight;
        readonly float mFrameRatio = BFCamera.DefaultFrameBufferRenderRatio;
        readonly float mLightRatio = BFCamera.DefaultLightBufferRenderRatio;
        readonly string mDeviceModel = SystemInfo.deviceModel;

        readonly GameServer.Server mServer = new GameServer.Server();

        public DisplayStartTests()
        {
            StartTests.ResetTheGame();
            mServer.Start(0);
        }

        public void Dispose()
        {
            BFCamera.DefaultMaxRenderTargetWidth = mMaxWidth;
            BFCamera.DefaultMaxRenderTargetHeight = mMaxHeight;
            BFCamera.DefaultFrameBufferRenderRatio = mFrameRatio;
            BFCamera.DefaultLightBufferRenderRatio = mLightRatio;
            SystemInfo.deviceModel = mDeviceModel;
            // Always put back to Full, whatever mode a test left.
            BFRenderMode.mMode = BFRenderMode.RenderingMode.Full;
            StartTests.ResetTheGame();
            mServer.Dispose();
        }

        [Fact]
        public void Start_TheCameraTakesItsDefaultsFromTheDataFile()
        {
            StartTests.LoadTheGame(mServer);

            // The data file's entry for the stand-in's device model "PC".
            Assert.Equal(1280, BFCamera.DefaultMaxRenderTargetWidth);
            Assert.Equal(720, BFCamera.DefaultMaxRenderTargetHeight);
            Assert.Equal(0.75f, BFCamera.DefaultFrameBufferRenderRatio);
            Assert.Equal(0.5f, BFCamera.DefaultLightBufferRenderRatio);
        }

        [Fact]
        public void Start_OnADeviceTheDataDoesNotList_TheCameraKeepsItsDefaults()
        {
            // A model the data file does not list, so the loader must leave the camera alone.
            SystemInfo.deviceModel = "Unlisted1,1";
            // 0 and 1 differ from the listed entry's values, so any overwrite would show.
            BFCamera.DefaultMaxRenderTargetWidth = 0;
            BFCamera.DefaultFrameBufferRenderRatio = 1f;

            StartTests.LoadTheGame(mServer);

            Assert.Equal(0, BFCamera.DefaultMaxRenderTargetWidth);
            Assert.Equal(1f, BFCamera.DefaultFrameBufferRenderRatio);
        }

        [Fact]
        public void Start_SetsUpTheSavedRenderMode_AndOneLightingManagerAcrossARestart()
        {
            // Saved under the dev key before start; the value 1 is expected to come out as
            // NoResIndependence.
            PlayerPrefs.SetInt("_dev_RenderingMode", 1);

            StartTests.LoadTheGame(mServer);
            // The restart runs after a full start, and ten frames at 30 per second let it finish
            // before the checks.
            RTSLoader.Restart();
            for (int frame = 0; frame < 10; frame++)
            {
                EngineLoop.Step(1f / 30f);
            }

            Assert.Equal(BFRenderMode.RenderingMode.NoResIndependence, BFRenderMode.mMode);
            // Exactly one BFLightingManager must remain, so the restart may not add a second.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<BFLightingManager>());
        }
    }
}
