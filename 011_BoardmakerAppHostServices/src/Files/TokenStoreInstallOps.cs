namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// The install-marker and secure-cleanup operations the token store needs,
/// injectable so the production secure-storage backend can be replaced.
/// </summary>
public sealed record TokenStoreInstallOps
{
    /// <summary>
    /// The keys passed to these members are the install flag from InstallInitializedFlagKey and the
    /// token's secure storage key.
    /// </summary>
    public required Func<string, bool> HasFlag { get; init; }

    public required Action<string> SetFlag { get; init; }

    /// <summary>
    /// This must succeed when nothing is stored, because the first-touch sweep calls it on every
    /// new installation.
    /// </summary>
    public required Action<string> RemoveSecure { get; init; }
}
