/*
 * Snapshot handed to SessionChanged handlers: whether a session is active, its user, and whether
 * an access token existed when raised.
 */
using System;

namespace PelteMex.Rubicon.Bmo.Session;

public sealed class BmoSessionChangedEventArgs : EventArgs
{
    public BmoSessionChangedEventArgs(bool isSessionActive, BmoSessionUser? currentUser, bool hasAccessToken)
    {
        IsSessionActive = isSessionActive;
        CurrentUser = currentUser;
        HasAccessToken = hasAccessToken;
    }

    public bool IsSessionActive { get; }
    public BmoSessionUser? CurrentUser { get; }
    public bool HasAccessToken { get; }
}
