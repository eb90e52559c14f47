/*
 * Event data for one online-files change: message type, optional user id, UTC time and changes,
 * empty unless set.
 */
using PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;

namespace PelteMex.Rubicon.Bmo.SignalR;

public sealed record OnlineFilesChangedEventArgs
{
    public required string MessageType { get; init; }
    public string? UserSsoId { get; init; }
    public required DateTime ChangedAtUtc { get; init; }
    public IReadOnlyList<FileChange> Changes { get; init; } = [];
}
