using System;
using Common.Base.DataTypes;
using PelteMex.Atom;
namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
	/// <summary>
	/// Maps fonts with missing metadata to fonts with available metadata that are the same/similar.
	/// </summary>
	public static class FontMapHelper
	{
		/// <summary>
		/// Given a font name, get the mapped font name for it, if available.
		/// </summary>
		/// <param name="fontName"></param>
		/// <returns></returns>
		public static string GetFont(string fontName)
		{
			// A null or empty name falls back to Arial. This fallback is not passed through the
			// map, so it differs from a mapped "arial".
			if (string.IsNullOrEmpty(fontName))
			{
				return "Arial";
			}
			else if (FontMap.ContainsKey(fontName.ToLower()))
			{
				// Lookup uses the current-culture lowercase of the name. Keys must stay lowercase
				// to match. Unmapped names pass through unchanged.
				return FontMap[fontName.ToLower()];
			}
			else
			{
				return fontName;
			}
		}

		private static System.Collections.Generic.IReadOnlyDictionary<string, string> FontMap { get; set; } = new System.Collections.Generic.Dictionary<string, string>
		{
			// Sans-serif
			{ "arial", "ArialMT" },
			{ "arial mt", "ArialMT" },
			{ "helvetica", "HelveticaLT" },            // Helvetica clone
			{ "helvetica neue", "HelveticaLT" },       // Same family
			{ "comic sans ms", "ComicSans" },
			{ "comic sans", "ComicSans" },
 
			// Serif
			{ "times new roman", "Tinos-Regular" },    // Metric-compatible clone
			{ "times", "Tinos-Regular" },
			{ "calibri", "Carlito-Regular" },          // Calibri clone
			{ "courier new", "Cousine-Regular" },      // Courier clone
			{ "courier", "Cousine-Regular" },          // Often aliased to Courier New
			{ "georgia", "Lora-Regular" },             // Similar serif
			{ "garamond", "EBGaramond-Regular" },      // Similar serif
			{ "palatino linotype", "Spectral-Regular" }, // Palatino fallback
			{ "palatino", "Spectral-Regular" },        // Palatino fallback
			{ "book antiqua", "Spectral-Regular" },    // Also similar to Palatino
 
			// Sans-serif
			{ "franklin gothic medium", "LibreFranklin-Regular" },
 
			{ "franklin gothic book", "LibreFranklin-Regular" },
			// Fallback Sans-serif
			{ "trebuchet ms", "SourceSans3-Regular" }
		};
	}

	/// <summary>
	/// A font data structure
	/// </summary>
	public class AtomFont : IEquatable<AtomFont>
	{
		/// <summary>
		/// Construct a font
		/// </summary>
		public AtomFont() { }
		/// <summary>
		/// Construct a font from a Font Descriptor Font
		/// </summary>
		/// <param name="fontDescr"></param>
		public AtomFont(FontDescr fontDescr) : this(fontDescr.Name, (float)((decimal)fontDescr.PtSize * 4m / 3m), fontDescr.Style) { }

		/// <summary>
		/// Construct a copy of the font.
		/// </summary>
		/// <param name="font"></param>
		public AtomFont(AtomFont font) : this(font.Family, font.Size, font.Style) { }

		/// <summary>
		/// Construct a font
		/// </summary>
		/// <param name="family"></param>
		/// <param name="size"></param>
		/// <param name="style"></param>
		public AtomFont(string family, float size, AtomFontStyle style)
		{
			// The family is remapped here, so copying a font or converting one back and forth
			// repeats the lookup on an already mapped name.
			this.Family = FontMapHelper.GetFont(family);
			this.Style = style;
#pragma warning disable RS0030 // Do not used banned APIs
			// The size is floored to a whole number, so 13.9 becomes 13. This also makes equality
			// and hashing stable.
			this.Size = (float)Math.Floor(size);
#pragma warning restore RS0030 // Do not used banned APIs
		}

		/// <summary>
		/// The font family.
		/// </summary>
		public string Family { get; set; }

		/// <summary>
		/// The font size
		/// </summary>
		public float Size { get; set; }

		/// <summary>
		/// The font style
		/// </summary>
		/// <see cref="AtomFontStyle"/>
		public AtomFontStyle Style { get; set; }

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return Equals(obj as AtomFont);
		}

		/// <inheritdoc/>
		public bool Equals(AtomFont other)
		{
			// The tolerance only matters for sizes set through the property, since the constructor
			// already floors them.
			return other != null && this.Family == other.Family &&
				Math.Abs(this.Size - other.Size) < .0001f &&
				  this.Style == other.Style;
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			int hashCode = -270970197;
			hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Family);
#pragma warning disable RS1035 // API facade should not contain any analyzer suggestions
			// The hash uses the size times 100, truncated. Sizes within the Equals tolerance can
			// still hash differently if they straddle a hundredth.
			hashCode = hashCode * -1521134295 + ((int)(Size * 100)).GetHashCode();
#pragma warning restore RS1035 // API facade should not contain any analyzer suggestions
			hashCode = hashCode * -1521134295 + Style.GetHashCode();
			return hashCode;
		}

		/// <inheritdoc/>
		public override string ToString()
		{
#pragma warning disable RS1035 // API facade should not contain any analyzer suggestions
			return $"AtomFont: {Family}, {Size}, {Style}";
#pragma warning restore RS1035 // API facade should not contain any analyzer suggestions
		}

		/// <summary>
		/// Convert from an AtomFont to a Font
		/// </summary>
		/// <param name="atomFont"></param>
		public static implicit operator FontDescr(AtomFont atomFont)
		{
			// The size passes unchanged: the fonts converted this way (font properties and font
			// variables) carry the point size they were handed out with.
			return new FontDescr(atomFont.Family, atomFont.Size, atomFont.Style);
		}

		/// <summary>
		/// Convert from a font to an AtomFont
		/// </summary>
		/// <param name="fontDesc"></param>
		public static implicit operator AtomFont(FontDescr fontDesc)
		{
			// The point size converts to pixels at 4/3 each. For example, 12pt gives 16.
			return new AtomFont(fontDesc);
		}
	}
}
