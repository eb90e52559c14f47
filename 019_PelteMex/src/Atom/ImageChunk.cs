/*
 * Shows an image inline by holding a `SymbolReference` and a requested draw size. A width or
 * height of zero or less is stored as -1. `Resize` rounds the new size to whole units. Markup has
 * the form `{:imageRef='label' sense='n' width=w height=h}`, with the `sense` part only when it is
 * nonzero, and the plain text is empty. Changing `SymbolRef` invalidates the renderer cache.
 */
using PelteMex.LWData;
using PelteMex.Core;
using drawing = System.Drawing;

namespace PelteMex.Atom
{
	/// <summary>
	/// A chunk type showing an image.
	/// </summary>
	public class ImageChunk : ContentChunk
	{
		private SymbolReference _symbolRef;
        public int DrawWd { get; private set; }
        public int DrawHgt { get; private set; } 
		private bool _suppressDraw;

		public bool ShouldSuppressDraw { get { return _suppressDraw; } }
		/// <summary>
		/// The renderer cache is invalidated so the next draw uses the new reference.
		/// </summary>
		public SymbolReference SymbolRef { get { return _symbolRef; } set { _symbolRef = value; ChunkRenderer.InvalidateCache(); } }

		public ImageChunk(TextLine line, TextFormatting format, SpeechStyle style, SymbolReference symbolRef, int wd, int hgt)
			: base(line, format, style)
		{
			_symbolRef = symbolRef;

			// Example: wd 0 or -5 is stored as -1; wd 120 stays 120.
			if ((DrawWd = wd) <= 0)
			{
				DrawWd = -1;
			}
			if ((DrawHgt = hgt) <= 0)
			{
				DrawHgt = -1;
			}
		}

        /// <summary>
        /// Builds a reference with sense 0 and the media manager obtained from the line.
        /// </summary>
        public ImageChunk(TextLine line, TextFormatting format, SpeechStyle style, string imageId, int wd, int hgt)
            : this(line, format, style, new SymbolReference(imageId, 0, TextMarkupTag.GetMediaMngr(line)), wd, hgt)
		{

        }

		public override ContentChunk DeepCopyOf()
		{
			// The symbol reference is cloned; format and speech style are passed on as they are.
			return new ImageChunk(_parentTextLine, _format, _speechStyle, _symbolRef.Clone(), DrawWd, DrawHgt);
		}

		/// <summary>
		/// Generate the markup used to embed our content.
		/// </summary>
		public static string EncodeMarkup(SymbolReference symbolRef, int wd, int hgt)
		{
			string imageref = "{:imageRef='";
			if (symbolRef != null)
			{
				// The identifier goes through `TextContent.EmbeddableLabel`. Example with sense 0,
				// width 40, height -1: `{:imageRef='<label>' width=40 height=-1}`.
				imageref += TextContent.EmbeddableLabel(symbolRef.MarkupIdentifier);
				if (symbolRef.SenseId != 0)
				{
					imageref += "' sense='" + symbolRef.SenseId.ToString();
				}
			}
			imageref += "' width=" + wd.ToString() + " height=" + hgt.ToString() + "}";
			return imageref;
		}

		public override string GetMarkedUpText(TextFormatting format, bool includeFormatting, int pos1, int pos2)
		{
			return EncodeMarkup(_symbolRef, DrawWd, DrawHgt);
		}

        public override string GetText(int pos1, int pos2)
        {
            return "";
        }

		public override bool CanResize()
		{
			return true;
		}

		public override void SuppressDraw(bool doSuppress)
		{
			// The flag is only stored here and exposed through `ShouldSuppressDraw`.
			_suppressDraw = doSuppress;
		}

		public override void Resize(float wd, float hgt)
		{
			// Adding 0.5 and then truncating rounds positive values: 39.6 gives 40, and 39.4 gives
			// 39.
			DrawWd = (int)(wd + 0.5f);
			DrawHgt = (int)(hgt + 0.5f);
		}
    }
}
