/*
 * Keeps eye tracking mouse emulation settings in fields and writes each change through to a
 * UserSettings store. Factory lazily creates one shared instance, and its constructor reads every
 * setting once, passing the matching DEFAULT_ constant to each read. Getters return only the
 * cached fields, so later writes made directly to the store are not seen. Most setters update the
 * cache, persist the value and then raise SettingsChanged so listeners can reapply the settings.
 */
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input;

/// <summary>
/// Manages user settings related to eye tracking mouse emulation.
/// </summary>
[RubiconObjectProxyable]
public class EyeTrackingSettings {
	private static readonly object _InstanceLock = new object();
	/// <summary>
	/// The shared instance, written once under _InstanceLock and then returned by every Factory
	/// call.
	/// </summary>
	private static EyeTrackingSettings _Instance = null;
	private PelteMex.LWData.UserSettings _settings;

	#region setting constants
	private const string SETTING_ACTIVATIONMETHOD = "EyeGazeActivationMethod";
	private const EyeTrackingActivationMethod DEFAULT_ACTIVATIONMETHOD = EyeTrackingActivationMethod.Dwell;

	private const string SETTING_DWELLTIME = "EyeGazeDwellTime";
	private const int DEFAULT_DWELLTIME = 1000;		// dwell time in milliseconds before we press a button

    private const string SETTING_SWITCHWAITTIME = "EyeGazeSwitchWaitTime";
    private const int DEFAULT_SWITCHWAITTIME = 100; // dwell time in milliseconds before triggering the first switch activation (used only when activation method = switch)
    
    private const string SETTING_FEEDBACKTYPE = "EyeGazeFeedbackType";
	private const EyeTrackingFeedbackType DEFAULT_FEEDBACKTYPE = EyeTrackingFeedbackType.Clock;

	private const string SETTING_FEEDBACKDOTSIZE = "EyeGazeFeedbackDotSize";
	private const EyeTrackingFeedbackDotSize DEFAULT_FEEDBACKDOTSIZE = EyeTrackingFeedbackDotSize.Medium;
	
	private const string SETTING_FEEDBACKCOLOR = "EyeGazeFeedbackColor";
	private const string DEFAULT_FEEDBACKCOLOR = "#FF0000";

	private const string SETTING_SWITCHKEY = "EyeGazeSwitch1Key";
	private const string DEFAULT_SWITCHKEY = "37";
	#endregion

	#region internal state
	private EyeTrackingFeedbackType _local_FeedbackType;

	/// <summary>
	/// Double-checked lazy creation: the outer test skips the lock once the instance exists, and
	/// the inner test stops two racing threads from both constructing one. The settings argument
	/// matters only on the first call; later calls ignore it and return the existing instance. When
	/// it is null, the constructor uses LWDataManager.Settings.
	/// </summary>
	public static EyeTrackingSettings Factory(UserSettings settings = null)
	{
		if (_Instance == null)
		{
			lock (_InstanceLock)
			{
				if (_Instance == null)
				{
					_Instance = new EyeTrackingSettings(settings);
				}
			}
		}

		return _Instance;
	}

	/// <summary>
	/// The constructor overwrites these initial values by reading every setting from the store.
	/// </summary>
	private EyeTrackingActivationMethod _local_ActivationMethod = EyeTrackingActivationMethod.Dwell;
	private int _local_DwellTime = DEFAULT_DWELLTIME;
	private int _local_SwitchTime = DEFAULT_SWITCHWAITTIME;																							
	private EyeTrackingFeedbackDotSize _local_Dotsize = EyeTrackingFeedbackDotSize.Medium;
	private string _local_FeedbackColor = "#FF0000";
	private string _local_SwitchKey = "37";
	#endregion

	private EyeTrackingSettings(UserSettings settings)
	{
		_settings = settings ?? LWDataManager.Settings;

		_local_ActivationMethod = _settings.GetEnum(SETTING_ACTIVATIONMETHOD, DEFAULT_ACTIVATIONMETHOD);
		_local_Dotsize = _settings.GetEnum(SETTING_FEEDBACKDOTSIZE, DEFAULT_FEEDBACKDOTSIZE);
		_local_DwellTime = _settings.GetInteger(SETTING_DWELLTIME, DEFAULT_DWELLTIME);
		_local_FeedbackColor = _settings.GetString(SETTING_FEEDBACKCOLOR, DEFAULT_FEEDBACKCOLOR);
		_local_FeedbackType = _settings.GetEnum(SETTING_FEEDBACKTYPE, DEFAULT_FEEDBACKTYPE);
        _local_SwitchTime = _settings.GetInteger(SETTING_SWITCHWAITTIME, DEFAULT_SWITCHWAITTIME);
        _local_SwitchKey = _settings.GetString(SETTING_SWITCHKEY, DEFAULT_SWITCHKEY);
	}

