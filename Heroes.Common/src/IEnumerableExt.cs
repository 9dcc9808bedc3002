/*
 * Turns a single item into a lazy one-element sequence.
 */
using System.Collections.Generic;

public static class IEnumerableExt
{
    public static IEnumerable<T> Yield<T>(this T item)
    {
        yield return item;
    }
}
