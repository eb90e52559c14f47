/*
 * Operating system kinds; Windows is first, so it is the default value.
 */
namespace PelteMex.AtlasCore.NetStandard.Platform
{
	public enum RuntimeOS
	{
		Windows,
		OSX,
		Linux,
		Android,
		IOS,
		Unknown
	}
}
