/*
 * Hands each performance event, given as XML text, to a JavaScript "perfEventService" callback and
 * waits for it to finish. Each call gets a fresh GUID string as its Id.
 */
using PelteMex.AppManager;
using Microsoft.Extensions.Logging;
using System;

namespace PelteMex.Rubicon.Mobile.Services;

public class PerfEventService : IPerfEventHandler
{
    public PerfEventService(ILogger<PerfEventService> logger)
    {
        logger.LogDebug("PerfEventService created.");
    }

    private sealed class PerfEventArgs
    {
        public required string EventXml { get; set; }
        public required string Id { get; set; }
    }

    public override void HandleEvent(string eventXml)
    {
        var jsArgs = new PerfEventArgs { EventXml = eventXml, Id = Guid.NewGuid().ToString() };
        JsCallbackContext.RunCallback<object>("perfEventService", jsArgs).Wait();
    }
}
