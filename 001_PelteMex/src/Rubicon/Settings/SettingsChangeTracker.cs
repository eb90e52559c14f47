/*
 * Applies user setting changes to the running app. After StartTrack subscribes this class to the
 * provider's change source, each published message first reloads the settings cache. It then
 * checks which keys the message carries and pushes only those values into the language manager,
 * settings cache, sound manager, input manager and designer. Symbol preference updates run inside
 * one batched update scope, and speech and audio cue keys are prefixed with the current OS.
 */
using PelteMex.AppManager;
using Common.NetStandard;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using Microsoft.Extensions.Logging;
using System;
using Brevity;
using System.Collections.Generic;
using System.Linq;
using PelteMex.AtlasCore.NetStandard.Platform;

namespace PelteMex.Rubicon.Settings
{
	public class SettingsChangeTracker : IWeakMessageHandler<UserSettingsChangedMessage>
	{
		private readonly IAppMngr _appMngr;
		private readonly DesignManager _designManager;
		private readonly IUserSettingsProvider _settingsProvider;
		private readonly ILogger _logger;
		private readonly InputManager _inputManager;

		/// <summary>
		/// A change to any one of these keys triggers a single reload of the input manager's
		/// settings, separate from any input method switch.
		/// </summary>
		private string[] ScanningSettings = new[]
		{
			"HighlightColor",
			"HighlightStyle",
			"ScanningHighlightColor",
			"ScanningHighlightStyle",
			"MousePauseHighlightColor",
			"MousePauseHighlightStyle",
			"TouchExitHighlightColor",
			"TouchExitHighlightStyle",
			"TouchEnterHighlightColor",
			"TouchEnterHighlightStyle",
			"TouchEnterHoldTime",
			"TouchEnterReleaseTime",
			"TouchExitHoldTime",
			"ScanningZoom",
			"ScanningUpALevel",
			"ScanningPattern",
			"ScanningNumPasses",
			"ScanningSpeedMSec",
			"MousePauseSelectType",
			"MousePauseHoldTime",
			"ScanType",
			"ScanningMenuLayout",
			"ScanningEnableBack",
			"ScanningEnableReset",
			"ScanningResetFirst",
			"ScanningPostPassAction",
			"ScanMsgWnd",
			"ScanButtonNoAction",
			"ScanButtonNoLabel",
			"ScanningDelayMSec",
			"ScanAfterSel",
			"ScanAfterPage",
			"ScanAfterSpeak",
			"ScanFromLast",
			"Switch1Key",
			"Switch2Key"
		};

		public SettingsChangeTracker(
			IAppMngr appMngr,
			DesignManager designManager,
			IUserSettingsProvider settingsProvider,
			ILogger logger)
		{
			_appMngr = appMngr;
			_designManager = designManager;
			_settingsProvider = settingsProvider;
			_logger = logger;

			// Taken from the factory once, at construction; every later input update goes to this
			// instance.
			_inputManager = InputManagerFactory.Instance();
		}

		/// <summary>
		/// Handle receives messages only after this call and until StopTracking.
		/// </summary>
		public void StartTrack()
		{
			_settingsProvider.SettingChanged.Subscribe(this);
		}
		public void StopTracking()
		{
			_settingsProvider.SettingChanged.Unsubscribe(this);
		}

