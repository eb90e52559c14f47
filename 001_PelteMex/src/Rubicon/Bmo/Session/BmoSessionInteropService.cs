/*
 * Forwards session start and end notifications from a proxyable entry point to the injected
 * session service, passing the user through unchanged and adding no logic of its own.
 */
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Bmo.Session
{
  /// <summary>
  /// Explicit interop entry point for .NET 10 browser UX.
  /// </summary>
  [RubiconObjectProxyable]
  public class BmoSessionInteropService
  {
    private readonly IBmoSessionService _bmoSessionService;

    public BmoSessionInteropService(IBmoSessionService bmoSessionService)
    {
      _bmoSessionService = bmoSessionService;
    }

    public void NotifySessionStarted(BmoSessionUser user)
    {
      _bmoSessionService.NotifySessionStarted(user);
    }

    public void NotifySessionEnded()
    {
      _bmoSessionService.NotifySessionEnded();
    }
  }
}
