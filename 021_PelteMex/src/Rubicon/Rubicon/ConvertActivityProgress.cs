/*
 * Carries one conversion progress report: a percentage, a message key with its parameters, and an
 * optional status key. The properties are get-only, but the dictionary is the caller's instance
 * and stays mutable.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon;

public class ConvertActivityProgress(
        float percentage,
        string messageKey,
        Dictionary<string, string> messageParams,
        string? statusMessageKey = null)
{
    public float Percentage { get; } = percentage;
    public string MessageKey { get; } = messageKey;
    public Dictionary<string, string> MessageParams { get; } = messageParams;
    public string? StatusMessageKey { get; } = statusMessageKey;
}
