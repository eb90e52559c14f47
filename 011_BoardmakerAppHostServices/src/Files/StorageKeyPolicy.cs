using System.IO;
using System.Linq;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// Path rules shared by Get/Set/Delete: every segment must be a real name
/// (no separators, no root-overriding segments), the resolved file must stay
/// inside the storage root's full path, and the reserved token files are
/// never addressable directly.
/// </summary>
internal static class StorageKeyPolicy
{
    public static string ResolveFilePath(string storageRoot, string key, string[] subKeys)
    {
        // Empty sub-keys are dropped, not rejected, so ["", "a"] resolves the same as ["a"].
        subKeys = subKeys.Where(s => !string.IsNullOrEmpty(s)).ToArray();
        foreach (var segment in subKeys.Append(key))
        {
            if (string.IsNullOrWhiteSpace(segment)
                || segment is "." or ".."
                || Path.IsPathRooted(segment)
                || segment.IndexOfAny([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar])
                    >= 0)
            {
                throw new ArgumentException("Invalid storage key segment.", nameof(key));
            }
        }

        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(storageRoot));
        // ".json" is appended after any extension on the key. For example, "tokens.txt" becomes
        // "tokens.txt.json", and the alias check below still catches a bare "tokens".
        var path = Path.GetFullPath(
            Path.Combine([root, .. subKeys, key + ".json"]));
        // The separator is added so a sibling folder such as "root2" does not pass a prefix test
        // against "root".
        if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Storage key resolves outside the storage root.", nameof(key));

        // Sub-keys partition storage: the invariant token path is protected
        // only as the bare key.
        if (Array.Exists(
            SecureTokenStore.TokenNames,
            name => string.Equals(path, Path.Combine(root, name + ".json"), StringComparison.OrdinalIgnoreCase)))
        {
            throw new ArgumentException("Storage key aliases a token file.", nameof(key));
        }
        return path;
    }

    /// <summary>
    /// Reserved = the token secure-storage namespace, so no ordinary generic
    /// backend key can collide with it.
    /// </summary>
    public static bool AddressesTokenSecureStorage(string secureStorageKey) =>
        secureStorageKey.StartsWith(
            SecureTokenStore.SecureStorageKeyPrefix + "|", StringComparison.OrdinalIgnoreCase);
}
