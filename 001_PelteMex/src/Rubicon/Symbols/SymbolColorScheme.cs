/*
 * Lists the color schemes a symbol can use.
 */
namespace PelteMex.Rubicon.Symbols;

public enum SymbolColorScheme
{
	Color,
	BlackAndWhite,
	BColor
}
