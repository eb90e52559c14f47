/*
 * Turns deserialized onlineFilesChanged and uploadCompleted payloads into event arguments,
 * returning null when a payload fails validation. Each rejection, and each partial drop of
 * malformed file changes, goes through WarnUnexpectedMessage, which asks a shared static throttle
 * whether the method-and-reason pair may be logged, so repeated bad payloads produce only
 * occasional warnings. File changes are filtered one by one rather than rejected as a whole, so a
 * message keeps its valid entries.
 */
using Boardmaker.Contracts.Diagnostics;
using Microsoft.Extensions.Logging;
using PelteMex.Rubicon.Bmo.SignalR.IncomingMessages;

namespace PelteMex.Rubicon.Bmo.SignalR
{
  /// <summary>
  /// Parses validated typed SignalR payloads into app-side event arguments.
  /// </summary>
  public sealed partial class SignalRMessageParser
  {
    private readonly ILogger<SignalRMessageParser> _logger;

    /// <summary>
    /// Static, so its five-minute window applies across all parser instances.
    /// </summary>
    private static readonly LogThrottle WarningThrottle = new LogThrottle(TimeSpan.FromMinutes(5));

    public SignalRMessageParser(ILogger<SignalRMessageParser> logger)
    {
      _logger = logger;
    }

    internal OnlineFilesChangedEventArgs? ParseFilesChanged(OnlineFilesChangedEnvelopeDto? envelope)
    {
      // On success the validator has already dropped malformed entries, so Changes holds only
      // entries with a positive Id.
      if (!IsValidMessage(envelope, out FileChange[]? validChanges))
        return null;

      return new OnlineFilesChangedEventArgs
      {
        MessageType = "onlineFilesChanged",
        UserSsoId = envelope.UserSsoId,
        ChangedAtUtc = envelope.ChangedAtUtc,
        Changes = validChanges
      };
    }

    internal UploadCompletedEventArgs? ParseUploadCompleted(UploadCompletedMessageDto? payload)
    {
      if (payload is null)
      {
        WarnUnexpectedMessage(SignalRHubMethodNames.UploadCompleted, "the payload could not be deserialized");
        return null;
      }

      if (string.IsNullOrEmpty(payload.UploadId))
      {
        WarnUnexpectedMessage(SignalRHubMethodNames.UploadCompleted, "the payload carried no upload id");
        return null;
      }

      if (!payload.Status.HasValue)
      {
        WarnUnexpectedMessage(SignalRHubMethodNames.UploadCompleted, "the payload carried no completion status");
        return null;
      }

      return new UploadCompletedEventArgs
      {
        UserSsoId = payload.UserSsoId ?? string.Empty,
        UploadId = payload.UploadId,
        ActivityId = payload.ActivityId,
        Status = payload.Status.Value,
        ErrorCode = payload.ErrorCode,
        Retryable = payload.Retryable,
        CompletedAtUtc = payload.CompletedAtUtc,
      };
    }

    private bool IsValidMessage(
      [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] OnlineFilesChangedEnvelopeDto? envelope,
      [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out FileChange[]? validChanges)
    {
      validChanges = null;

      if (envelope is null)
      {
        WarnUnexpectedMessage(SignalRHubMethodNames.OnlineFilesChanged, "the payload could not be deserialized");
        return false;
      }

      if (envelope.Changes is null)
      {
        WarnUnexpectedMessage(SignalRHubMethodNames.OnlineFilesChanged, "the payload carried no changes");
        return false;
      }

      // Example: changes with Ids 5, 0 and 7 keep 5 and 7, and a warning is issued because only
      // two of three survived.
      validChanges = envelope.Changes.Where(IsValidFileChange).ToArray();
      if (validChanges.Length == 0)
      {
        WarnUnexpectedMessage(SignalRHubMethodNames.OnlineFilesChanged, "the payload contained no valid changes");
        return false;
      }

      if (validChanges.Length != envelope.Changes.Length)
      {
        WarnUnexpectedMessage(
          SignalRHubMethodNames.OnlineFilesChanged,
          "one or more changes were malformed and were ignored");
      }

      return true;
    }

    private static bool IsValidFileChange(FileChange change)
    {
      // Null entries can occur because the array comes from deserialization; ids of zero or below
      // count as malformed.
      return change is not null && change.Id > 0;
    }

    private void WarnUnexpectedMessage(string method, string reason)
    {
      // Keys combine method and reason, so the throttle sees each distinct problem as its own key.
      if (WarningThrottle.ShouldLog($"{method}:{reason}"))
      {
        LogIgnoredSignalRNotification(method, reason);
      }
    }

    [LoggerMessage(
      Level = LogLevel.Warning,
      Message = "SignalR notification ignored due to unexpected payload. Method={Method}. Reason={Reason}.")]
    private partial void LogIgnoredSignalRNotification(string method, string reason);
  }
}
