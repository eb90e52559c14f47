namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Signals that the online snapshot is not available yet. Carries a stable
/// <see cref="Code"/> value under <see cref="CodeKey"/> in <see cref="Exception.Data"/> so
/// consumers can distinguish it from unrelated failures without parsing the message.
/// </summary>
public sealed class OnlineSnapshotNotReadyException : InvalidOperationException
{
    public const string CodeKey = "code";

    public const string Code = "ONLINE_SNAPSHOT_NOT_READY";

    public OnlineSnapshotNotReadyException(string message)
        : base(message)
    {
        // Exception.Data is keyed by object, so consumers must look the value up with this exact
        // CodeKey string.
        Data[CodeKey] = Code;
    }
}
