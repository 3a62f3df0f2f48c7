using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObvoLia
{
    public static partial class CodeTrackerUtils
    {
        /// <summary>
        /// Splits a stored reference such as "AB12.3" or "2510.12.3" into class, first number and
        /// the rest, as DecomposeString does; count is the number of non-empty parts. For an
        /// all-digit class (an NS 3451 code) the rest is looked for after the class and number, so
        /// "2510.25.3" gives "2510", "25" and "3", where DecomposeString's first-occurrence search
        /// would find "25" inside "2510".
        /// </summary>
        public static bool Decompose(string value, out string first, out string second, out string rest, out int count)
        {
            first = second = rest = string.Empty;
            count = 0;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            bool result;
            if (GetNumericParts(value, out string text, out List<string> parts))
            {
                first = parts[0];
                if (parts.Count > 1)
                {
                    second = parts[1];
                }
                if (parts.Count > 2)
                {
                    // As in DecomposeString, the rest is the text after the second part, with one
                    // separator removed, so "2510.12.3.4" gives "2510", "12" and "3.4".
                    int ic = text.IndexOf(second, text.IndexOf(first) + first.Length) + second.Length;
                    rest = text.Substring(ic);
                    if (!string.IsNullOrEmpty(rest) && !char.IsLetterOrDigit(rest[0]))
                    {
                        rest = rest.Substring(1);
                    }
                }
                result = true;
            }
            else
            {
                result = DecomposeString(value, out first, out second, out rest);
            }

            count = new[] { first, second, rest }.Count(t => !string.IsNullOrEmpty(t));
            return result;
        }

        /// <summary>
        /// Reads the value the way DecomposeString does (the part after '=', its first word, split
        /// at '.' and '='), and is true when the first part is all digits.
        /// </summary>
        private static bool GetNumericParts(string value, out string text, out List<string> parts)
        {
            text = value;
            string[] pzero = text.Split('=');
            if (pzero.Count() > 1)
            {
                text = pzero[1];
            }
            text = text.Split(' ')[0];
            parts = Regex.Split(text, @"[\.\=]").Where(x => !string.IsNullOrEmpty(x.Trim())).ToList();
            return parts.Count > 0 && parts[0].All(char.IsDigit);
        }
    }
}