		void IWeakMessageHandler<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
		{
			// Always reload the settings cache - this ensures other areas using the cache are instantly reflecting the new settings.
			_appMngr.SettingsCache.LoadSettings();

			ChangedUserSettings changes = message.Changes;
			if (changes.ContainsAnyKey("SearchLanguage", "Line1Language", "Line2Language"))
				UpdateSearchLanguages(changes);

			// The symbol setters run inside one batch scope, which is disposed when the using
			// block ends, even if a setter throws.
			using (BatchedUpdate batchedUpdate = LWDataManager.LanguageManager.BatchSymbolPreferenceUpdates())
			{
				// Each symbol key is applied only when the message contains it; absent keys leave
				// the current value unchanged.
				if (changes.TryGetString("SymbolOrderFamilies", string.Empty, out string symbolOrderFamilies))
					LWDataManager.LanguageManager.SetSymbolOrderFamilies(symbolOrderFamilies);

				if (changes.TryGetString("SymbolLibrarySettings", string.Empty, out string symbolLibrarySetting))
					LWDataManager.LanguageManager.SetSymbolLibraryList(symbolLibrarySetting);

				if (changes.TryGetString("SymbolOrderForm", string.Empty, out string symbolOrderForm))
					LWDataManager.LanguageManager.SetSymbolOrderForm(symbolOrderForm);

				if (changes.TryGetString("SymbolOrderGender", string.Empty, out string symbolOrderGender))
					LWDataManager.LanguageManager.SetSymbolOrderGender(symbolOrderGender);

				if (changes.TryGetString("SymbolOrderSkin", string.Empty, out string symbolOrderSkin))
					LWDataManager.LanguageManager.SetSymbolOrderSkin(symbolOrderSkin);

				if (changes.TryGetString("SymbolOrderAge", string.Empty, out string symbolOrderAge))
					LWDataManager.LanguageManager.SetSymbolOrderAge(symbolOrderAge);

				// Unlike the other symbol keys, a maturity filter change is followed by an
				// explicit UpdateSymbolPreferences call inside the batch.
				MaturityFilter symbolMaturityFilter = MaturityFilter.NotSet;
				if (changes.TryGetEnum("SymbolMaturityFilter", MaturityFilter.NotSet, out symbolMaturityFilter))
				{
					LWDataManager.LanguageManager.MaturityFilter = symbolMaturityFilter;
					LWDataManager.LanguageManager.UpdateSymbolPreferences();
				}
			}

			if (changes.TryGetBoolean("SymbolUseMono", false, out bool symbolUseMono))
				LWDataManager.LanguageManager.UseMonoFlag = symbolUseMono;

			if (changes.TryGetBoolean("SpeakAudioCue", false, out bool speakAudioCue))
				_appMngr.SettingsCache.SpeakAudioCue = speakAudioCue;

			if (changes.TryGetBoolean("MsgWndThickCursor", false, out bool msgWndThickCursor))
				_appMngr.SettingsCache.MsgWndThickCursor = msgWndThickCursor;

			// Audio cue and speech keys are looked up with the current OS as prefix. If CurrentOS
			// renders as X, the key read is XAudioCueVolume, so a value stored for another OS is
			// not applied.
			if (changes.TryGetInteger(GetOSSettingKey("AudioCueVolume"), 100, out int audioCueVolume))
				_appMngr.SoundManager.AudioCueVolume = audioCueVolume;

			if (changes.TryGetInteger(GetOSSettingKey("AudioCueRate"), 0, out int audioCueRate))
				_appMngr.SoundManager.AudioCueRate = audioCueRate;

			if (changes.TryGetString(GetOSSettingKey("AudioCueVoice"), null, out string audioCueVoice))
				_appMngr.SoundManager.AudioCueVoice = audioCueVoice;

			if (changes.TryGetInteger(GetOSSettingKey("SpeechRate"), 0, out int speechRate))
				_appMngr.SoundManager.TTSRate = speechRate;

			if (changes.TryGetString(GetOSSettingKey("SpeechVoice"), null, out string speechVoice))
				_appMngr.SoundManager.TTSVoice = speechVoice;

			if (changes.TryGetInteger(GetOSSettingKey("SpeechVolume"), 100, out int speechVolume))
				_appMngr.SoundManager.TTSVolume = speechVolume;

			// Parsed through TryParseEnum, so an unrecognized name stores Cursor instead of
			// failing.
			if (changes.TryGetString("TextHighlightType", TTSHighlightType.Cursor.ToString(), out string textHighlighgtType))
				_appMngr.SettingsCache.TextHighlightType = TryParseEnum(textHighlighgtType, TTSHighlightType.Cursor);

			if (changes.TryGetString("TextHighlightStyle1", TTSRangeHighlightType.Normal.ToString(), out string highlightStyle1))
				_appMngr.SettingsCache.TextHighlightStyle1 = TryParseEnum(highlightStyle1, TTSRangeHighlightType.Normal);

			// If the converter returns null for the color string, the color falls back to Red; the
			// second color falls back to White.
			if (changes.TryGetString("TextHighlightColor1", "#FFE50000", out string highlightColor1))
				_appMngr.SettingsCache.TextHighlightColor1 = ColorConverter.FromColorString(highlightColor1) ?? System.Drawing.Color.Red;

			if (changes.TryGetString("TextHighlightStyle2", TTSRangeHighlightType.HighContrast.ToString(), out string highlightStyle2))
				_appMngr.SettingsCache.TextHighlightStyle2 = TryParseEnum(highlightStyle2, TTSRangeHighlightType.HighContrast);

			if (changes.TryGetString("TextHighlightColor2", "#FF000000", out string highlightColor2))
				_appMngr.SettingsCache.TextHighlightColor2 = ColorConverter.FromColorString(highlightColor2) ?? System.Drawing.Color.White;

			// A name that does not parse becomes InputMethodType.Null. The value is stored in the
			// cache before the virtual window and the current window are switched.
			if (changes.TryGetString("InputMethod", null, out string inputMethod))
			{
				if (!Enum.TryParse<InputMethodType>(inputMethod, out InputMethodType newInputMethod))
					newInputMethod = InputMethodType.Null;

				_appMngr.SettingsCache.InputMethodType = newInputMethod;
				TryUpdateInputMethod(newInputMethod);
			}

			// There are several settings that influence the input method.
			if (changes.ContainsAnyKey(ScanningSettings))
				ReloadInputMethodSettings();

			// All of these are settings that affect behavior in the designer.
			if (changes.ContainsAnyKey(
				"GridVisible",
				"GridSpacing",
				"SnapToGrid",
				"SpraySpacing",
				"ShowRulers",
				"DisplayUnits"))
			{
				// Designer preferences are reloaded first and open windows are invalidated
				// afterwards, so the windows pick up the new grid, ruler and unit values.
				_designManager.LoadPrefsFromSettings();
				_designManager.InvalidateOpenWindows();
			}
		}

