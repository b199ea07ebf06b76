/// <summary>
/// The caches the UX loads its assets through: effects, cards and widgets by default, building
/// and unit visuals apart.
/// </summary>
public partial class UxManager
{
    public static readonly UxAssetCache DefaultAssetCache = new UxAssetCache();

    public static readonly UxAssetCache BuildingAssetCache = new UxAssetCache();

    public static readonly UxAssetCache UnitAssetCache = new UxAssetCache();

    /// <summary>All of them, for an asset needed at once.</summary>
    public static readonly UxAssetCaches AssetCaches = new UxAssetCaches(DefaultAssetCache, BuildingAssetCache, UnitAssetCache);
}
