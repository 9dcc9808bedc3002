/*
 * Generic helpers for arrays, lists, dictionaries and conversion of .NET times to the network Time
 * type.
 */
using System;
using System.Collections.Generic;
using Heroes.Common.NetworkFramework;

public static class ExtensionMethods
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Contains<T>(this T[] array, T data)
    {
        for (var i = 0; i < array.Length; i++)
        {
            // Calls Equals on each element, so a null element reached before a match throws
            // NullReferenceException.
            if (array[i].Equals(data)) return true;
        }
        return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Swap<T>(this List<T> list, int index1, int index2)
    {
        T value = list[index1];
        list[index1] = list[index2];
        list[index2] = value;
    }

    public static void Shuffle<T>(this IList<T> list)
    {
        // Uses the shared global generator; pass a seeded one for repeatable order.
        Shuffle(list, MathLib.Random.Global);
    }

    public static void Shuffle<T>(this IList<T> list, MathLib.Random rnd)
    {
        // Fisher–Yates: walks from the end, swapping each position with an index drawn by
        // rnd.Next(n + 1). Lists of 0 or 1 items are untouched.
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rnd.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static void EnsureElement<T>(this IList<T> list, int element)
        where T : new()
    {
        // Pads with new T until the index exists: a count of 2 and element 4 adds three items,
        // giving count 5. Longer lists are unchanged.
        for (int i = list.Count; i <= element; ++i)
        {
            list.Add(new T());
        }
    }

    public static Time ToNetTime(this TimeSpan timeSpan)
    {
        // Fractions of a second are truncated, and the count is narrowed to int.
        return Time.FromSeconds((int) (timeSpan.Ticks / TimeSpan.TicksPerSecond));
    }

    public static Time ToNetTime(this DateTime dateTime)
    {
        // Seconds since the Unix epoch, truncated to whole seconds; the DateTime's Kind is not
        // taken into account.
        TimeSpan span = (dateTime - new DateTime(1970, 01, 01));
        return Time.FromSeconds((int) (span.TotalSeconds));
    }

    public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
        where TValue : new()
    {
        TValue result;
        // On a miss, a new value is created and stored under the key before being returned.
        if (!dict.TryGetValue(key, out result))
        {
            result = new TValue();
            dict.Add(key, result);
        }
        return result;
    }

    public static TValue AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key,
        Func<TValue, TValue> onValue)
        where TValue : new()
    {
        TValue value;
        // A missing key hands a fresh TValue to onValue, and whatever it returns is written back,
        // replacing any old value.
        if (!dict.TryGetValue(key, out value))
        {
            value = new TValue();
        }
        TValue newValue = onValue(value);
        dict[key] = newValue;
        return newValue;
    }
}
