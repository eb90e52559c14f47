using PelteMex.LWData;
using PelteMex.Rubicon.Rubicon;
using System.Collections.Generic;

namespace PelteMex.Rubicon.Settings;

/// <summary>
/// Exposes a method for raising a settings changed event from scripting. The notifier is intended to be
/// provided to user scripts to allow them to control when changes to settings are considered complete and
/// ready to be propagated.
/// </summary>
[RubiconObjectProxyable]
public class SettingChangeNotifier
{
	/// <summary>
	/// Publishing goes through the provider's message source, so every handler subscribed there,
	/// including SettingsChangeTracker, receives the batch.
	/// </summary>
	private readonly IUserSettingsProvider _provider;
	public SettingChangeNotifier(IUserSettingsProvider provider)
    {
		_provider = provider;
    }

    /// <summary>
    /// Publish the setting changed event to all subscribers.
    /// </summary>
    /// <param name="changes">The changes that have been made.</param>
    public void RaiseSettingsChanged(IDictionary<string, string> changes)
	{
		// Script code decides when a batch of changes is complete; nothing is published until this
		// call is made.
		_provider.SettingChanged.Publish(new UserSettingsChangedMessage(changes));
	}
}
