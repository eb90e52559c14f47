using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes;
/// <summary>
/// This class provides a bunch of static helper methods for Theme object
/// </summary>
public static class ThemeFontHelper
{
	/// <summary>
	/// Convert the point size to pixel size
	/// </summary>
	/// <param name="helper">The properties to set up</param>
	/// <returns>The modified ThemeProp</returns>
	public static ThemeProp ConvertThemePropFontToPixels(ThemePropHelper helper)
	{
		// Works on a clone, so the helper's own font size is left as it was.
		return ConvertThemePropFontToPixels((ThemeProp)helper.Clone());
	}

	/// <summary>
	/// Convert the point size to pixel size
	/// </summary>
	/// <param name="props">The theme to set up</param>
	/// <returns>The modified ThemeProp</returns>
	public static ThemeProp ConvertThemePropFontToPixels(ThemeProp props)
	{
		// The cast drops any fraction of the point size before the conversion.
		int fontSize = PointsToPixels((int)props.FontSize);

		// Both values of the ref get the same pixel size.
		props.FontSize = new ThemeIntRef(fontSize, fontSize);
		return props;
	}

	/// <summary>
	/// Convert points to pixels
	/// </summary>
	public static int PointsToPixels(int value)
	{
		// 4/3 is 96/72, pixels per point; 12 pt gives 16.
		return (int)System.Math.Floor(value * 4f / 3f);
	}
}
