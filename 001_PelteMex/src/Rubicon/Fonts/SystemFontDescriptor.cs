namespace PelteMex.Rubicon.Fonts;

/// <summary>Describes one installed font face: its family, its style within the family, and the
/// file it comes from.</summary>
public class SystemFontDescriptor
{
	public string FamilyName { get; set; } = string.Empty;

	public string StyleName { get; set; } = string.Empty;

	public string? FilePath { get; set; }
}
