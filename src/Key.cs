/// <summary>
/// PlayerPrefs key names the screens share.
/// </summary>
public static class Key
{
    /// <summary>Non-zero when the card collection also lists hidden cards.</summary>
    public const string showHiddenCards = "ShowHiddenCards";
}
