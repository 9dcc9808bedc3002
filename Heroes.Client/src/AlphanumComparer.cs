using System;

namespace Heroes.Common.Tools
{
    /// <summary>
    /// Compares strings the way people read them: runs of digits compare as numbers, so
    /// "quest_2" comes before "quest_10". Other characters compare ordinally.
    /// </summary>
    public static class AlphanumComparer
    {
        public static int Compare(string left, string right)
        {
            if (left == null || right == null)
            {
                return left == null ? (right == null ? 0 : -1) : 1;
            }
            int i = 0, j = 0;
            while (i < left.Length && j < right.Length)
            {
                if (char.IsDigit(left[i]) && char.IsDigit(right[j]))
                {
                    int leftStart = i, rightStart = j;
                    while (i < left.Length && char.IsDigit(left[i]))
                    {
                        i++;
                    }
                    while (j < right.Length && char.IsDigit(right[j]))
                    {
                        j++;
                    }
                    string leftNumber = left.Substring(leftStart, i - leftStart).TrimStart('0');
                    string rightNumber = right.Substring(rightStart, j - rightStart).TrimStart('0');
                    // Without leading zeros the longer number is the larger; equal lengths compare
                    // digit by digit.
                    int result = leftNumber.Length != rightNumber.Length
                        ? leftNumber.Length.CompareTo(rightNumber.Length)
                        : string.CompareOrdinal(leftNumber, rightNumber);
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    if (left[i] != right[j])
                    {
                        return left[i].CompareTo(right[j]);
                    }
                    i++;
                    j++;
                }
            }
            return (left.Length - i).CompareTo(right.Length - j);
        }
    }
}
