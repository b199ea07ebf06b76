using System;
using System.Collections.Generic;

namespace EVVONEX.Unity
{
    /// <summary>
    /// Requests assets through the AssetManager, keeps what loaded by path so a path is loaded once,
    /// and tells waiters when all its requests have finished.
    /// </summary>
    public class AssetRequestCache
    {
        private readonly Dictionary<string, UnityEngine.Object> mLoaded = new Dictionary<string, UnityEngine.Object>();
        private readonly MultiAssetRequest mRequests = new MultiAssetRequest();

        /// <summary>
        /// Loads the asset at the path (from this cache when it loaded before) and hands the finished
        /// request to the callback.
        /// </summary>
        public void RequestAsset<T>(string path, Action<IAssetRequest<T>> callback) where T : UnityEngine.Object
        {
            mRequests.AddRequest();

            UnityEngine.Object loaded;
            if (path != null && mLoaded.TryGetValue(path, out loaded) && loaded is T)
            {
                LeanTween.delayedCall(0f, () =>
                {
                    if (callback != null)
                    {
                        callback(new CachedRequest<T>((T)loaded));
                    }
                    mRequests.RequestFinished();
                });
                return;
            }

            AssetManager.RequestAsset<T>(path, request =>
            {
                if (request.asset != null)
                {
                    mLoaded[path] = request.asset;
                }

                if (callback != null)
                {
                    callback(request);
                }
                mRequests.RequestFinished();
            });
        }

        /// <summary>
        /// Calls back once every request made so far has finished.
        /// </summary>
        public void WaitForRequests(Action<MultiAssetRequest> callback)
        {
            mRequests.Wait(callback);
        }

        private class CachedRequest<T> : IAssetRequest<T> where T : UnityEngine.Object
        {
            public CachedRequest(T loaded)
            {
                asset = loaded;
            }

            public T asset { get; private set; }

            public string error { get { return null; } }
        }
    }
}
