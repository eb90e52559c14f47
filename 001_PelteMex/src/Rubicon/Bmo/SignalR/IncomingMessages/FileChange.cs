namespace PelteMex.Rubicon.Bmo.SignalR.IncomingMessages
{
  /// <summary>
  /// A single file change reported by the hub.
  /// </summary>
  public sealed record FileChange
  {
    public FileChangeEntityType EntityType { get; init; }

    public FileChangeKind ChangeKind { get; init; }

    /// <summary>
    /// Must be positive for the parser to keep the change. A missing value defaults to 0 and is
    /// dropped.
    /// </summary>
    public long Id { get; init; }

    public long? ParentFolderId { get; init; }

    public string? Name { get; init; }

    public string? Extension { get; init; }
  }
}
