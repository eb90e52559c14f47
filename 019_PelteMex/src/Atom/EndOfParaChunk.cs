using PelteMex.Core;
using PelteMex.LWData;
using drawing = System.Drawing;

namespace PelteMex.Atom
{
	/// <summary>
	/// A specialized chunk type containing no content, providing a font for the end of paragraph.
	/// </summary>
	public class EndOfParaChunk : ContentChunk
	{
		/// <summary>
		/// A new format changes the font metrics, so the renderer's cached size must be dropped.
		/// </summary>
		public override TextFormatting TextFormat 
		{ 
			get { return base.TextFormat; } 
			set 
			{ 
				base.TextFormat = value;
				ChunkRenderer.InvalidateCache();
			}
		}

		/// <summary>
		/// Has no text. It exists only to carry the format, and so the height, of the paragraph's
		/// last line.
		/// </summary>
		public EndOfParaChunk(TextLine line, TextFormatting format, SpeechStyle style)
			: base(line, format, style)
		{
		}

		public override ContentChunk DeepCopyOf()
		{
			return new EndOfParaChunk(_parentTextLine, new TextFormatting(_format), SpeechStyle.Copy(_speechStyle));
		}

		/// <summary>
		/// Get a string representing our formatting in SymbolText markup
		/// </summary>
		/// <param name="prevFormat">Existing format of the text container</param>
		/// <param name="includeFormatting">Include formatting markup if true, else nothing</param>
		public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2)
		{
			if (includeFormatting)
			{
				// Only formatting markup is emitted. There is no content markup, so with
				// includeFormatting false the result is empty.
				return _format.GetMarkup(prevFormat);
			}
			else
			{
				return "";
			}
		}

        public override string GetText(int pos1, int pos2)
        {
            return "";
        }
    }
}
