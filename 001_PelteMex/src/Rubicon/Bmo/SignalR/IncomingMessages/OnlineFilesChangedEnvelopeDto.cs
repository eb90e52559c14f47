namespace PelteMex.Rubicon.Bmo.SignalR.IncomingMessages
{
  /// <summary>
  /// Wire-level envelope DTO for the onlineFilesChanged SignalR message.
  /// </summary>
  internal sealed record OnlineFilesChangedEnvelopeDto
  {
    public string? UserSsoId { get; init; }

    /// <summary>
    /// Non-nullable, so a missing timestamp arrives as DateTime's default value and is not
    /// rejected.
    /// </summary>
    public DateTime ChangedAtUtc { get; init; }

    public FileChange[]? Changes { get; init; }
  }
}
