
namespace PelteMex.LWData
{
	/// <summary>Provides access to the current user's settings.</summary>
	/// <remarks>The dependency on settings should be isolated to this type of class if possible.
	/// For example, if you need to know what host project we are, don't call from XXX
	/// since the static IPropertyBagProvider.Instance will always return null at run time. Pass 
	/// a class to XXX with the needed user setting.</remarks>
	public interface IUserSettingsProvider
	{
		/// <summary>
		/// Returns false when no setting of that name exists, and value should then be ignored.
		/// </summary>
		bool TryGetSetting(string name, out string value);
		void SetSetting(string name, string value);
		/// <summary>
		/// The source holds subscribers weakly, so a handler may stop receiving messages once its
		/// owner is collected.
		/// </summary>
		WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; }
	}
}
