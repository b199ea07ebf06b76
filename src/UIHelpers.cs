using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Helpers shared by the screens: colours from hex strings and the ways times are written.
/// </summary>
public static partial class UIHelpers
{
    /// <summary>
    /// "RRGGBB" or "RRGGBBAA" (with or without a leading '#') as a colour; opaque when alpha is left out.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// A duration as its two largest units: "2d 3h", "1h 5m", "4m 0s", "45s". Below zero counts as 0s.
    /// </summary>
    public static string SecondsToTimeString(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }

        int days = seconds / 86400;
        int hours = (seconds / 3600) % 24;
        int minutes = (seconds / 60) % 60;
        int secs = seconds % 60;

        if (days > 0)
        {
            return string.Format("{0}d {1}h", days, hours);
        }
        if (hours > 0)
        {
            return string.Format("{0}h {1}m", hours, minutes);
        }
        if (minutes > 0)
        {
            return string.Format("{0}m {1}s", minutes, secs);
        }
        return string.Format("{0}s", secs);
    }

    /// <summary>
    /// A time left, written as SecondsToTimeString does; a started second counts as a whole one.
    /// </summary>
    public static string ToTimeString(TimeSpan span)
    {
        return SecondsToTimeString((int)Math.Ceiling(span.TotalSeconds));
    }

    /// <summary>
    /// A countdown clock: "m:ss" (the minutes may pass 59).
    /// </summary>
    public static string GetTimeRemaining(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }
        return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
    }

    /// <summary>
    /// How long ago a moment was, in its largest unit: "3d", "5h", "12m", "30s".
    /// </summary>
    public static string PastTimeToString(DateTime time)
    {
        DateTime then = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
        TimeSpan ago = DateTime.UtcNow - then;
        if (ago < TimeSpan.Zero)
        {
            ago = TimeSpan.Zero;
        }

        if (ago.TotalDays >= 1)
        {
            return string.Format("{0}d", (int)ago.TotalDays);
        }
        if (ago.TotalHours >= 1)
        {
            return string.Format("{0}h", (int)ago.TotalHours);
        }
        if (ago.TotalMinutes >= 1)
        {
            return string.Format("{0}m", (int)ago.TotalMinutes);
        }
        return string.Format("{0}s", (int)ago.TotalSeconds);
    }

    /// <summary>
    /// A moment given in milliseconds since the Unix epoch, in local time, in the given format.
    /// </summary>
    public static string ToDateString(long millisecondsSinceEpoch, string format)
    {
        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMilliseconds(millisecondsSinceEpoch);
        return time.ToLocalTime().ToString(format, CultureInfo.InvariantCulture);
    }
}
