/*
 * Contract that maps a CultureInfo to a default font family name.
 */
using System.Globalization;

namespace PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces
{
	public interface ICultureFontService
	{
		string GetDefaultFontFamilyForCulture(CultureInfo cultureInfo);
	}
}
