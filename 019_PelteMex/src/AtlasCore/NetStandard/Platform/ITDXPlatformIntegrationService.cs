/*
 * Contract that reports the current device type, OS and name and two switch hotkeys, and checks
 * for or opens named applications.
 */
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Platform;
using Keys = PelteMex.AtlasCore.Base.RubiconRefactorInterfaces.Keys;

namespace PelteMex.AtlasCore.NetStandard.Platform;


public interface ITDXPlatformIntegrationService
{
	DeviceType CurrentDeviceType { get; }

	RuntimeOS CurrentOS { get; }

	
	
	void OpenApplication(string application);

	
	bool CanOpenApplication(string application);

	
	Keys Switch1Hotkey { get; }

	
	Keys Switch2Hotkey { get; }

	
	string DeviceName { get; }
}
