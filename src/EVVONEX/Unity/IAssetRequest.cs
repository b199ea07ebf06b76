namespace EVVONEX.Unity
{
    /// <summary>
    /// A pending or finished load of one asset: asset is set when it loaded, error when it could not.
    /// </summary>
    public interface IAssetRequest<T> where T : UnityEngine.Object
    {
        T asset { get; }

        string error { get; }
    }
}