	~EyeTrackingSettings() 
	{
	}

	public event EyeTrackingSettingsChangedHandler SettingsChanged;

	/// <summary>
	/// Invokes SettingsChanged synchronously on the caller's thread, passing this instance; with no
	/// subscribers the null check makes it a no-op.
	/// </summary>
	public void RaiseSettingsChangeEvent()
	{
		if (SettingsChanged != null)
			SettingsChanged(this);
	}

	public EyeTrackingActivationMethod GetActivationMethod()
	{
		return _local_ActivationMethod;
	}

	/// <summary>
	/// The cache is updated before the value is persisted and listeners are notified, so handlers
	/// that call the getters already see the new value.
	/// </summary>
	public void SetActivationMethod(EyeTrackingActivationMethod method)
	{
		_local_ActivationMethod = method;
		_settings.SetEnum(SETTING_ACTIVATIONMETHOD, method);
		RaiseSettingsChangeEvent();
	}

	public int GetDwellTime()
	{
		return _local_DwellTime;
	}

	public void SetDwellTime(int dwellTimeMilliseconds)
	{
		_local_DwellTime = dwellTimeMilliseconds;
		_settings.SetInteger(SETTING_DWELLTIME, dwellTimeMilliseconds);
		RaiseSettingsChangeEvent();
	}

    public int GetSwitchWaitTime()
    {
        return _local_SwitchTime;
    }

    public void SetSwitchWaitTime(int waitTimeMilliseconds)
    {
        _local_SwitchTime = waitTimeMilliseconds;
        _settings.SetInteger(SETTING_SWITCHWAITTIME, waitTimeMilliseconds);
        RaiseSettingsChangeEvent();
    }

	public string GetSwitchKey()
	{
		return _local_SwitchKey;
	}

	/// <summary>
	/// Updates the cache and the store only; no SettingsChanged event is raised for this setting.
	/// </summary>
	public void SetSwitchKey(string key)
	{
		_local_SwitchKey = key;
		_settings.SetString(SETTING_SWITCHKEY, key);
	}

	public EyeTrackingFeedbackType GetFeedbackType()
	{
		return _local_FeedbackType;
	}

	public void SetFeedbackType(EyeTrackingFeedbackType feedbackType)
	{
		_local_FeedbackType = feedbackType;
		_settings.SetEnum(SETTING_FEEDBACKTYPE, feedbackType);
		RaiseSettingsChangeEvent();
	}

	/// <summary>
	/// Maps two settings to a pending-selection style. The feedback type picks the style, and the
	/// dot size refines it only for ShrinkingDot; for example, ShrinkingDot with Large gives
	/// LargeDot. An unrecognized type maps to Clock and an unrecognized size to MediumDot.
	/// </summary>
	public PendingSelectionStyle GetFeedbackStyle()
	{
		switch (GetFeedbackType())
		{
			case EyeTrackingFeedbackType.Invisible: return PendingSelectionStyle.Invisible;
			case EyeTrackingFeedbackType.Clock: return PendingSelectionStyle.Clock;
			case EyeTrackingFeedbackType.ShrinkingDot:
				switch (GetFeedbackDotSize())
				{
					case EyeTrackingFeedbackDotSize.Small: return PendingSelectionStyle.SmallDot;
					case EyeTrackingFeedbackDotSize.Large: return PendingSelectionStyle.LargeDot;
					case EyeTrackingFeedbackDotSize.Medium:
					default: return PendingSelectionStyle.MediumDot;
				}
			default: return PendingSelectionStyle.Clock;
		}
	}

	public EyeTrackingFeedbackDotSize GetFeedbackDotSize()
	{
		return _local_Dotsize;
	}

	public void SetFeedbackDotSize(EyeTrackingFeedbackDotSize dotSize)
	{
		_local_Dotsize = dotSize;
		_settings.SetEnum(SETTING_FEEDBACKDOTSIZE, dotSize);
		RaiseSettingsChangeEvent();
	}

	public string GetFeedbackColor()
	{
		return _local_FeedbackColor;
	}

	public void SetFeedbackColor(string color)
	{
		_local_FeedbackColor = color;
		_settings.SetString(SETTING_FEEDBACKCOLOR, color);
		RaiseSettingsChangeEvent();
	} 

}
