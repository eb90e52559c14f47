using System;
using System.Diagnostics;
using System.IO;
using PelteMex.LWData;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.AtlasCore.NetStandard.Platform;

/// <summary>
/// Platform details of the machine the app runs on. Switch hotkeys are the keys the user set for
/// switch 1 and 2 (Left and Right arrow unless set), as switch interfaces send plain key presses.
/// </summary>
public class BRITEZAPlatformIntegrationService : ITDXPlatformIntegrationService
{
	public DeviceType CurrentDeviceType => CurrentOS switch
	{
		RuntimeOS.Windows => DeviceType.GenericWindows,
		RuntimeOS.OSX => DeviceType.OSX,
		RuntimeOS.Linux => DeviceType.Linux,
		RuntimeOS.Android => DeviceType.Android,
		RuntimeOS.IOS => DeviceType.IOS,
		_ => DeviceType.Unknown
	};

	public RuntimeOS CurrentOS =>
		OperatingSystem.IsWindows() ? RuntimeOS.Windows
		: OperatingSystem.IsMacOS() ? RuntimeOS.OSX
		: OperatingSystem.IsAndroid() ? RuntimeOS.Android
		: OperatingSystem.IsIOS() ? RuntimeOS.IOS
		: OperatingSystem.IsLinux() ? RuntimeOS.Linux
		: RuntimeOS.Unknown;

	/// <summary>
	/// An application is an executable or document path, or a URI, opened by the shell.
	/// </summary>
	public bool CanOpenApplication(string application)
	{
		if (string.IsNullOrWhiteSpace(application))
			return false;
		return File.Exists(application) || Directory.Exists(application)
			|| Uri.TryCreate(application, UriKind.Absolute, out var uri) && !uri.IsFile;
	}

	public void OpenApplication(string application)
	{
		if (!CanOpenApplication(application))
			throw new InvalidOperationException($"'{application}' cannot be opened on this platform.");
		using var _ = Process.Start(new ProcessStartInfo(application) { UseShellExecute = true });
	}

	public Keys Switch1Hotkey => (Keys)LWDataManager.Settings.GetInteger("Switch1Key", (int)Keys.Left);

	public Keys Switch2Hotkey => (Keys)LWDataManager.Settings.GetInteger("Switch2Key", (int)Keys.Right);

	public string DeviceName => Environment.MachineName;
}
