/*
 * Thin wrapper over the settings service: reads and writes go straight through to it. It also
 * exposes one message source that others can publish setting changes on and subscribe to.
 * SetSetting does not publish on that source itself.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Settings;

public class UserSettingsProvider: IUserSettingsProvider
{
    public WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; } = new WeakMessageSource<UserSettingsChangedMessage>();

    private readonly ISettingsService _settingsService;

    public UserSettingsProvider(
        ISettingsService settingsService,
        ILogger<UserSettingsProvider> logger
        )
    {
        logger.LogDebug("UserSettingsProvider created.");

        _settingsService = settingsService;
    }

    public bool TryGetSetting(string name, [NotNullWhen(true)] out string? value)
    {
        return _settingsService.TryGetSetting(name, out value);
    }

    public void SetSetting(string name, string value)
    {
        _settingsService.SetSetting(name, value);
    }
}
