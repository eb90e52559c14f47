/*
 * Stores no settings: each lookup reports absence with a null value, writes are discarded, and
 * nothing here publishes to SettingChanged.
 */
using PelteMex.LWData;

namespace PelteMex.Rubicon.ActivityConverter.Internal;

/// <summary>
/// Minimal <see cref="IUserSettingsProvider"/> that holds no settings.
/// </summary>
internal sealed class HeadlessUserSettingsProvider : IUserSettingsProvider
{
    public WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; } = new();

    public bool TryGetSetting(string name, out string? value)
    {
        value = null;
        return false;
    }

    public void SetSetting(string name, string value)
    {
    }
}
