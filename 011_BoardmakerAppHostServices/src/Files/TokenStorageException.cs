namespace Boardmaker.AppHostServices.Files;

/// <summary>
/// A classified token storage failure. Secure-storage failures here are
/// fail-closed. <see cref="CauseType"/> is the underlying exception's type
/// name for the log sink, if any - never its message, which may contain the
/// secret.
/// </summary>
public sealed class TokenStorageException(
    TokenStoreFailure category, string? detail, Exception? inner = null)
    : Exception(
        $"Token storage failure ({category})"
        + (detail is null ? "" : $": {detail}")
        + (inner is null ? "" : $" [{inner.GetType().Name}]"),
        inner)
{
    public TokenStoreFailure Category { get; } = category;

    /// <summary>
    /// This is set only when an inner exception is passed; the token store passes the type name in
    /// detail instead, so it stays null there.
    /// </summary>
    public string? CauseType { get; } = inner?.GetType().Name;
}
