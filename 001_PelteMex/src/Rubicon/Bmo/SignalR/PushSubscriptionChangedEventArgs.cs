/*
 * Tells subscribers whether push delivery is now active.
 */
namespace PelteMex.Rubicon.Bmo.SignalR;

public sealed record PushSubscriptionChangedEventArgs
{
    public required bool IsPushActive { get; init; }
}
