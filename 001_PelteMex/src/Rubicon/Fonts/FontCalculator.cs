using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.Refactor.RubiconRefactorInterfaces;
using SkiaSharp;

namespace PelteMex.Rubicon.Fonts;

/// <summary>
/// Font metrics for layout at 96 pixels per inch: line heights come from the installed face (or
/// the platform's substitute for it).
/// </summary>
public class FontCalculator : IFontCalculator
{
	private const float PixelsPerPoint = 96f / 72f;

	/// <summary>Line height in pixels: ascent, descent and leading of the face at its point size.</summary>
	public float GetHeight(FontDescr fontDescr)
	{
		float pixelSize = fontDescr.PtSize * PixelsPerPoint;
		using var typeface = SKTypeface.FromFamilyName(fontDescr.Name, ToSkStyle(fontDescr.Style)) ?? SKTypeface.Default;
		using var font = new SKFont(typeface, pixelSize);
		var metrics = font.Metrics;
		float height = metrics.Descent - metrics.Ascent + metrics.Leading;
		// A face without metrics still takes the line height that text of this size needs.
		return height > 0 ? height : font.Spacing;
	}

	public FontDescr GetDefaultFont() => new FontDescr("Arial", 10, AtomFontStyle.Regular);

	public float GetPointSize(string familyName, float size, AtomFontStyle fontStyle, AtomGraphicsUnit graphicsUnit) => graphicsUnit switch
	{
		AtomGraphicsUnit.Point => size,
		AtomGraphicsUnit.Inch => size * 72f,
		AtomGraphicsUnit.Document => size * 72f / 300f,
		AtomGraphicsUnit.Millimeter => size * 72f / 25.4f,
		_ => size / PixelsPerPoint,
	};

	private static SKFontStyle ToSkStyle(AtomFontStyle style)
	{
		bool bold = (style & AtomFontStyle.Bold) != 0;
		bool italic = (style & AtomFontStyle.Italic) != 0;
		return new SKFontStyle(bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
			italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
	}
}
