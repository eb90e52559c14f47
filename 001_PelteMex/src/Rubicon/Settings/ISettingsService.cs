/*
 * Reads named string settings through a Try-style bool result and writes them by name.
 */
namespace PelteMex.Rubicon.Settings;

public interface ISettingsService
{
    bool TryGetSetting(string name, out string value);

    void SetSetting(string name, string value);
}
