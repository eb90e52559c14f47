/*
 * Reads and writes named string settings through a JavaScript "settingsService" callback. An
 * Action field chooses between "TryGetSetting" and "SetSetting". Both calls block until the reply,
 * and both do nothing when JsCallbackContext is not yet initialized.
 */
using PelteMex.Rubicon.Settings;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.Mobile.Services;

public class SettingsService : ISettingsService
{
    private readonly ILogger<SettingsService> _logger;

    public SettingsService(ILogger<SettingsService> logger)
    {
        _logger = logger;
        logger.LogDebug("SettingsService created with logger.");
    }

    private class UserSettingsServiceCallArgs
    {
        public string Action { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    private class TryGetSettingResult
    {
        public bool HasSetting { get; set; }
        public string Value { get; set; }
    }

    public bool TryGetSetting(string name, out string value)
    {
        // Before initialization the lookup reports no setting and a null value.
        if (!JsCallbackContext.Initialized)
        {
            value = null;
            return false;
        }

        // Installs a plain SynchronizationContext on the calling thread before blocking on the
        // reply, and restores the previous one after the call.
        var previousContext = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        TryGetSettingResult result;
        try
        {
            var jsArgs = new UserSettingsServiceCallArgs { Action = "TryGetSetting", Name = name };
            // GetAwaiter().GetResult() rethrows a callback failure unwrapped, and the finally
            // block still restores the previous context.
            result = JsCallbackContext.RunCallback<TryGetSettingResult>("settingsService", jsArgs).GetAwaiter().GetResult();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previousContext);
        }
        // A null reply counts as a missing setting with a null value.
        value = result?.Value;
        return result?.HasSetting ?? false;
    }

    public void SetSetting(string name, string value)
    {
        if (!JsCallbackContext.Initialized)
        {
            // Writes made before initialization are dropped without notice.
            return;
        }

        var jsArgs = new UserSettingsServiceCallArgs { Action = "SetSetting", Name = name, Value = value };
        // Blocks until the callback finishes, and its reply is ignored.
        JsCallbackContext.RunCallback<object>("settingsService", jsArgs).Wait();
    }
}
