/*
 * Typed readers for a string-to-object map, such as a parsed JSON answer. Each reader first calls
 * TryGetEntry, which treats a null map, a missing key and a null value alike as absent, and then
 * converts the value. On failure a reader returns false, leaves the ref value unchanged, and logs
 * an error only when the entry is required, through Unreadable for values that can't be converted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static partial class UIHelpers
{
    /// <summary>
    /// Reads a string entry of a parsed server answer. Returns whether it was there and readable; a
    /// required entry that wasn't is logged. The value is left as it was when the entry is missing.
    /// </summary>
    public static bool AttemptToGetStringFromDictionary(Dictionary<string, object> data, string key, ref string value, bool required)
    {
        object entry;
        if (!TryGetEntry(data, key, required, out entry))
        {
            return false;
        }
        // Non-string values are turned into text with the invariant culture, so a double such as
        // 1.5 becomes "1.5" whatever the device's locale.
        value = entry as string ?? Convert.ToString(entry, CultureInfo.InvariantCulture);
        return true;
    }

    /// <summary>A whole-number entry (numbers arrive as long or double, or as text).</summary>
    public static bool AttemptToGetLongFromDictionary(Dictionary<string, object> data, string key, ref long value, bool required)
    {
        object entry;
        if (!TryGetEntry(data, key, required, out entry))
        {
            return false;
        }
        try
        {
            // Convert.ToInt64 rounds a double to the nearest whole number, with ties to even, so
            // 2.5 gives 2 and 3.5 gives 4; text must hold a whole number.
            value = Convert.ToInt64(entry, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            return Unreadable(key, entry, required);
        }
    }

    public static bool AttemptToGetIntFromDictionary(Dictionary<string, object> data, string key, ref int value, bool required)
    {
        // Starting from the current value keeps it intact when the long read fails.
        long read = value;
        if (!AttemptToGetLongFromDictionary(data, key, ref read, required))
        {
            return false;
        }
        // A long outside int range, such as 3000000000, is refused rather than truncated.
        if (read < int.MinValue || read > int.MaxValue)
        {
            return Unreadable(key, read, required);
        }
        value = (int)read;
        return true;
    }

    /// <summary>A yes/no entry: a bool, a number (not 0) or "true"/"false".</summary>
    public static bool AttemptToGetBoolFromDictionary(Dictionary<string, object> data, string key, ref bool value, bool required)
    {
        object entry;
        if (!TryGetEntry(data, key, required, out entry))
        {
            return false;
        }
        if (entry is bool)
        {
            value = (bool)entry;
            return true;
        }
        if (entry is long || entry is int || entry is double)
        {
            // Any non-zero number counts as true, including 0.5 and -1.
            value = Convert.ToDouble(entry, CultureInfo.InvariantCulture) != 0.0;
            return true;
        }
        bool parsed;
        // bool.TryParse ignores case and surrounding whitespace, so " True " is accepted, while
        // "1" as text is refused.
        if (entry is string && bool.TryParse((string)entry, out parsed))
        {
            value = parsed;
            return true;
        }
        return Unreadable(key, entry, required);
    }

    /// <summary>An enum entry, by its number or its name.</summary>
    public static bool AttemptToGetEnumFromDictionary<T>(Dictionary<string, object> data, string key, ref T value, bool required) where T : struct
    {
        object entry;
        if (!TryGetEntry(data, key, required, out entry))
        {
            return false;
        }
        T parsed;
        // Names match case-insensitively, and Enum.TryParse also accepts numeric text and
        // comma-separated names.
        if (entry is string && Enum.TryParse<T>((string)entry, true, out parsed))
        {
            value = parsed;
            return true;
        }
        if (entry is long || entry is int || entry is double)
        {
            // Any number becomes a member value as it is, defined or not, so 99 gives (T)99; a
            // double is rounded first.
            value = (T)Enum.ToObject(typeof(T), Convert.ToInt64(entry, CultureInfo.InvariantCulture));
            return true;
        }
        return Unreadable(key, entry, required);
    }

    /// <summary>A nested object entry.</summary>
    public static bool AttemptToGetDictionaryFromDictionary(Dictionary<string, object> data, string key, ref Dictionary<string, object> value, bool required)
    {
        object entry;
        if (!TryGetEntry(data, key, required, out entry))
        {
            return false;
        }
        // Only a Dictionary<string, object> qualifies; a list or a scalar value is unreadable.
        Dictionary<string, object> nested = entry as Dictionary<string, object>;
        if (nested == null)
        {
            return Unreadable(key, entry, required);
        }
        value = nested;
        return true;
    }

    private static bool TryGetEntry(Dictionary<string, object> data, string key, bool required, out object entry)
    {
        entry = null;
        // TryGetValue can succeed with a stored null value, so entry is tested separately.
        if (data != null && data.TryGetValue(key, out entry) && entry != null)
        {
            return true;
        }
        if (required)
        {
            Debug.LogError(string.Format("Required entry '{0}' is missing.", key));
        }
        return false;
    }

    private static bool Unreadable(string key, object entry, bool required)
    {
        if (required)
        {
            Debug.LogError(string.Format("Required entry '{0}' can't be read from '{1}'.", key, entry));
        }
        return false;
    }
}
