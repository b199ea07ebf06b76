using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Extension methods on lists and dictionaries, declared in the global namespace so every file
/// of the game sees them without a using.
/// </summary>
public static class CollectionExtensions
{
    /// <summary>
    /// Adds message when there is a list to collect it (callers pass null when they only want
    /// the yes/no answer) and condition holds.
    /// </summary>
    public static void ConditionallyAdd<T>(this List<T> list, T message, bool condition = true)
    {
        if (list != null && condition)
            list.Add(message);
    }

    public static TValue GetOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
    {
        TValue value;
        return dictionary.TryGetValue(key, out value) ? value : defaultValue;
    }

    /// <summary>
    /// The value as T; a boxed number of another type (JSON gives long or double) is converted.
    /// defaultValue when the key is missing or the value is null or not convertible.
    /// </summary>
    public static T GetOrDefaultAs<T>(this Dictionary<string, object> dictionary, string key, T defaultValue)
    {
        object value;
        if (!dictionary.TryGetValue(key, out value) || value == null)
            return defaultValue;
        if (value is T)
            return (T)value;
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
        {
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
        }
        return defaultValue;
    }

    /// <summary>The value under key, adding a new one first when it is missing.</summary>
    public static TValue GetOrCreate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
    {
        return dictionary.GetOrCreate(key, () => new TValue());
    }

    public static TValue GetOrCreate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
    {
        TValue value;
        if (!dictionary.TryGetValue(key, out value))
        {
            value = create();
            dictionary.Add(key, value);
        }
        return value;
    }

    /// <summary>True when key is present and its value is a TResult.</summary>
    public static bool TryGetValueAs<TKey, TValue, TResult>(this Dictionary<TKey, TValue> dictionary, TKey key, out TResult result)
    {
        TValue value;
        if (dictionary.TryGetValue(key, out value) && value is TResult)
        {
            result = (TResult)(object)value;
            return true;
        }
        result = default(TResult);
        return false;
    }

    /// <summary>Adds amount to the count under key (a missing key counts as zero).</summary>
    public static void Increment<TKey>(this Dictionary<TKey, int> dictionary, TKey key, int amount)
    {
        int count;
        dictionary.TryGetValue(key, out count);
        dictionary[key] = count + amount;
    }

    /// <summary>
    /// Takes amount from the count under key, which never goes below zero. Returns the count
    /// minus amount (negative by how far the request went over), or int.MinValue when the key
    /// is missing.
    /// </summary>
    public static int TryDecrement<TKey>(this Dictionary<TKey, int> dictionary, TKey key, int amount)
    {
        int count;
        if (!dictionary.TryGetValue(key, out count))
            return int.MinValue;
        int leftover = count - amount;
        dictionary[key] = System.Math.Max(leftover, 0);
        return leftover;
    }

    public static string Join(this IEnumerable<string> items, string separator)
    {
        return string.Join(separator, items);
    }

    /// <summary>A new list of selector applied to each item, in order.</summary>
    public static List<TResult> BFSelect<T, TResult>(this IEnumerable<T> items, Func<T, TResult> selector)
    {
        var result = new List<TResult>();
        foreach (T item in items)
            result.Add(selector(item));
        return result;
    }

    /// <summary>A copy of the items, or an empty list for null.</summary>
    public static List<T> CopyOrNew<T>(this IEnumerable<T> items)
    {
        return items == null ? new List<T>() : new List<T>(items);
    }

    /// <summary>Each item's invariant string, with nullString for null items.</summary>
    public static List<string> ToStrings(this object[] items, string nullString)
    {
        var result = new List<string>(items.Length);
        foreach (object item in items)
            result.Add(item == null ? nullString : Convert.ToString(item, CultureInfo.InvariantCulture));
        return result;
    }
}
