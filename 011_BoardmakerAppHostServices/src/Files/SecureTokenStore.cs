using System.Collections.Concurrent;
using System.Text.Json;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// The backend for the reserved <c>tokens</c>/<c>auth</c> storage keys: the
/// session token JSON lives in the platform-protected secure store and the
/// invariant file remains only as plaintext migration state.
///
/// <para>
/// Once an installation is initialized the secure store is the token source: a
/// failed read is signed out plus <see cref="TokenStorageException"/>, and a
/// missing value after a completed migration is signed out, never proof that
/// sign-in succeeded.
/// </para>
/// </summary>
public sealed class SecureTokenStore
{
    /// <summary>
    /// These are the only names the store accepts. IsTokenName matches them ignoring case, and the
    /// constructor lowercases them, so "Auth" and "auth" share one key, lock and file.
    /// </summary>
    internal static readonly string[] TokenNames = { "tokens", "auth" };

    /// <summary>What a cleared token slot holds (the fixed absent sentinel).</summary>
    public const string SignedOutJson = "null";

    /// <summary>
    /// The secure storage key: the frozen namespace, the build environment (the
    /// storage root's last folder, so isolated environments never share a key)
    /// and this token.
    /// </summary>
    internal const string SecureStorageKeyPrefix = "Boardmaker.Tokens.v1";

    private readonly string _root;
    private readonly string _tokenName;
    private readonly string _secureStorageKey;
    private readonly string _installInitializedFlag;
    private readonly Func<string, Task<string?>> _secureGet;
    private readonly Func<string, string, Task> _secureSet;
    private readonly TokenStoreInstallOps _install;
    private readonly PlaintextTokenMigration _migration;
    private readonly Action<string> _log;

    public SecureTokenStore(
        string storageRoot, string tokenName,
        Func<string, Task<string?>> secureGet, Func<string, string, Task> secureSet,
        TokenStoreInstallOps install,
        Func<IEnumerable<string>>? legacyRoots = null, Action<string>? log = null,
        TokenMigrationFileOps? files = null)
    {
        if (!IsTokenName(tokenName))
            throw new ArgumentException("Not a token name.", nameof(tokenName));
        _root = storageRoot;
        _tokenName = tokenName.ToLowerInvariant();
        // The trailing separator is trimmed first; otherwise a root like ".../dev/" would yield an
        // empty folder name and be rejected.
        var environment = Path.GetFileName(Path.TrimEndingDirectorySeparator(storageRoot));
        if (string.IsNullOrEmpty(environment))
            throw new ArgumentException(
                "Storage root must end with the build environment folder.", nameof(storageRoot));
        // Example: root ".../Staging" and name "Tokens" give
        // "Boardmaker.Tokens.v1|staging|tokens".
        _secureStorageKey = SecureStorageKeyFor(environment, _tokenName);
        _installInitializedFlag = InstallInitializedFlagKey(environment, _tokenName);
        _secureGet = secureGet;
        _secureSet = secureSet;
        _install = install;
        // A null sink becomes a no-op, so the code below never has to null-check the logger.
        _log = log ?? (_ => { });
        _migration = new PlaintextTokenMigration(
            storageRoot, _tokenName, legacyRoots ?? (() => Array.Empty<string>()),
            _log, files ?? new TokenMigrationFileOps());
    }

