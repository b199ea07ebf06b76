using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVVONEX.Unity
{
    /// <summary>
    /// Loads assets by path from the game's resources. A request completes on the next frame (as an
    /// asynchronous load does), with the asset or with an error for an asset that can't be had.
    /// </summary>
    public static class AssetManager
    {
        /// <summary>
        /// One request for one path; completes once, unless cancelled first.
        /// </summary>
        private class AssetRequest<T> : IAssetRequest<T> where T : UnityEngine.Object
        {
            public string Path;
            public Action<IAssetRequest<T>> Callback;
            public bool Cancelled;

            public T asset { get; set; }

            public string error { get; set; }

            public void Complete()
            {
                if (Cancelled)
                {
                    return;
                }

                asset = Resources.Load<T>(Path);
                if (asset == null)
                {
                    error = string.Format("The {0} at path '{1}' could not be loaded.", typeof(T).Name, Path);
                    Debug.LogError(error);
                }

                mPending.Remove(this);
                if (Callback != null)
                {
                    Callback(this);
                }
            }
        }

        private static readonly HashSet<object> mPending = new HashSet<object>();

        /// <summary>
        /// Starts loading the asset at the path; the callback gets the finished request.
        /// </summary>
        public static IAssetRequest<T> RequestAsset<T>(string path, Action<IAssetRequest<T>> callback) where T : UnityEngine.Object
        {
            AssetRequest<T> request = new AssetRequest<T> { Path = path, Callback = callback };
            mPending.Add(request);
            LeanTween.delayedCall(0f, request.Complete);
            return request;
        }

        /// <summary>
        /// Drops a request still in flight: its callback never runs.
        /// </summary>
        public static void CancelAssetRequest<T>(IAssetRequest<T> request) where T : UnityEngine.Object
        {
            AssetRequest<T> pending = request as AssetRequest<T>;
            if (pending != null && mPending.Remove(pending))
            {
                pending.Cancelled = true;
            }
        }
    }
}