		/// <summary>
		/// Wraps Enum.TryParse with a fallback. "HighContrast" parses to that member, while an
		/// empty or unknown name returns defaultValue. Numeric strings also parse, so "7" yields
		/// the value 7 even if no member has it.
		/// </summary>
		private static TEnum TryParseEnum<TEnum>(string settingsValue, TEnum defaultValue)
			where TEnum : struct
		{
			if (!Enum.TryParse<TEnum>(settingsValue, out TEnum value))
				return defaultValue;

			return value;
		}

		private void UpdateSearchLanguages(ChangedUserSettings changes)
		{
			Language GetLanguage(string isoLanguageName)
			{
				return LWDataManager.LanguageManager.CultureBoss.GetLanguageFromISOLanguageName(isoLanguageName, true);
			}

			try
			{
				string line1Setting = LWDataManager.Settings.GetString("Line1Language");
				string line2Setting = LWDataManager.Settings.GetString("Line2Language");
				string searchSetting = LWDataManager.Settings.GetString("SearchLanguage");

				_logger.LogDebug("Language 1 Setting: {Line1Language}.", line1Setting);
				_logger.LogDebug("Language 2 Setting: {Line2Language}.", line2Setting);
				_logger.LogDebug("Search Language Setting: {SearchLanguage}.", searchSetting);

				Language? line1 = GetLanguage(line1Setting);
				Language? line2 = GetLanguage(line2Setting);
				Language? search = GetLanguage(searchSetting);

				// Get language from event if present
				if (changes.TryGetString("Line1Language", "en-US", out string? changedLine1Setting))
					line1 = GetLanguage(changedLine1Setting);

				if (changes.TryGetString("Line2Language", "en-US", out string? changedLine2Setting))
					line2 = GetLanguage(changedLine2Setting);

				if (changes.TryGetString("SearchLanguage", "en-US", out string? changedSearchSetting))
					search = GetLanguage(changedSearchSetting);

				if (line1 == null && line2 != null)
				{
					line1 = line2;
					line2 = null;
				}

				// Without a search language, fall back to line 1, or to the current language when line 1 is not set either.
				if (search == null)
				{
					if (line1 == null)
						search = LWDataManager.LanguageManager.CultureBoss.CurrentLanguage;
					else
						search = line1;
				}
				// All three values are assigned and UpdateLanguage runs once, and only when at
				// least one of them differs from the current culture values.
				if (line1 != LWDataManager.LanguageManager.CultureBoss.Line1Language ||
					line2 != LWDataManager.LanguageManager.CultureBoss.Line2Language ||
					search != LWDataManager.LanguageManager.CultureBoss.SearchLanguage)
				{
					LWDataManager.LanguageManager.CultureBoss.SearchLanguage = search;
					LWDataManager.LanguageManager.CultureBoss.Line1Language = line1;
					LWDataManager.LanguageManager.CultureBoss.Line2Language = line2;
					LWDataManager.LanguageManager.UpdateLanguage();
				}
			}
			catch (Exception ex)
			{
				// The error is logged and not rethrown, so a bad language value does not stop
				// Handle from applying the remaining settings.
				_logger.LogError(ex, "Error setting search language.");
			}
		}

		/// <summary>
		/// Always sets the virtual window input method; the current main window is changed only
		/// when it exists and is in Use mode.
		/// </summary>
		private void TryUpdateInputMethod(InputMethodType newInputMethod)
		{
			_inputManager.SetVirtualWindowInputMethod(newInputMethod);

			// Update any open main windows, provided they're in app mode.
			IMainWindowHost? currentWindow = _appMngr.AppUI.CurrentWindow;
			if (currentWindow == null || currentWindow.Mode != ApplicationMode.Use)
				return;

			// A different type is assigned directly. If the type is unchanged, the window reloads
			// and resets its input method instead, so changed input settings still take effect.
			if (currentWindow.InputType != newInputMethod)
				currentWindow.InputType = newInputMethod;
			else
			{
				currentWindow.ReloadInputMethod();
				currentWindow.ResetInputMethod();
			}
		}

		private void ReloadInputMethodSettings()
		{
			_inputManager.ReloadSettings();
		}

		/// <summary>
		/// True when at least one of the keys is present in changes; an empty keys list gives
		/// false.
		/// </summary>
		private static bool ContainsAnyKey(IDictionary<string, string?> changes, params string[] keys)
			=> keys.Any(changes.ContainsKey);

		/// <summary>
		/// Prefixes the key with the current OS from platform integration, for example "SpeechRate"
		/// becomes the OS name followed by SpeechRate.
		/// </summary>
		private string GetOSSettingKey(string settingKey)
		{
			return $"{BRITEZAPlatformIntegration.Service.CurrentOS}{settingKey}";
		}
	}
}
