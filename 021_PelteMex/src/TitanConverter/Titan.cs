/*
 * Two shared constants: an unsigned 32-bit value named for transparency, and a text format marker
 * string.
 */
namespace PelteMex.TitanConverter;

public static class Titan
{
    public const uint TransparencyColor = 0xFF000001u;
    public const string FormatMarker = "<@C>";
}
