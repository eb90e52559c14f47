/*
 * Holds the uploadCompleted payload as deserialized; the parser drops it when UploadId is null or
 * empty or Status is null, and keeps the other fields as given.
 */
namespace PelteMex.Rubicon.Bmo.SignalR.IncomingMessages
{
  /// <summary>
  /// Wire-level DTO for the uploadCompleted SignalR message.
  /// </summary>
  public class UploadCompletedMessageDto
  {
    public string? UserSsoId { get; init; }

    public string? UploadId { get; init; }

    public long? ActivityId { get; set; }

    public UploadCompletionStatus? Status { get; set; }

    public string? ErrorCode { get; set; }

    public bool? Retryable { get; set; }

    public DateTime CompletedAtUtc { get; set; }
  }

}
