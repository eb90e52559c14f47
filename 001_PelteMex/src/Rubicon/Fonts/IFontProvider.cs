using System.Collections.Generic;

namespace PelteMex.Rubicon.Fonts;

/// <summary>Defines a provider of system fonts info.</summary>
public interface IFontProvider
{
	/// <summary>Returns the installed font info.</summary>
	List<SystemFontDescriptor> LoadSystemFonts();
}
