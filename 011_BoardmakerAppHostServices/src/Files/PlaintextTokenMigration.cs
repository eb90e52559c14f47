using System.Linq;

namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// The plaintext migration source: the invariant file first, then each legacy
/// root in order. What delimits the migration is value-only: verify a valid
/// session, then install it (first source wins, never merged).
/// </summary>
internal sealed class PlaintextTokenMigration(
    string storageRoot,
    string tokenName,
    Func<IEnumerable<string>> legacyRoots,
    Action<string> log,
    TokenMigrationFileOps files)
{
    /// <summary>
    /// Completion marker extension: beside the invariant file; content is the
    /// current format version. Existence alone proves migration happened.
    /// </summary>
    public const string DoneFileExtension = ".secure-migrated";

    public const string DoneFileContent = "secure-token-migration:v1";

    private readonly string _storageRoot = storageRoot;
    private readonly string _tokenName = tokenName;
    private readonly Func<IEnumerable<string>> _legacyRoots = legacyRoots;
    private readonly Action<string> _log = log;
    private readonly TokenMigrationFileOps _files = files;

    public static string DoneFilePath(string storageRoot, string tokenName) =>
        Path.Combine(storageRoot, tokenName.ToLowerInvariant() + DoneFileExtension);

    /// <summary>
    /// This checks existence only, so an empty or partly written marker still counts as done.
    /// </summary>
    public bool IsDone => _files.Exists(DoneFilePath(_storageRoot, _tokenName));

    private IEnumerable<string> RootsInPrecedence()
    {
        // The current root always comes first, and legacy roots equal to it are skipped, so no
        // path is yielded twice.
        yield return _storageRoot;
        // The legacy-root delegate is called again on every enumeration, so each scan sees the
        // current list.
        foreach (var root in _legacyRoots())
            if (!StoragePaths.AreEqual(root, _storageRoot))
                yield return root;
    }

    private IEnumerable<string> PlaintextPaths()
    {
        foreach (var root in RootsInPrecedence())
        {
            var file = Path.Combine(root, _tokenName + ".json");
            yield return file;
            // Each ".tmp" sibling is deleted but never read as a migration source.
            yield return file + ".tmp";
        }
    }

    /// <summary>
    /// Preference order: the invariant file first, then legacy roots in order.
    /// An existing file that is not a valid token document is a failed
    /// migration - signed out, nothing consulted afterwards, no lower source
    /// promoted - and never copied into the secure store.
    /// </summary>
    public async Task<string?> FindSourceAsync()
    {
        // This covers only the ".json" files; the first one that exists decides the result,
        // whatever its content.
        foreach (var path in RootsInPrecedence().Select(r => Path.Combine(r, _tokenName + ".json")))
        {
            if (!_files.Exists(path))
                continue;
            string json;
            try
            {
                json = await _files.ReadAllText(path);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // No source selected: the failed migration supersedes lower
                // sources. The type goes to the sink; the platform message may
                // contain path or token detail.
                _log($"TokenPlaintextSourceUnreadable ({ex.GetType().Name}): "
                    + "migrated as signed out, older sources not consulted");
                // Returning the sentinel, not null, makes the caller install signed-out state and
                // complete the migration. A later call will not retry this file.
                return SecureTokenStore.SignedOutJson;
            }
            if (!SecureTokenStore.IsValidTokensJson(json))
            {
                _log("TokenPlaintextSourceWithoutCredential: migrated as signed out, "
                    + "older sources not consulted");
                return SecureTokenStore.SignedOutJson;
            }
            // The value is trimmed before storing, so surrounding whitespace from the file never
            // reaches secure storage.
            return json.Trim();
        }
        return null;
    }

    /// <summary>
    /// Write the done marker (idempotent: an existing one is left as is) and
    /// then remove every plaintext file - invariant and legacy, data and
    /// temp. A delete failure returns a later-retried result instead of masking
    /// a secure value the caller is about to return. A done-file write failure
    /// returns the same way (deletion is not attempted without the marker),
    /// unless <paramref name="throwOnDoneFileFailure"/> is set.
    /// </summary>
    public async Task<bool> CompleteAsync(bool throwOnDoneFileFailure = false)
    {
        var done = DoneFilePath(_storageRoot, _tokenName);
        if (!_files.Exists(done))
        {
            try
            {
                // The directory is created first so the marker can be written on an installation
                // whose storage root is new.
                Directory.CreateDirectory(_storageRoot);
                await _files.WriteDoneFile(done);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _log("TokenMigrationDoneFileWriteFailed: secure value persisted, "
                    + "completion retried on next access");
                if (throwOnDoneFileFailure)
                    throw new TokenStorageException(
                        TokenStoreFailure.MigrationDoneFileWriteFailed, ex.GetType().Name);
                return false;
            }
        }
        // Deletion runs only once a marker exists, so IsDone stays true afterwards and deleted
        // plaintext is never wanted again.
        return DeletePlaintext();
    }

    public bool DeletePlaintext()
    {
        var clean = true;
        foreach (var path in PlaintextPaths())
        {
            try
            {
                if (_files.Exists(path))
                    _files.Delete(path);
            }
            catch (Exception)
            {
                // Left in place; retried at the next successful complete.
                clean = false;
            }
        }
        return clean;
    }
}
