/*
 * Drives AssetRequestCache and AssetManager through EngineLoop frames for assets that can't be
 * loaded. No callback runs at request time: each arrives on the next Step, carrying a null asset
 * and a non-empty error. The WaitForRequests callback fires only after every earlier request has
 * called back. A request cancelled before any frame runs never calls back. The shared "EngineLoop"
 * collection keeps these tests from running in parallel against the one global loop, which each
 * test resets before and after.
 */
using System;
using System.Linq;
using EVVONEX.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests.UI
{
    /// <summary>
    /// Asset requests as the chest and template dialogs make them, for assets that can't be had here.
    /// </summary>
    [Collection("EngineLoop")]
    public class AssetRequestTests : IDisposable
    {
        public AssetRequestTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void AMissingAsset_FinishesOnTheNextFrameWithAnError_AndTheWaiterHearsOnceAllFinished()
        {
            AssetRequestCache cache = new AssetRequestCache();
            IAssetRequest<GameObject> chest = null;
            IAssetRequest<Sprite> icon = null;
            MultiAssetRequest all = null;

            cache.RequestAsset<GameObject>("Cards/Chest/Chest_01", req => chest = req);
            cache.RequestAsset<Sprite>("UI/Icons/Gem", req =>
            {
                icon = req;
                // This assert runs inside the last request's callback, so it proves the waiter is
                // still unset when the individual requests report.
                Assert.Null(all);
            });
            cache.WaitForRequests(requests => all = requests);
            // Nothing has called back yet, so both the request and the waiter are still null until
            // a frame runs.
            Assert.Null(chest);
            Assert.Null(all);

            EngineLoop.Step(0.02f);

            Assert.Null(chest.asset);
            Assert.False(string.IsNullOrEmpty(chest.error));
            Assert.Null(icon.asset);
            Assert.Contains(EngineLoop.Log, line => line.Contains("Cards/Chest/Chest_01"));
            Assert.NotNull(all);
        }

        [Fact]
        public void ACancelledRequest_NeverCallsBack()
        {
            bool called = false;
            IAssetRequest<GameObject> request = AssetManager.RequestAsset<GameObject>("Audio/Controller", req => called = true);
            AssetManager.CancelAssetRequest(request);

            EngineLoop.Step(0.02f);
            // Two frames are stepped, so a callback put off by one extra frame would still be
            // caught.
            EngineLoop.Step(0.02f);

            Assert.False(called);
        }
    }
}
