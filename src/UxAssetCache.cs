using System;
using System.Collections.Generic;
using EVVONEX.Unity;

/// <summary>
/// One cache of the UX's assets (effects, building or unit visuals): loads by path through an
/// asset request cache, keeps what loaded, and tells waiters when the paths they wait for have
/// finished loading.
/// </summary>
public class UxAssetCache
{
    private readonly AssetRequestCache mRequests = new AssetRequestCache();
    private readonly Dictionary<string, UnityEngine.Object> mLoaded = new Dictionary<string, UnityEngine.Object>();
    private readonly Dictionary<string, int> mLoading = new Dictionary<string, int>();
    private readonly List<KeyValuePair<string[], Action>> mWaiters = new List<KeyValuePair<string[], Action>>();

    /// <summary>Loads the asset and hands it (null when it can't be had) to the callback.</summary>
    public void LoadAsset<T>(string path, Action<T> loaded) where T : UnityEngine.Object
    {
        LoadAsset(path, null, loaded);
    }

    /// <summary>
    /// Loads the asset for the owner: when the owner has been destroyed by the time it loads, the
    /// callback is dropped.
    /// </summary>
    public void LoadAsset<T>(string path, UnityEngine.Object owner, Action<T> loaded) where T : UnityEngine.Object
    {
        bool owned = !ReferenceEquals(owner, null);
        string key = path ?? string.Empty;
        int loading;
        mLoading.TryGetValue(key, out loading);
        mLoading[key] = loading + 1;

        mRequests.RequestAsset<T>(path, request =>
        {
            T asset = string.IsNullOrEmpty(request.error) ? request.asset : null;
            if (asset != null)
            {
                mLoaded[key] = asset;
            }

            if (loaded != null && (!owned || owner != null))
            {
                loaded(asset);
            }

            mLoading[key]--;
            if (mLoading[key] <= 0)
            {
                mLoading.Remove(key);
                NotifyWaiters();
            }
        });
    }

    /// <summary>
    /// Calls back once none of the paths is loading any more: at once when none is.
    /// </summary>
    public void WaitForAssetRequests(string[] paths, Action done)
    {
        mWaiters.Add(new KeyValuePair<string[], Action>(paths ?? new string[0], done));
        NotifyWaiters();
    }

    /// <summary>
    /// The asset this cache has loaded at the path, or null.
    /// </summary>
    public T GetLoadedAsset<T>(string path) where T : UnityEngine.Object
    {
        UnityEngine.Object asset;
        return path != null && mLoaded.TryGetValue(path, out asset) ? asset as T : null;
    }

    /// <summary>
    /// The asset at the path, loaded now (as Resources.Load does) when this cache doesn't hold it
    /// yet; null when it can't be had.
    /// </summary>
    public T GetAsset<T>(string path) where T : UnityEngine.Object
    {
        T asset = GetLoadedAsset<T>(path);
        if (asset == null && !string.IsNullOrEmpty(path))
        {
            asset = UnityEngine.Resources.Load<T>(path);
            if (asset != null)
            {
                mLoaded[path] = asset;
            }
        }
        return asset;
    }

    private bool IsLoading(string[] paths)
    {
        foreach (string path in paths)
        {
            if (mLoading.ContainsKey(path ?? string.Empty))
            {
                return true;
            }
        }
        return false;
    }

    private void NotifyWaiters()
    {
        List<KeyValuePair<string[], Action>> ready = mWaiters.FindAll(waiter => !IsLoading(waiter.Key));
        foreach (KeyValuePair<string[], Action> waiter in ready)
        {
            mWaiters.Remove(waiter);
        }
        foreach (KeyValuePair<string[], Action> waiter in ready)
        {
            if (waiter.Value != null)
            {
                waiter.Value();
            }
        }
    }
}
