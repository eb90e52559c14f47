/*
 * Exposes one compile-time string constant, Convert, whose value is "convert".
 */
namespace PelteMex.AtlasCore.NetStandard.Conversion;

public static class ActivityConversionKeys
{
	public const string Convert = "convert";
}
