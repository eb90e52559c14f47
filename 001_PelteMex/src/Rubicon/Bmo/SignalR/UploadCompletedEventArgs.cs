using PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;

namespace PelteMex.Rubicon.Bmo.SignalR
{
  /// <summary>
  /// Typed app-side event raised when a single-file browser upload reaches a terminal state.
  /// </summary>
  public sealed record UploadCompletedEventArgs
  {
    /// <summary>
    /// The BMO user whose upload this is.
    /// </summary>
    public required string UserSsoId { get; init; }

    /// <summary>
    /// The identifier of the upload.
    /// </summary>
    public required string UploadId { get; init; }

    /// <summary>
    /// The activity record created from the upload, if any.
    /// </summary>
    public required long? ActivityId { get; init; }

    /// <summary>
    /// How the upload ended.
    /// </summary>
    public required UploadCompletionStatus Status { get; init; }

    /// <summary>
    /// Why the upload failed, if it did.
    /// </summary>
    public string? ErrorCode { get; init; }

    /// <summary>
    /// Whether the upload may be submitted again.
    /// </summary>
    public bool? Retryable { get; init; }

    /// <summary>
    /// When the upload reached the terminal state, in UTC.
    /// </summary>
    public required DateTime CompletedAtUtc { get; init; }
  }
}
