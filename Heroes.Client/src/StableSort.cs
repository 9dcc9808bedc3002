using System;
using System.Collections.Generic;

namespace Heroes.Common.Tools
{
    /// <summary>
    /// Sorts a list in place keeping the order of the items that compare equal (List.Sort does not),
    /// so a list sorted by one key and then by another stays ordered by the first within the second.
    /// </summary>
    public static class StableSort
    {
        public static void Sort<T>(IList<T> list, Comparison<T> comparison)
        {
            var items = new List<KeyValuePair<int, T>>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                items.Add(new KeyValuePair<int, T>(i, list[i]));
            }
            // The former position settles ties, which makes the unstable List.Sort stable.
            items.Sort((left, right) =>
            {
                int result = comparison(left.Value, right.Value);
                return result != 0 ? result : left.Key.CompareTo(right.Key);
            });
            for (int i = 0; i < items.Count; i++)
            {
                list[i] = items[i].Value;
            }
        }
    }
}
