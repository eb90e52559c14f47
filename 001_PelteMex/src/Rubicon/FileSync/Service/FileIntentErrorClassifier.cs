using System.Net;
using PelteMex.Rubicon.FileSync.Models;

namespace PelteMex.Rubicon.FileSync.Service;

/// <summary>
/// Maps cloud-sync HTTP responses to a structured <see cref="FileIntentErrorCode"/> and decides
/// whether the failure is transient (worth retrying) or terminal.
/// </summary>
internal static class FileIntentErrorClassifier
{
    /// <summary>
    /// Classify an HTTP status code from a check/publish response into an
    /// (intentStatus, errorCode, retryable) triple. Anything we do not recognise is treated as a
    /// transient failure (<see cref="FileIntentErrorCode.Transient"/>) so the intent
    /// stays queued for retry.
    /// </summary>
    public static (FileIntentStatus Status, FileIntentErrorCode ErrorCode, bool IsRetryable) FromHttpStatus(
        HttpStatusCode statusCode)
    {
        // Only 409, 403, 404/410 and 400 are terminal. Every other status, including 401, 429 and
        // 5xx, is marked retryable, so adding a terminal code needs its own arm above the default.
        return statusCode switch
        {
            HttpStatusCode.Conflict =>
                (FileIntentStatus.Conflict, FileIntentErrorCode.Conflict, IsRetryable: false),
            HttpStatusCode.Forbidden =>
                (FileIntentStatus.Failed, FileIntentErrorCode.PermissionDenied, IsRetryable: false),
            HttpStatusCode.NotFound or HttpStatusCode.Gone =>
                (FileIntentStatus.Failed, FileIntentErrorCode.NotFound, IsRetryable: false),
            HttpStatusCode.BadRequest =>
                (FileIntentStatus.Failed, FileIntentErrorCode.Validation, IsRetryable: false),
            _ => (FileIntentStatus.Failed, FileIntentErrorCode.Transient, IsRetryable: true),
        };
    }
}
