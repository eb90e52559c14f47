/*
 * Tracks the signed-in BMO user and reports each change through SessionChanged. Callers report
 * session start and end, and access-token availability changes are re-raised with the current
 * state while a session is active. Each change updates IsSessionActive and CurrentUser before
 * raising the event, so handlers see the new state.
 */
using System;
using PelteMex.Rubicon.Infrastructure;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Bmo.Session;

public class BmoSessionService : IBmoSessionService
{
    private readonly IAccessTokenStatus _accessTokenStatus;
    private readonly ILogger<BmoSessionService> _logger;

    public BmoSessionService(IAccessTokenStatus accessTokenStatus, ILogger<BmoSessionService> logger)
    {
        _accessTokenStatus = accessTokenStatus;
        _logger = logger;
        // Token changes are observed from construction on, but forwarded only while a session is
        // active.
        _accessTokenStatus.AccessTokenAvailabilityChanged += OnAccessTokenAvailabilityChanged;
    }

    public bool IsSessionActive { get; private set; }
    public BmoSessionUser? CurrentUser { get; private set; }
    public bool HasAccessToken => _accessTokenStatus.HasAccessToken;

    public event System.EventHandler<BmoSessionChangedEventArgs>? SessionChanged;

    public void NotifySessionStarted(BmoSessionUser user)
    {
        ArgumentNullException.ThrowIfNull(user);
        // Validation runs before any state changes, so a rejected user leaves the previous session
        // intact.
        ArgumentException.ThrowIfNullOrWhiteSpace(user.Email);
        ArgumentException.ThrowIfNullOrWhiteSpace(user.SsoId);

        // A start while already active is not ignored: it replaces the user and raises the event
        // again.
        var previousIsSessionActive = IsSessionActive;
        var previousUserId = CurrentUser?.BmoId;
        CurrentUser = user;
        IsSessionActive = true;

        _logger.LogDebug(
            "BMO user session started. UserId=[{UserId}] PreviousUserId=[{PreviousUserId}] " +
            "WasActive=[{WasActive}] HasAccessToken=[{HasAccessToken}].",
            user.BmoId,
            previousUserId,
            previousIsSessionActive,
            HasAccessToken);
        RaiseSessionChanged(user);
    }

    public void NotifySessionEnded()
    {
        // Both fields are cleared together below, so a repeated end call finds them reset and
        // raises nothing.
        if (!IsSessionActive && CurrentUser is null)
        {
            _logger.LogDebug("Ignoring duplicate BMO user session end.");
            return;
        }

        var endedUser = CurrentUser;
        CurrentUser = null;
        IsSessionActive = false;

        _logger.LogDebug(
            "BMO user session ended. UserId=[{UserId}].",
            endedUser?.BmoId);
        // The ended user is passed so handlers know whose session finished, while IsSessionActive
        // is already false.
        RaiseSessionChanged(endedUser);
    }

    private void OnAccessTokenAvailabilityChanged(object sender, System.EventArgs e)
    {
        if (!IsSessionActive)
        {
            return;
        }

        _logger.LogDebug(
            "BMO access token availability changed. UserId=[{UserId}] HasAccessToken=[{HasAccessToken}].",
            CurrentUser?.BmoId,
            HasAccessToken);
        RaiseSessionChanged(CurrentUser);
    }

    private void RaiseSessionChanged(BmoSessionUser? user)
    {
        // HasAccessToken is read from the token status at the moment of raising.
        SessionChanged?.Invoke(this, new BmoSessionChangedEventArgs(IsSessionActive, user, HasAccessToken));
    }

}
