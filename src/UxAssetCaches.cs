using System.Collections.Generic;

/// <summary>
/// The UX's asset caches taken together, for the code that needs an asset at once (an effect's
/// prefab, a material): the one any of them loaded, else loaded now into the first.
/// </summary>
public class UxAssetCaches
{
    private readonly List<UxAssetCache> mCaches;

    public UxAssetCaches(params UxAssetCache[] caches)
    {
        mCaches = new List<UxAssetCache>(caches);
    }

    /// <summary>The asset with that path, or null when it can't be had.</summary>
    public T GetAsset<T>(string path) where T : UnityEngine.Object
    {
        foreach (UxAssetCache cache in mCaches)
        {
            T asset = cache.GetLoadedAsset<T>(path);
            if (asset != null)
            {
                return asset;
            }
        }

        return mCaches.Count > 0 ? mCaches[0].GetAsset<T>(path) : null;
    }
}
