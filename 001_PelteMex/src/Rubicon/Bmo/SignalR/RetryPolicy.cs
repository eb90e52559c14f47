/*
 * Reconnect delays for SignalR's automatic reconnect, chosen by how many retries already ran.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace PelteMex.Rubicon.Bmo.SignalR;

internal sealed class RetryPolicy : IRetryPolicy
{
    public TimeSpan? NextRetryDelay(RetryContext retryContext)
    {
        switch (retryContext.PreviousRetryCount)
        {
            case 0:
                return TimeSpan.FromMilliseconds(100);
            // Retries 1 to 5 wait 2^n seconds: 2, 4, 8, 16, 32.
            case < 6:
                return TimeSpan.FromSeconds(Math.Pow(2,retryContext.PreviousRetryCount));
            case <10:
                return TimeSpan.FromSeconds(30);
            default:
                // From the tenth retry on, null stops reconnecting.
                return null;
        }
    }
}
