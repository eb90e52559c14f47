/*
 * Returns the first list entry whose Name equals targetName, ignoring case, or the default value
 * when none matches.
 */
using System.Collections.Generic;

namespace Brevity
{
    internal static class TagCoreListExtensions
    {
        public static T MatchesTargetName<T>(this List<T> list, string targetName) where T : TagCore
        {
            return list.Find(delegate (T t) { return string.Compare(t.Name, targetName, true) == 0; });
        }
    }
}
