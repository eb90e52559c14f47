/*
 * Proposes the next name in a numbered series by raising a trailing parenthesised counter or
 * adding one.
 */
using System;
using System.Text.RegularExpressions;

namespace PelteMex.LWData
{
    public static class Utilities
    {
        public static string GetUniqueNameCandidate(string baseName)
        {
            Regex regex = new Regex("\\([0-9]+\\)$", RegexOptions.IgnoreCase);
            string str;

            MatchCollection matchCollection = regex.Matches(baseName);
            // A name without a trailing (n) gets (2): Report becomes Report(2), while Report(9)
            // becomes Report(10).
            if (matchCollection.Count <= 0)
            {
                str = baseName + "(2)";
            }
            else
            {
                Match match = matchCollection[0];
                string value = match.ToString();
                // Convert.ToInt16 throws OverflowException above 32767, and leading zeros are
                // lost: Page(007) becomes Page(8).
                int suffixNumber = Convert.ToInt16(value.Replace("(", "").Replace(")", ""));
                suffixNumber++;
                string text = "(" + suffixNumber.ToString() + ")";
                str = baseName.Substring(0, baseName.Length - value.Length) + text;
            }
            return str;
        }
    }
}
