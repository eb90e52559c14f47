/*
 * Key-value storage that picks one of three backends per call. Token keys go to a
 * SecureTokenStore, keys flagged secure go to platform SecureStorage under a joined key, and all
 * other keys become text files under the storage folder. File writes go through a temp file and a
 * rename while a per-file lock is held. Reads retry briefly, so a read that lands mid-replace does
 * not fail. Token keys are checked first, so the secure flag has no effect on them.
 */
using PelteMex.Rubicon.Files;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using Microsoft.Maui.Storage;
using NLog;

namespace Boardmaker.AppHostServices.Files
{
    public class StorageService : IStorageService
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Together with ReadAttempts this bounds a failed read: attempts 1 and 2 each wait 50 ms
        /// and attempt 3 gives up, so an unreadable file returns null after about 100 ms of delay.
        /// </summary>
        private static readonly TimeSpan ReadRetryDelay = TimeSpan.FromMilliseconds(50);
        private readonly IPathConfig _pathConfig;
        private const int ReadAttempts = 3;

        public StorageService(IPathConfig pathConfig)
        {
            _pathConfig = pathConfig;
        }

        /// <summary>
        /// A new store is built on every call. It is wired to SecureStorage for the secret,
        /// Preferences for install flags, and the legacy storage roots for migration, and its
        /// warnings go to the class logger.
        /// </summary>
        private SecureTokenStore TokenStore(string tokenName)
        {
            return new SecureTokenStore(
                _pathConfig.StorageFolderPath,
                tokenName,
                secureKey => SecureStorage.GetAsync(secureKey),
                (secureKey, value) => SecureStorage.SetAsync(secureKey, value),
                new TokenStoreInstallOps
                {
                    HasFlag = flag => Preferences.ContainsKey(flag),
                    SetFlag = flag => Preferences.Set(flag, true),
                    RemoveSecure = secureKey => SecureStorage.Remove(secureKey)
                },
                LegacyStorageMigrator.EnumerateLegacyStorageRoots,
                message => Log.Warn("{Message}", message));
        }

        public async Task<string> Get(string key, string[] subKeys, bool secure = false)
        {
            if (SecureTokenStore.IsTokenKey(key, subKeys))
            {
                return await TokenStore(key).GetAsync();
            }

            try
            {
                if (secure)
                {
                    var secureKey = OrdinarySecureStorageKey(key, subKeys);
                    // A missing secure entry reads as an empty string, whereas a missing file
                    // entry reads as null.
                    return await SecureStorage.GetAsync(secureKey) ?? "";
                }

                var fileName = FileNameForKey(key, subKeys);
                // The inner handler catches every exception from opening or reading, including a
                // missing file, so this loop ends with either the text or null.
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        using var stream = new FileStream(fileName,
                            FileMode.Open, FileAccess.Read, FileShare.Read);
                        using var reader = new StreamReader(stream);
                        return await reader.ReadToEndAsync();
                    }
#pragma warning disable CA1031 // Transient mid-save read retry loop — catch/swallow by design
                    catch
                    {
                        // An atomic-rename save may be mid-replace; retry briefly, then
                        // treat the entry as missing rather than failing.
                        if (attempt >= ReadAttempts)
                            return null;
                        await Task.Delay(ReadRetryDelay);
                    }
#pragma warning restore CA1031
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                return null;
            }
        }

        public async Task Set(string key, string[] subKeys, string value, bool secure = false)
        {
            if (SecureTokenStore.IsTokenKey(key, subKeys))
            {
                await TokenStore(key).SetAsync(value);
                return;
            }

            if (secure)
            {
                var secureKey = OrdinarySecureStorageKey(key, subKeys);
                await SecureStorage.SetAsync(secureKey, value);
                return;
            }

            var fileName = FileNameForKey(key, subKeys);
            var tempFileName = fileName + ".tmp";
            // Because the lock uses using var, it is held across both the write and the rename and
            // released on return or throw.
            using var writeLock = await StorageFileLock.AcquireAsync(
                Path.GetDirectoryName(fileName), Path.GetFileName(fileName));

            try
            {
                await File.WriteAllTextAsync(tempFileName, value);
                // Renaming over the target replaces the file in one step instead of rewriting it
                // in place.
                File.Move(tempFileName, fileName, overwrite: true);
            }
            catch
            {
#pragma warning disable CA1031 // cleanup: a leftover temp that cannot be deleted is not an error
                // The temp file is removed on a best-effort basis and the original error is
                // rethrown, so the previous value stays as it was.
                try { File.Delete(tempFileName); } catch { }
#pragma warning restore CA1031
                throw;
            }
        }

        /// <summary>
        /// Creates the key's folder if it is missing, so even a Get can create directories.
        /// </summary>
        private string FileNameForKey(string key, string[] subKeys)
        {
            var fileName = StorageKeyPolicy.ResolveFilePath(_pathConfig.StorageFolderPath, key, subKeys);
            var directory = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            return fileName;
        }

        /// <summary>
        /// Rejects joined keys that the policy says reach the token entries, so an ordinary secure
        /// write cannot overwrite a token.
        /// </summary>
        private static string OrdinarySecureStorageKey(string key, string[] subKeys)
        {
            var secureKey = KeyForPaths(key, subKeys);
            if (StorageKeyPolicy.AddressesTokenSecureStorage(secureKey))
            {
                throw new ArgumentException("Storage key addresses the token secure storage entries.", nameof(key));
            }

            return secureKey;
        }

        private static string KeyForPaths(string key, string[] paths)
        {
            // Sub-keys come first and the key last: sub-keys a and b with key k give a|b|k, and no
            // sub-keys give just k.
            return string.Join("|", paths.Append(key));
        }
    }
}
