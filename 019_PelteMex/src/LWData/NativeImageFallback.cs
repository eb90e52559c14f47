using System;
using PelteMex.Atom.Render;

namespace PelteMex.LWData;
// Sequential native-image fallback: the local image cache is checked first, and the
// symbol library is consulted only when the cache yields nothing.
internal static class NativeImageFallback
{
    /// <summary>
    /// Returns null for an empty id. A null or empty cache result falls through to the library
    /// loader.
    /// </summary>
    internal static IImage[]? Load(
        string imageId,
        Func<string, IImage[]?>? cacheLoader,
        Func<string, IImage[]?> libraryLoader)
    {
        if (string.IsNullOrEmpty(imageId))
        {
            return null;
        }
        IImage[]? fromCache = cacheLoader?.Invoke(imageId);
        if (fromCache != null && fromCache.Length != 0)
        {
            return fromCache;
        }
        return libraryLoader(imageId);
    }
}
