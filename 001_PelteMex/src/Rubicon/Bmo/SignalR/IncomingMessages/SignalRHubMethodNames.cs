namespace PelteMex.Rubicon.Bmo.SignalR.IncomingMessages
{
  /// <summary>
  /// The SignalR method names BMO's browser hub defines, and the subset of them the desktop client handles.
  /// </summary>
  internal static class SignalRHubMethodNames
  {
    /// <summary>
    /// Sent by the client, not received, so it belongs in neither set below.
    /// </summary>
    internal const string SubscribeUser = "Subscribe";
    internal const string OnlineFilesChanged = "onlineFilesChanged";
    internal const string UploadCompleted = "uploadCompleted";
    internal const string UpdateNotificationCount = "updateNotificationCount";
    internal const string UploadProgress = "uploadProgress";

    /// <summary>
    /// The methods the client defines handlers for. An invocation of any other method makes SignalR throw while
    /// binding it, because its payload belongs to a parameter type the client does not define.
    /// </summary>
    internal static readonly IReadOnlySet<string> Handled =
      new HashSet<string>([OnlineFilesChanged, UploadCompleted], StringComparer.Ordinal);

    /// <summary>
    /// The methods the client deliberately does not handle. They wait for client-side receivers, so a payload is
    /// silently ignored without being logged.
    /// </summary>
    internal static readonly IReadOnlySet<string> Ignored =
      new HashSet<string>([UpdateNotificationCount, UploadProgress], StringComparer.Ordinal);
  }
}
