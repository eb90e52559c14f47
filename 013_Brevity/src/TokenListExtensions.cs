/*
 * Binary-searches a token list by ID, so the list must already be sorted by ascending ID; it
 * returns null when no token matches or the list is empty, and with duplicate IDs any matching
 * token may come back.
 */
using System.Collections.Generic;

namespace Brevity
    {
    internal static  class TokenListExtensions
        {
        public static T? BinaryIdSearch<T>(this List<T> list, int id)
            where T : Token
            {
            int lo = 0;
            int hi = list.Count - 1;
            while (lo <= hi)
                {
                // Adding half the span to lo avoids the int overflow that lo + hi could cause.
                int mid = lo + ((hi - lo) / 2);
                var item = list[mid];

                if (item.ID == id)
                    {
                    return item;
                    }
                else if (item.ID < id)
                    {
                    lo = mid + 1;
                    }
                else
                    {
                    hi = mid - 1;
                    }
                }

            return null;
            }
        }
    }
