using System;
using System.IO;

/// <summary>
/// Extension methods on strings and values, declared in the global namespace so every file of
/// the game sees them without a using.
/// </summary>
public static class ValueExtensions
{
    /// <summary>
    /// A string hash that is the same in every process and on every platform (unlike
    /// string.GetHashCode, which is randomized per process).
    /// </summary>
    public static int GetDeterministicHashCode(this string text)
    {
        unchecked
        {
            int hash1 = (5381 << 16) + 5381;
            int hash2 = hash1;
            for (int i = 0; i < text.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ text[i];
                if (i == text.Length - 1)
                    break;
                hash2 = ((hash2 << 5) + hash2) ^ text[i + 1];
            }
            return hash1 + (hash2 * 1566083941);
        }
    }

    public static bool IsNullOrEmpty(this string text)
    {
        return string.IsNullOrEmpty(text);
    }

    /// <summary>True for a boxed integer or floating-point number; false for null.</summary>
    public static bool IsNumericValue(this object value)
    {
        return value is sbyte || value is byte || value is short || value is ushort
            || value is int || value is uint || value is long || value is ulong
            || value is float || value is double || value is decimal;
    }

    /// <summary>Parses text as a T name; value is changed only on success.</summary>
    public static bool TryParseEnumOpt<T>(this string text, ref T value, bool ignoreCase) where T : struct
    {
        T parsed;
        if (string.IsNullOrEmpty(text) || !Enum.TryParse(text.Trim(), ignoreCase, out parsed))
            return false;
        value = parsed;
        return true;
    }

    /// <summary>The ticks as a 7-bit encoded number, as SerializationExtensions.ReadTimeSpan reads them.</summary>
    public static void WriteTimeSpan(this BinaryWriter writer, TimeSpan span)
    {
        writer.Write7BitEncodedInt64(span.Ticks);
    }

    /// <summary>Whole seconds, truncated toward zero.</summary>
    public static int IntSeconds(this TimeSpan span)
    {
        return (int)(span.Ticks / TimeSpan.TicksPerSecond);
    }
}
