/*
 * Binds persisted user settings to this object's public properties through reflection. AddSettings
 * builds a table giving each setting's stored name, its member name, its default value and which
 * store it uses. The constructor builds the table and then loads from it. LoadSettings reads each
 * stored value and assigns it to the member, and SaveSettings writes the members back. Int, bool
 * and string values use the typed store calls; every other type goes through TextConverter as
 * text. Three property setters notify the owner's AppUI, so loading also fires those UI updates.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Reflection;
using PelteMex.Atom;
using PelteMex.Core;
using Microsoft.Extensions.Logging;

namespace PelteMex.AppManager
{
	internal class CachedSetting
	{
		/// <summary>
		/// Key under which the value is kept in the settings store.
		/// </summary>
		public string SettingName;
		/// <summary>
		/// Name of the public instance member on SettingsCache that reflection reads and writes.
		/// </summary>
		public string MemberName;
		/// <summary>
		/// Both the fallback value and the selector of the conversion path, through its runtime
		/// type; for example, an int default picks GetInteger and SetInteger.
		/// </summary>
		public object DefaultValue;
		/// <summary>
		/// True reads and writes LWDataManager.DesignSettings; false uses LWDataManager.Settings.
		/// </summary>
		public bool DesignSetting;

		public CachedSetting(string settingName, object defaultValue)
			: this(settingName, null, defaultValue, false)
		{
		}

		public CachedSetting(string settingName, string memberName, object defaultValue, bool designSetting)
		{
			SettingName = settingName;
			// With no member name given, the property must have the same name as the stored
			// setting.
			MemberName = memberName ?? settingName;
			DefaultValue = defaultValue;
			DesignSetting = designSetting;
		}
	}

	public class SettingsCache : ISettingsCache
	{
		IAppMngr _owner;
		Type _thisType;
		List<CachedSetting> _cachedSettings;

		public SettingsCache(IAppMngr owner)
		{
			// _owner has to be set before LoadSettings runs, because the UnitType,
			// ShowPageTabControl and ShowRulers setters call _owner.AppUI. The table must also
			// exist before loading.
			_owner = owner;
			_thisType = GetType();
			AddSettings();

			LoadSettings();
		}

		public void LoadSettings()
		{
			foreach (CachedSetting setting in _cachedSettings)
			{
				// Each setting is loaded inside its own try, so one bad entry is logged and the
				// rest still load.
				try
				{
					LWData.UserSettings settings = (setting.DesignSetting) ? LWData.LWDataManager.DesignSettings : LWData.LWDataManager.Settings;

					// A null default gives a null type, which matches none of the typed branches
					// and goes to the TextConverter path.
					Type defaultType = (setting.DefaultValue != null) ? setting.DefaultValue.GetType() : null;

					// Only public instance members are searched, so the private backing fields
					// such as _unitType are never matched directly.
					MemberInfo[] members = _thisType.GetMember(setting.MemberName, BindingFlags.Instance | BindingFlags.Public);
					if (members != null)
					{

						// Only the first member found is used, and only fields and properties are
						// handled; any other kind of member is skipped silently.
						switch (members[0].MemberType)
						{
							case MemberTypes.Field:
								FieldInfo field = members[0] as FieldInfo;
								if (field != null)
								{
									// The typed call is used only when the member's type and the
									// default's type agree; for example, FreeformDropGridSize is
									// an int with default 100, so it reads through GetInteger.
									if (field.FieldType == typeof(int) && defaultType == typeof(int))
									{
										field.SetValue(this, settings.GetInteger(setting.SettingName, (int)setting.DefaultValue));
									}
									else if (field.FieldType == typeof(bool) && defaultType == typeof(bool))
									{
										field.SetValue(this, settings.GetBoolean(setting.SettingName, (bool)setting.DefaultValue));
									}
									else if (field.FieldType == typeof(string) && defaultType == typeof(string))
									{
										field.SetValue(this, settings.GetString(setting.SettingName, (string)setting.DefaultValue));
									}
									else
									{
										// Types such as UnitType, Color or AppUIMode are stored as
										// text. An empty stored string is passed as null, together
										// with the default and its type.
										string sValue = settings.GetString(setting.SettingName, string.Empty);
										try
										{
											field.SetValue(this, TextConverter.Parse((sValue != string.Empty) ? sValue : null, defaultType, setting.DefaultValue));
										}
										catch
										{
											// If TextConverter throws, the member falls back to
											// the table's default value.
											field.SetValue(this, setting.DefaultValue);
										}
									}
								}
								break;
							case MemberTypes.Property:
								PropertyInfo property = members[0] as PropertyInfo;
								if (property != null)
								{
									if (property.PropertyType == typeof(int) && defaultType == typeof(int))
									{
										property.SetValue(this, settings.GetInteger(setting.SettingName, (int)setting.DefaultValue), null);
									}
									else if (property.PropertyType == typeof(bool) && defaultType == typeof(bool))
									{
										property.SetValue(this, settings.GetBoolean(setting.SettingName, (bool)setting.DefaultValue), null);
									}
									else if (property.PropertyType == typeof(string) && defaultType == typeof(string))
									{
										property.SetValue(this, settings.GetString(setting.SettingName, (string)setting.DefaultValue), null);
									}
									else
									{
										var sValue = settings.GetString(setting.SettingName, string.Empty);
										// As in the field branch, an empty stored string is passed
										// as null and unparsable text leaves the default value.
										try
										{
											property.SetValue(this, TextConverter.Parse((sValue != string.Empty) ? sValue : null, defaultType, setting.DefaultValue), null);
										}
										catch
										{
											property.SetValue(this, setting.DefaultValue, null);
										}
									}
								}
								break;
						}
					}
				}
				catch (Exception ex)
				{
					// With no logger on the owner, the failure is dropped and loading goes on to
					// the next setting.
					_owner.Logger?.LogError(ex, "Error loading settings.");
				}
			}
		}

		public void SaveSettings()
		{
			// Unlike loading, saving has no try, so an exception stops the remaining settings from
			// being written and reaches the caller.
			foreach (CachedSetting setting in _cachedSettings)
			{
				LWData.UserSettings settings = (setting.DesignSetting) ? LWData.LWDataManager.DesignSettings : LWData.LWDataManager.Settings;

				Type defaultType = (setting.DefaultValue != null) ? setting.DefaultValue.GetType() : null;

				MemberInfo[] members = _thisType.GetMember(setting.MemberName, BindingFlags.Instance | BindingFlags.Public);
				if (members != null)
				{
					switch (members[0].MemberType)
					{
						case MemberTypes.Field:
							FieldInfo field = members[0] as FieldInfo;
							if (field != null)
							{
								if (field.FieldType == typeof(int) && defaultType == typeof(int))
								{
									settings.SetInteger(setting.SettingName, (int)field.GetValue(this));
								}
								else if (field.FieldType == typeof(bool) && defaultType == typeof(bool))
								{
									settings.SetBoolean(setting.SettingName, (bool)field.GetValue(this));
								}
								else if (field.FieldType == typeof(string) && defaultType == typeof(string))
								{
									settings.SetString(setting.SettingName, (string)field.GetValue(this));
								}
								else
								{
									object v = field.GetValue(this);
									// Non-primitive values are turned into text with the default's
									// type, the same type LoadSettings parses them back with.
									settings.SetString(setting.SettingName, TextConverter.ToString(v, defaultType));
								}
							}
							break;
						case MemberTypes.Property:
							PropertyInfo property = members[0] as PropertyInfo;
							if (property != null)
							{
								if (property.PropertyType == typeof(int) && defaultType == typeof(int))
								{
									settings.SetInteger(setting.SettingName, (int)property.GetValue(this, null));
								}
								else if (property.PropertyType == typeof(bool) && defaultType == typeof(bool))
								{
									settings.SetBoolean(setting.SettingName, (bool)property.GetValue(this, null));
								}
								else if (property.PropertyType == typeof(string) && defaultType == typeof(string))
								{
									settings.SetString(setting.SettingName, (string)property.GetValue(this, null));
								}
								else
								{
									object v = property.GetValue(this, null);
									settings.SetString(setting.SettingName, TextConverter.ToString(v, defaultType));
								}
							}
							break;
					}
				}
			}
		}

		void AddSettings()
		{
			_cachedSettings         = new List<CachedSetting>();
			// UnitTypeEnum is the one entry kept in the design settings store, and it maps to the
			// UnitType property. Its enum default makes it take the text path.
			_cachedSettings.Add(new CachedSetting("UnitTypeEnum",           "UnitType",           UnitType.Inches, true));
			_cachedSettings.Add(new CachedSetting("ScalePagesToFit",        true));
			_cachedSettings.Add(new CachedSetting("FullScreenRunMode",      true));
			_cachedSettings.Add(new CachedSetting("ShowHoverState",         true));
			_cachedSettings.Add(new CachedSetting("ShowPageTabControl",     true));
			// Several stored names differ from their properties: InputMethod maps to
			// InputMethodType, and the usage and animation flags map to longer property names.
			_cachedSettings.Add(new CachedSetting("InputMethod",            "InputMethodType",    InputMethodType.Null, false));
			_cachedSettings.Add(new CachedSetting("TextHighlightType",      TTSHighlightType.KryptonAndHighlightText));
			_cachedSettings.Add(new CachedSetting("TextHighlightStyle1",    TTSRangeHighlightType.UnderlineGradient));
			_cachedSettings.Add(new CachedSetting("TextHighlightStyle2",    TTSRangeHighlightType.Border));
			_cachedSettings.Add(new CachedSetting("TextHighlightColor1",    Color.FromArgb(229, 0, 0))); // Red
			_cachedSettings.Add(new CachedSetting("TextHighlightColor2",    Color.Black));
			_cachedSettings.Add(new CachedSetting("DisplayUsage",           "DisplayButtonUsage", false, false));
			_cachedSettings.Add(new CachedSetting("RecordUsage",            "RecordButtonUsage",  false, false));
			_cachedSettings.Add(new CachedSetting("DoAnimation",            "DoSymbolAnimation",  false, false));
			_cachedSettings.Add(new CachedSetting("ShowRulers",             true));
			_cachedSettings.Add(new CachedSetting("DefaultRunMode",         AppUIMode.RunWindowed));
			_cachedSettings.Add(new CachedSetting("SpeakAudioCue",          false));
			_cachedSettings.Add(new CachedSetting("MsgWndThickCursor",      false));
			_cachedSettings.Add(new CachedSetting("FreeformDropGridSize",   100));
			// The default is a string, so this setting reads and writes through GetString and
			// SetString.
			_cachedSettings.Add(new CachedSetting("PageOrientationDefault", "Landscape"));
			_cachedSettings.Add(new CachedSetting("StripSpeechStyles",      false));
			_cachedSettings.Add(new CachedSetting("MsgWndUseSymbols",       false));
			_cachedSettings.Add(new CachedSetting("MsgWndAutocapitalize",   true));
			_cachedSettings.Add(new CachedSetting("MsgWndAutospace",        true));
			_cachedSettings.Add(new CachedSetting("MsgWndClearAfterSpeech", false));
			_cachedSettings.Add(new CachedSetting("MsgWndSpeakOnEntry",     true));
		}

		public UnitType UnitType
		{
			get => _unitType;
			set
			{
				_unitType = value;
				// This setter runs during LoadSettings as well, so the UI is told the loaded unit
				// type.
				_owner.AppUI.OnUnitTypeChanged(_unitType);
			}
		}

		public bool ShowPageTabControl
		{
			get => _showTabPages;
			set
			{
				_showTabPages = value;
				// Every assignment, including the one made while loading, shows or hides the page
				// tabs immediately.
				_owner.AppUI.ShowPageTabs(_showTabPages);
			}
		}

		public bool ShowRulers
		{
			get => _showRulers;
			set
			{
				_showRulers = value;
				_owner.AppUI.ShowRulers(_showRulers);
			}
		}

		public string PageOrientationDefault
		{
			get => _pageOrientationDefault;
			set => _pageOrientationDefault = value;
		}

		/// <summary>
		/// These auto-properties have no side effects; they change only when LoadSettings assigns
		/// them or a caller sets them.
		/// </summary>
		public bool FullScreenRunMode { get; set; }
		public bool ShowHoverState { get; set; }
		public bool ScalePagesToFit { get; set; }
		public InputMethodType InputMethodType { get; set; }
		public TTSHighlightType TextHighlightType { get; set; }
		public TTSRangeHighlightType TextHighlightStyle1 { get; set; }
		public TTSRangeHighlightType TextHighlightStyle2 { get; set; }
		public Color TextHighlightColor1 { get; set; }
		public Color TextHighlightColor2 { get; set; }
		public bool SpeakAudioCue { get; set; }
		public bool DisplayButtonUsage { get; set; }
		public bool RecordButtonUsage { get; set; }
		public bool DoSymbolAnimation { get; set; }
		public bool MsgWndThickCursor { get; set; }
		public AppUIMode DefaultRunMode { get; set; }
		public int FreeformDropGridSize { get; set; }
		public bool StripSpeechStyles { get; set; }
		public bool MsgWndUseSymbols { get; set; }
		public bool MsgWndAutocapitalize { get; set; }
		public bool MsgWndAutospace { get; set; }
		public bool MsgWndClearAfterSpeech { get; set; }
		public bool MsgWndSpeakOnEntry { get; set; }

		UnitType _unitType;
		bool _showTabPages;
		bool _showRulers;
		string _pageOrientationDefault;
	}
}
