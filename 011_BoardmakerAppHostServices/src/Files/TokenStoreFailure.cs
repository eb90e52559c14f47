namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// The token storage failure category: a fixed, non-secret vocabulary safe for
/// the log sink.
/// </summary>
public enum TokenStoreFailure
{
    /// <summary>
    /// The secure store could not perform a read (fail-closed, and never a
    /// migration or cleanup).
    /// </summary>
    SecureReadFailed,

    /// <summary>The secure store could not perform a write, or the installation could not be initialized.</summary>
    SecureWriteFailed,

    /// <summary>
    /// The migration's done-file could not be created after the secure write
    /// succeeded.
    /// </summary>
    MigrationDoneFileWriteFailed,

    /// <summary>
    /// The value is not sign-in-capable token JSON (see
    /// <see cref="SecureTokenStore.IsValidTokensJson"/>): an unverified value is
    /// never installed and every plaintext source is preserved untouched.
    /// </summary>
    InvalidTokenData,
}
