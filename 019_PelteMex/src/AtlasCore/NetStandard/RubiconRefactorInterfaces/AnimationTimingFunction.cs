/*
 * Animation easing choices; None comes first and is therefore the default value.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;

public enum AnimationTimingFunction
{
	None,
	Linear,
	EaseIn,
	EaseOut,
	EaseInOut
}
