using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using PelteMex.LWData;
using PelteMex.Core;
using System.Drawing;
using PelteMex.Atom.Render;

namespace PelteMex.Atom
{
	/// <summary>
	/// A contiguous, drawable span of contents.  The content is of one type; text, image, shape, etc.,
	/// and has consistent formatting.
	/// </summary>
	public abstract class ContentChunk : IDisposable
	{
		/// <summary>
		/// Get a copy of ourself.  Concrete classes are expected to support this.
		/// </summary>
		public abstract ContentChunk DeepCopyOf();

		/// <summary>
		/// Get a string representing our content and formatting in SymbolText markup
		/// </summary>
		/// <param name="format">Existing format of the text container; will be modified to reflect formatting chunk calls for
		/// while building the result</param>
        /// <param name="includeFormatting">Include formatting markup if true, else just content markup</param>
		/// <param name="pos1">first char position, or 0 for the first char in the chunk</param>
		/// <param name="pos2">first char position after selection end, or ChunkText().Length for the last char in the chunk</param>
		public abstract string GetMarkedUpText(TextFormatting format, bool includeFormatting, int pos1, int pos2);

        /// <summary>
        /// Get the chunk content as text.
        /// </summary>
        /// <param name="pos1">first char position, or 0 for the first char in the chunk</param>
        /// <param name="pos2">first char position after selection end, or ChunkText().Length for the last char in the chunk</param>
        public abstract string GetText(int pos1, int pos2);

        /// <summary>The whole text of the chunk.</summary>
        public string GetText() => GetText(-1, -1);

		/// <summary>
		/// Get the width of the chunk, when rendered at its _currentFrame
		/// </summary>
		/// <returns>The width in mm.</returns>
		public float GetWidth()
		{
			return ChunkRenderer.GetWidth();
		}

		/// <summary>
		/// The height of the chunk, when rendered at its _currentFrame
		/// </summary>
		/// <returns>The height in mm.</returns>
		public float GetHeight()
		{
			return ChunkRenderer.GetHeight();
		}

		public float GetHeight(out float desc)
		{
			return ChunkRenderer.GetHeight(out desc);
		}

		/// <summary>
		/// Find the glyph nearest the character at the given x
		/// </summary>
		/// <returns>The position of the glyph in the content.</returns>
		public int IndexFromX(float x)
		{
			return ChunkRenderer.IndexFromX(x);
		}

		/// <summary>
		/// Find the horizontal position of the charAt idx.
		/// </summary>
		public float XFromIndex(int idx)
		{
			return ChunkRenderer.XFromIndex(idx);
		}

        /// <summary>
        /// Implementation for TextLine::Draw.
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>Colored squigglies that extend below the descent line.</returns>
        public IEnumerable<IDrawShape> Draw(IAtomDC dc, float x, float y, float wd, List<TextHighlightRange> highlights)
        {
            return ChunkRenderer.Draw(dc, x, y, wd, highlights);
        }

        /// <summary>
        /// Implementation for TextLine::DrawTo. Scales the content to fit in the given rectangle.
		/// Note that when the content scales down it looks better with larger rects. You can maintain
		/// aspect ratio of the thumbnail image by ensuring the pass in the largest rect for which
		/// the x and y scale are equal (within integer accuracy).
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="rect"></param>
        public IEnumerable<IDrawShape> DrawTo(IAtomDC dc, RectangleF rect)
        {
            return ChunkRenderer.DrawTo(dc, rect);
        }

        /// <summary>
        /// For construction from a concrete child.
        /// </summary>
        /// <param name="line">The parent text line; may be null for an inactive speech cell.</param>
        /// <param name="format">The chunk's text format, and line leading.</param>
        /// <param name="style">SymbolText SpeechStyle.</param>
		protected ContentChunk(TextLine line, TextFormatting format, SpeechStyle style)
		{
			_parentTextLine = line;
			_format = format;
			_speechStyle = style;

            // Created last because the factory receives this chunk. In a derived class it runs
            // before the derived constructor body, so the factory must not depend on derived
            // fields.
            ChunkRenderer = ContentChunkRendererFactory.Create(this);
		}

		/// <summary>
		/// The name of a marker near the beginning of the chunk.
		/// </summary>
		public string MarkerName { get { return _markerName; } set { _markerName = value; } }
		/// <summary>
		/// An index position of the marker in the chunk.
		/// </summary>
		public int MarkerIndex { get { return _markerIndex; } set { _markerIndex = value; } }
		/// <summary>
		/// The text line holding this chunk.
		/// </summary>
		public TextLine OwningLine { get { return _parentTextLine; } set { _parentTextLine = value; } }
		/// <summary>
		/// May be null if we're an inactive speech cell
		/// </summary>
		public TextContent OwningTextContent
		{
			get
			{
				// A chunk with no line, or a line with no paragraph, has no content. Every caller
				// that walks up to the owner must handle null.
				if (OwningLine == null || OwningLine.OwningParagraph == null)
				{
					return null;
				}
				return OwningLine.OwningParagraph.OwningContent;
			}
		}
        /// <summary>
        /// May be null if we're an inactive speech cell
        /// </summary>
        public IAtomDC OwnerDC
        {
            get
            {
                TextContent content = OwningTextContent;
                // Null whenever OwningTextContent is null.
                return content == null ? null : content.DC;
            }
        }