    public static bool IsTokenName(string name) =>
        TokenNames.Contains(name, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Tokens are intercepted only as the bare key <c>tokens</c>/<c>auth</c>: a
    /// token name with sub-keys is an ordinary file (sub-keys partition storage).
    /// </summary>
    public static bool IsTokenKey(string key, string[] subKeys) =>
        subKeys.Length == 0 && IsTokenName(key);

    public static string SecureStorageKeyFor(string environment, string tokenName) =>
        string.Join('|', SecureStorageKeyPrefix,
            environment.ToLowerInvariant(), tokenName.ToLowerInvariant());

    public static string InstallInitializedFlagKey(string environment, string tokenName) =>
        SecureStorageKeyFor(environment, tokenName) + "|installed";

    /// <summary>
    /// The session JSON: the secure store once initialized; before that the
    /// plaintext source (invariant file plus legacy roots) is migrated by value,
    /// verify-then-install.
    /// </summary>
    public async Task<string?> GetAsync()
    {
        // The lock key is the full root plus the lowercased name, so every store instance for the
        // same token file shares one gate within this process.
        using var _ = await StorageFileLock.AcquireAsync(_root, _tokenName);

        // First-touch init removes any earlier secure value: it runs only under the lock.
        if (!TryInitializeInstallation())
            return null;

        var secure = await ReadSecureAsync();
        if (secure is not null)
        {
            // A stored value that fails validation is raised rather than treated as signed out,
            // and plaintext cleanup is skipped for it.
            if (!IsValidTokensJson(secure))
                throw new TokenStorageException(TokenStoreFailure.InvalidTokenData, "SecureValue");
            // A secure value already exists, so any leftover plaintext is only cleanup. A failed
            // delete is logged, but the secure value is still returned.
            if (!await _migration.CompleteAsync())
                _log("TokenCleanupPending: plaintext token files remain and will be retried");
            return secure;
        }

        // Empty secure slot. A completed migration marker is conclusive alone:
        // surviving plaintext is never read again.
        if (_migration.IsDone)
        {
            _log("TokenSecureStateLost: secure value missing after completed migration; "
                + "signed out, plaintext ignored");
            // A deletion failure here is ignored on purpose. The result is null either way, and
            // cleanup runs again on a later completion.
            _migration.DeletePlaintext();
            return null;
        }

        // This may return SignedOutJson from a bad or unreadable file. That sentinel is then
        // written to secure storage, which finishes the migration as signed out.
        var source = await _migration.FindSourceAsync();
        if (source is null)
            return null;

        try
        {
            // If this write throws, the plaintext source and the done marker stay untouched, so
            // the next GetAsync retries the same migration.
            await _secureSet(_secureStorageKey, source);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // No platform type in the message: it may contain the secret.
            _log("TokenMigrationSecureWriteFailed: source preserved for retry");
            throw new TokenStorageException(TokenStoreFailure.SecureWriteFailed, ex.GetType().Name);
        }
        if (!await _migration.CompleteAsync())
            _log("TokenCleanupPending: plaintext token files remain and will be retried");
        return source;
    }

    public async Task SetAsync(string? json)
    {
        // Null is stored as the literal "null" sentinel, not as a missing value. After
        // initialization, an empty slot and "null" both read as signed out.
        var value = json ?? SignedOutJson;
        if (!IsValidTokensJson(value))
            throw new TokenStorageException(TokenStoreFailure.InvalidTokenData, "Input");
        // Validation runs before the lock, so invalid input is rejected without waiting on the
        // gate or touching any storage.
        using var _ = await StorageFileLock.AcquireAsync(_root, _tokenName);

        // Writing without the install flag would let a later first-touch sweep erase this value,
        // so the write is refused.
        if (!TryInitializeInstallation())
            throw new TokenStorageException(TokenStoreFailure.SecureWriteFailed, "InstallationInit");
        try
        {
            // Secure store first: only after the platform accepted the value are
            // the plaintext copies removed. A secure-write failure leaves this
            // whole generation untouched.
            await _secureSet(_secureStorageKey, value);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // No platform type in the message: it may contain the secret.
            _log("TokenSecureWriteFailed: nothing written or deleted");
            throw new TokenStorageException(TokenStoreFailure.SecureWriteFailed, ex.GetType().Name);
        }
        // Completion strictly after the secure write: the done marker alone
        // never signs a user in, and plaintext stays readable until now.
        if (!await _migration.CompleteAsync(throwOnDoneFileFailure: true))
            _log("TokenCleanupPending: secure write succeeded, plaintext token files remain and will be retried");
    }

    /// <summary>
    /// Run the first-touch invariant sweep once per installation; afterwards a
    /// missing secure value means signed out, never "look at plaintext".
    /// </summary>
    private bool TryInitializeInstallation()
    {
        try
        {
            // Once the flag is set, this returns without touching the secure store. The sweep runs
            // once per flag key, meaning per environment and token.
            if (_install.HasFlag(_installInitializedFlag))
                return true;
            // The old secure value is removed before the flag is set. If SetFlag fails, the next
            // access removes again, so the sweep can be repeated safely.
            _install.RemoveSecure(_secureStorageKey);
            _install.SetFlag(_installInitializedFlag);
            _log("TokenInstallInitialized: any secure value from an earlier installation removed");
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only the type name: the message may include file/preferences detail.
            _log($"TokenInstallInitFailed ({ex.GetType().Name}): signed out, retried on next access");
            return false;
        }
    }

    private async Task<string?> ReadSecureAsync()
    {
        try
        {
            return await _secureGet(_secureStorageKey);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // No platform type in the message: it may contain the secret.
            _log("TokenSecureReadFailed: secure store unavailable or unreadable; "
                + "no migration or deletion performed");
            throw new TokenStorageException(TokenStoreFailure.SecureReadFailed, ex.GetType().Name);
        }
    }

    /// <summary>
    /// The token-file contract: <c>null</c>, or an object with at most
    /// <c>token</c>/<c>refreshToken</c> strings and <c>expiresIn</c>/<c>issuedAt</c>
    /// numbers/null, of which at least one token string is non-empty. Anything
    /// else is invalid.
    /// </summary>
    public static bool IsValidTokensJson(string json)
    {
        // Empty or whitespace input is rejected here because JsonDocument.Parse would throw on it.
        if (string.IsNullOrWhiteSpace(json)) return false;
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind == JsonValueKind.Null) return true;
            if (root.ValueKind != JsonValueKind.Object) return false;
            var hasToken = false;
            foreach (var name in new[] { "token", "refreshToken" })
            {
                // A property that is present but null counts as absent. Properties other than
                // these four are not checked.
                if (root.TryGetProperty(name, out var p) && p.ValueKind != JsonValueKind.Null)
                {
                    if (p.ValueKind != JsonValueKind.String) return false;
                    // At least one non-empty string is required. Example:
                    // {"token":"","refreshToken":null} is invalid.
                    hasToken |= p.GetString()!.Length > 0;
                }
            }
            foreach (var name in new[] { "expiresIn", "issuedAt" })
            {
                if (root.TryGetProperty(name, out var p)
                    && p.ValueKind is not JsonValueKind.Number and not JsonValueKind.Null)
                    return false;
            }
            // An object with no token strings, such as {}, fails validation; only the bare literal
            // null is valid without a token.
            return hasToken;
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
