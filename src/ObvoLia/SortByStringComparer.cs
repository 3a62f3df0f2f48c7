using System;
using System.Collections.Generic;

namespace ObvoLia
{
    /// <summary>
    /// Natural string order: runs of digits compare by number ("A2" before "A10"), other text
    /// ordinally, ignoring case.
    /// </summary>
    public class SortByStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int i = 0, j = 0, tie = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    string a = x.Substring(si, i - si).TrimStart('0');
                    string b = y.Substring(sj, j - sj).TrimStart('0');
                    // More digits is the larger number; equal lengths compare digit by digit.
                    if (a.Length != b.Length) return a.Length.CompareTo(b.Length);
                    int c = string.CompareOrdinal(a, b);
                    if (c != 0) return c;
                    // Same value: fewer leading zeros first, unless the rest differs.
                    if (tie == 0) tie = (i - si).CompareTo(j - sj);
                }
                else
                {
                    int c = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (c != 0) return c;
                    i++;
                    j++;
                }
            }
            int rest = (x.Length - i).CompareTo(y.Length - j);
            if (rest != 0) return rest;
            return tie != 0 ? tie : string.CompareOrdinal(x, y);
        }
    }
}
