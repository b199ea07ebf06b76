// Stand-in for the publisher's native SDK, as the game's screens call it: its support screen and its
// in-app web browser. No device here shows either; the requests are kept and written to the console.
using System;

/// <summary>
/// The publisher SDK's entry point: the player's id for support, the support screen and the web browser.
/// </summary>
public static class bfgManager
{
    /// <summary>The player id the support screen is opened for.</summary>
    private static long sUserId = -1;

    public static void setUserID(long userId)
    {
        sUserId = userId;
    }

    public static void showSupport(string playerLevel, long currencySpent)
    {
        Console.WriteLine("Support requested by player " + sUserId + " (level " + playerLevel + ", spent " + currencySpent + ")");
    }

    public static void showWebBrowser(string url)
    {
        Console.WriteLine("Web browser: " + url);
    }
}