		/// <summary>
		/// TextFormat of this chunk, including LineLeading
		/// </summary>
		public virtual TextFormatting TextFormat { get { return _format; } set { _format = value; } }
		/// <summary>
		/// SymbolText SpeechStyle of this chunk
		/// </summary>
		public virtual SpeechStyle TheSpeechStyle { get { return _speechStyle; } set { _speechStyle = value; } }

		/// <summary>
		/// By default a chunk cannot be selected. Chunks that can must override this.
		/// </summary>
		public virtual bool IsSelectable()
		{
			return false;
		}

		/// <summary>
		/// Determines if it is ok to ask this chunk to split.
		/// Not all chunks are splittable, and non-splittable
		/// chunks return false.
		/// </summary>
		/// <returns>True if we are willing to split at this point. </returns>
		public virtual bool CanSplit()
		{
			return false;
		}

        /// <summary>
        /// Determines if it is ok to ask this chunk to split.
        /// Not all chunks are splittable, and non-splittable
        /// chunks return false.
        /// </summary>
        /// <returns>True if we are willing to split at this point. </returns>
        public virtual bool CanSplitForFormat()
        {
            return CanSplit();
        }

        public virtual bool CanEvaluate()
		{
			return false;
		}

        public Color GetAdjustedColor(Color color)
        {
            // Colors go through the owning atom's adjustment when there is one. Without an owner
            // the color is returned unchanged.
            if (OwningTextContent != null && OwningTextContent.Owner != null)
            {
                return OwningTextContent.Owner.GetAdjustedColor(color);
            }
            return color;
        }

		/// <summary>
		/// Does nothing by default. Only chunks whose CanEvaluate returns true override it to
		/// recompute their text.
		/// </summary>
		public virtual void Evaluate()
		{
		}

		/// <summary>
		/// Chunks with no character content report 0.
		/// </summary>
		public virtual int LastIndex()
		{
			return 0;
		}

		/// <summary>
		/// Split the chunk and return the split off piece (the end).
		/// </summary>
		///	<param name="maxWd">The line's maxWd - startXInLine</param>
		/// <returns>Null if the chunk does not need to be split at this point; else
		/// a non-null ContentChunk in which we've shifted all items to the left by maxWd-(prefixWd+hyphen width) to reset their positions to
		/// mimic adding a line.</returns>
		public virtual ContentChunk SplitAt(float maxWd)
		{
			return null;
		}

		/// <summary>
		/// Split the chunk and return the split off piece (the end).
		/// </summary>
        public virtual ContentChunk SplitAt(TextPosition pos)
		{
			return null;
		}

		/// <summary>
		/// Do we end a sentence as in ".)\x20\x20" or ".\n"
		/// </summary>
		public virtual bool IsEndSentenceChunk()
		{
			return false;
		}

        /// <summary>
        /// Ask chunk service providers to provide the most recent symbol for suitable chunk.
        /// </summary>
        /// <param name="refetchSymbol">Forwarded parameter from TextContent.Resymbolate.</param>
        /// <returns>True to terminate iterating through chunks, else False.</returns>
        public virtual bool Resymbolate(bool refetchSymbol)
		{
			return false;
		}

		/// <summary>
		/// The character at the given index, or an empty string.
		/// </summary>
		public virtual string CharacterAt(int idx)
		{
			return string.Empty;
		}

		public virtual void DeleteText(int startIdx, int endIdx)
		{
		}

		public virtual bool CanResize()
		{
			return false;
		}

		public virtual void Resize(float wd, float hgt)
		{
		}

		public virtual void SuppressDraw(bool doSuppress)
		{
		}

        /// <summary>
        /// Get text suitable to be spoken.
        /// </summary>
        /// <param name="pos1">first char position, or 0 for the first char in the chunk</param>
        /// <param name="pos2">first char position after selection end, or ChunkText().Length for the last char in the chunk</param>
        public virtual string GetSpeakingText(int pos1, int pos2)
        {
            // Speaks the plain text unless a subclass overrides this.
            return GetText(pos1, pos2);
        }

        /// <summary>
        /// True unless the owning atom is found and is disabled.
        /// </summary>
        public bool IsChunkEnabled()
        {
            // An orphaned chunk counts as enabled.
            return OwningTextContent == null || OwningTextContent.Owner == null || OwningTextContent.Owner.Enabled;
        }

        /// <summary>
        /// Returns a string that can be safely embedded in markup text.
        /// </summary>
        protected static string EscapeQuotes(string code)
        {
            // Prefixes each ' and " with a backslash so the string stays inside quoted markup.
            // Example: it's becomes it\'s. Backslashes are not escaped, and null input throws.
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < code.Length; ++i)
            {
                if (code[i] == '"' || code[i] == '\'')
                {
                    buf.Append('\\');
                }
                buf.Append(code[i]);
            }
            return buf.ToString();
        }

		~ContentChunk()
		{
			Dispose(false);
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// Only sets the flag. There are no resources to release here, and subclasses may override
		/// to release theirs.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
			}
		}

        protected TextLine _parentTextLine;
        protected TextFormatting _format;
        protected SpeechStyle _speechStyle;
        protected string _markerName;
        protected int _markerIndex;
		protected IContentChunkRenderer ChunkRenderer;
		private bool _disposed = false;
	}
}
