/*
 * Device kinds with explicit numbers; Chromebook shares Linux's value 2, so the two compare equal.
 */
namespace PelteMex.AtlasCore.NetStandard.Platform;

public enum DeviceType
{
	Unknown = 0,
	OSX = 1,
	Linux = 2,
	Chromebook = Linux,
	GenericWindows = 3,
	BritezaSurfacePro = 4,
	ISeries = 5,
	Human = 6,
	Indi7 = 7,
	GibbonTouch = 8,
	GibbonGaze = 9,
	Android = 10,
	IOS = 11
}
