/*
 * TextFormatting holds a font description, a text color and a background color, and turns them
 * into inline markup, XML child elements and an equality test. GetMarkup emits only the attributes
 * that differ from a preceding format, so consecutive runs can be encoded without repeating
 * settings; a null predecessor makes it emit every attribute. Load reads the elements that Save
 * writes, starting from Arial 10, black on transparent, and overwriting whatever elements are
 * present. Colors are compared by their ARGB components throughout, and fonts by name, point size
 * and style.
 */
using System;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;
using Common.Base.DataTypes;

namespace PelteMex.Atom
{
	/// <summary>
	/// Used to define text format information including font, color and background color for the text.
	/// </summary>
	public class TextFormatting
	{
		/// <summary>
		/// The main constructor and the FontDescr setter store the caller's instance as given, so
		/// later changes to it show through here; the copy constructor makes its own.
		/// </summary>
		private FontDescr m_font;
		private Color m_color;
		private Color m_bkgColor;

		/// <summary>
		/// Font information
		/// </summary>
		public FontDescr FontDescr
		{
			get { return m_font; }
			set { m_font = value; }
		}

		/// <summary>
		/// Color
		/// </summary>
		public Color TheColor
		{
			get { return m_color; }
			set { m_color = value; }
		}

		/// <summary>
		/// Background color
		/// </summary>
		public Color BackgroundColor
		{
			get { return m_bkgColor; }
			set { m_bkgColor = value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="font">Font</param>
		/// <param name="color">Color</param>
		/// <param name="bkgColor">Background color</param>
		public TextFormatting(FontDescr font, Color color, Color bkgColor)
		{
			m_font = font; m_color = color; m_bkgColor = bkgColor;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="format">Object to copy</param>
		public TextFormatting(TextFormatting format)
		{
			// With a null source every field keeps its default: the font stays null and both
			// colors are the empty color with all components zero.
			if (format == null)
				return;
			// A new FontDescr is built so that Load-style edits to one object's font, such as
			// setting Name or PtSize, do not reach the copy; the colors are structs and are copied
			// by value.
			m_font = new FontDescr(format.FontDescr.Name, format.FontDescr.PtSize, format.FontDescr.Style);
			m_color = format.TheColor;
			m_bkgColor = format.BackgroundColor;
		}
		
		/// <summary>
		/// Build a markup string based on the given format string and the previous format string.
		/// </summary>
		/// <param name="prevFormat">Preceding format information, used to generate smaller strings with less redundancy</param>
		/// <returns>The markup string</returns>
		public string GetMarkup(TextFormatting prevFormat)
		{
			StringBuilder formatString = new StringBuilder();
			
			// Font name.
			if (prevFormat == null || prevFormat.FontDescr.Name != m_font.Name)
			{
				formatString.Append("{:face='");
				formatString.Append(m_font.Name);
				formatString.Append("'}");
			}
			
			// Font point size.
			if (prevFormat == null || prevFormat.FontDescr.PtSize != m_font.PtSize)
			{
				formatString.Append("{:ptSz=");
				// Invariant culture keeps the decimal point as '.', so 10.5 is never written as
				// "10,5" under other locales.
				formatString.AppendFormat(CultureInfo.InvariantCulture, "{0}", m_font.PtSize);
				formatString.Append('}');
			}

			// Font styles.
			MaybeAppendStyleAttribute(prevFormat, AtomFontStyle.bold, ":b", formatString);
			MaybeAppendStyleAttribute(prevFormat, AtomFontStyle.italic, ":i", formatString);
			MaybeAppendStyleAttribute(prevFormat, AtomFontStyle.underline, ":u", formatString);
			MaybeAppendStyleAttribute(prevFormat, AtomFontStyle.strike, ":strike", formatString);
			
			// SameColor is used instead of Color equality, which also compares the color's name,
			// so Color.Black and an unnamed opaque black count as the same here.
			if (prevFormat == null || !SameColor(prevFormat.TheColor, m_color))
			{
				formatString.Append("{:color=");
				ColorMarkup(m_color, formatString);
				formatString.Append('}');
			}
			
			if (prevFormat == null || !SameColor(prevFormat.BackgroundColor, m_bkgColor))
			{
				formatString.Append("{:bkgColor=");
				ColorMarkup(m_bkgColor, formatString);
				formatString.Append('}');
			}

			return formatString.ToString();
		}

		/// <summary>
		/// Construct a TextFormatting instance based on the xml in node.
		/// </summary>
		/// <param name="node">XML element to read from</param>
		public static TextFormatting Load(XPathNavigator node)
		{
			// These defaults stand for any element absent from the XML.
			TextFormatting textFormatting = new TextFormatting(new FontDescr("Arial", 10, AtomFontStyle.normal), Color.Black, Color.Transparent);

			XPathNodeIterator iter = node.SelectChildren(XPathNodeType.Element);
			while (iter.MoveNext())
			{
				// Element names match case-insensitively, in any order, and unrecognised elements
				// are skipped.
				if (String.Equals(iter.Current.Name, "face", StringComparison.OrdinalIgnoreCase))
				{
					textFormatting.FontDescr.Name = iter.Current.GetAttribute("value", string.Empty);
				}
				else if (String.Equals(iter.Current.Name, "ptSz", StringComparison.OrdinalIgnoreCase))
				{
					// A point size of 0, whether stored or returned by the conversion, is reset to
					// 10 after the loop.
					textFormatting.FontDescr.PtSize = PelteMex.Core.TextConverter.Float(iter.Current.GetAttribute("value", string.Empty), 0);
				}
				else if (String.Equals(iter.Current.Name, "style", StringComparison.OrdinalIgnoreCase))
				{
					// The value is a comma list such as "bold, italic", whose entries are trimmed
					// and OR-ed together; an entry the converter cannot read falls back to normal.
					string[] strs = iter.Current.GetAttribute("value", string.Empty).Split(',');
					AtomFontStyle style = AtomFontStyle.normal;
					for (int i = 0; i < strs.Length; ++i)
					{
						string s = strs[i].Trim();
						style |= (AtomFontStyle) PelteMex.Core.TextConverter.Enum(typeof(AtomFontStyle), s, AtomFontStyle.normal);
					}
					textFormatting.FontDescr.Style = style;
				}
				else if (String.Equals(iter.Current.Name, "textColor", StringComparison.OrdinalIgnoreCase))
				{
					textFormatting.TheColor = PelteMex.Core.TextConverter.Color(iter.Current.GetAttribute("value", string.Empty));
				}
				else if (String.Equals(iter.Current.Name, "backgroundColor", StringComparison.OrdinalIgnoreCase))
				{
					textFormatting.BackgroundColor = PelteMex.Core.TextConverter.Color(iter.Current.GetAttribute("value", string.Empty));
				}
			}

			if (textFormatting.FontDescr.PtSize == 0)
				textFormatting.FontDescr.PtSize = 10;

			return textFormatting;
		}

		/// <summary>
		/// Save information to the given XML output stream
		/// </summary>
		/// <param name="writer">Output stream in which to store data</param>
		public void Save(XmlWriter writer)
		{
			// The five elements are written in a fixed order under the names Load matches, each
			// with its data in a "value" attribute.
			writer.WriteStartElement("face");
			writer.WriteAttributeString("value", FontDescr.Name);
			writer.WriteEndElement();

			writer.WriteStartElement("ptSz");
			writer.WriteAttributeString("value", FontDescr.PtSize.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteStartElement("style");
			// The style enum's own text form is written, which Load splits on commas.
			writer.WriteAttributeString("value", FontDescr.Style.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("textColor");
			writer.WriteAttributeString("value", PelteMex.Core.TextConverter.ToString(TheColor));
			writer.WriteEndElement();

			writer.WriteStartElement("backgroundColor");
			writer.WriteAttributeString("value", PelteMex.Core.TextConverter.ToString(BackgroundColor));
			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Matches a color on its four components only, ignoring any name the color carries.
		/// </summary>
		bool SameColor(System.Drawing.Color color1, System.Drawing.Color color2)
		{
			return color1.A == color2.A && color1.B == color2.B && color1.G == color2.G && color1.R == color2.R;
		}
		
		/// <summary>
		/// Reads one style flag from this font and from the predecessor's font and appends "{abbr}"
		/// or "{abbr-}" only when they differ or there is no predecessor; for example, italic being
		/// cleared appends "{:i-}".
		/// </summary>
		void MaybeAppendStyleAttribute(TextFormatting prevFormat, AtomFontStyle fontStyle, string abbr, StringBuilder formatString)
		{
			bool thisSetting = m_font.GetStyleAttribute(fontStyle);
			if (prevFormat == null || prevFormat.FontDescr.GetStyleAttribute(fontStyle) != thisSetting)
			{
				formatString.Append('{');
				formatString.Append(abbr);
				if (!thisSetting)
					formatString.Append('-');
				formatString.Append('}');
			}
		}
		
		/// <summary>
		/// Components are written in A,R,G,B order as decimal numbers, so opaque red becomes
		/// "255,255,0,0".
		/// </summary>
		static void ColorMarkup(System.Drawing.Color color, StringBuilder formatString)
		{
			formatString.Append(color.A);
			formatString.Append(',');
			formatString.Append(color.R);
			formatString.Append(',');
			formatString.Append(color.G);
			formatString.Append(',');
			formatString.Append(color.B);
		}

        public static bool operator==(TextFormatting format1, TextFormatting format2)
        {
            // The casts to object test for null by reference; comparing with == directly would
            // call this operator again and never return.
            if ((object)format1 == null)
                return ((object)format2 == null);

            if ((object)format2 == null)
                return false;

            // Style is compared as a whole value, so any differing flag makes the formats unequal.
            if (!IsSameColor(format1.BackgroundColor, format2.BackgroundColor) || 
                !IsSameColor(format1.TheColor, format2.TheColor) || 
                format1.FontDescr.Name != format2.FontDescr.Name ||
                format1.FontDescr.PtSize != format2.FontDescr.PtSize || 
                format1.FontDescr.Style != format2.FontDescr.Style)
            {
                return false;
            }

            return true;
        }

        private static bool IsSameColor(Color c1, Color c2)
        {
            return c1.A == c2.A && c1.R == c2.R && c1.G == c2.G && c1.B == c2.B;
        }

        public static bool operator!=(TextFormatting format1, TextFormatting format2)
        {
            // Defined as the exact negation of ==, so both operators give the same answers for
            // null operands.
            return !(format1 == format2);
        }
    }
}
