/*
 * Exposes a shared culture font service through a static property settable only here.
 */
namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
	public static class CultureFontService
	{
		public static ICultureFontService Instance { get; private set; }
	}
}
