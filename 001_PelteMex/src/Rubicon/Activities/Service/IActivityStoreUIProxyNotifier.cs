namespace PelteMex.Rubicon.Activities.Service;

/// <summary>
/// Tells the page when the activities and folders it shows have changed; it works from its
/// construction on, so resolving it once is all a caller does.
/// </summary>
public interface IActivityStoreUIProxyNotifier : IDisposable
{
}
