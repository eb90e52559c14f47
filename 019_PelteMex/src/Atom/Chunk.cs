using System;
using System.Collections.Generic;

using PelteMex.Core;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Atom
{
	#region ChunkOfTextContent
	public class TextChunk: ContentChunk 
	{
		// object part of chunk
		private UnicodeText _unicodeText;

        public UnicodeText UnicodeText
        {
            get { return _unicodeText; }
            set { _unicodeText = value; }
        }

        public override TextFormatting TextFormat
        {
            set
            {
                base.TextFormat = value;
                // Changing the format changes measured size, so cached rendering data must be
                // dropped.
                ChunkRenderer.InvalidateCache();
            }
            get
            {
                return base.TextFormat;
            }
        }

        /// <summary>
        /// The display text differs from the non-display text only in case of a password, in which case we return a string of
        /// '*' characters of the same length as the normal text
        /// </summary>
        public UnicodeText DisplayText
        {
            get
            {
                if(OwningTextContent.IsPassword)
                {
                    // An empty text stays empty rather than showing any asterisks.
                    if(_unicodeText == null  ||  _unicodeText.Length == 0) return new UnicodeText(string.Empty);

                    // One asterisk per character keeps display indices aligned with the real text.
                    return new UnicodeText(new string('*', _unicodeText.Length));
                }

                return _unicodeText;
            }
        }

		public TextChunk(TextLine line, TextFormatting format, SpeechStyle style, string txt)
			: base(line, format, style) 
		{
			if(txt == null)
				_unicodeText = new UnicodeText(string.Empty);
			else
				_unicodeText = new UnicodeText(txt);
            ChunkRenderer.InvalidateCache();
		}

		public override ContentChunk DeepCopyOf() 
		{
			return new TextChunk(_parentTextLine, new TextFormatting(_format), 
                SpeechStyle.Copy(_speechStyle), _unicodeText.Text);
		}

		
		public override bool CanSplit() 
		{
			// A single character cannot be split into two non-empty chunks.
			return (UnicodeText.Length > 1);
		}

		public override int LastIndex() 
		{
			// An empty chunk reports 0, the same as a one-character chunk.
			return (UnicodeText.Length == 0 ? 0 : UnicodeText.Length - 1);
		}

		
		/*
		 * Returns a chunk that represents the remaining text, or null if no split.
		 * If we return non-null, we will use this as the remainder of the current line,
		 * and create additional lines for the remainder of the chunk.
		 */
		public override ContentChunk SplitAt(float maxWd) 
		{
			IAtomDC dc = OwnerDC;
			if(dc == null)
				return null;
			// Measurement uses the display text so a masked password splits where its asterisks
			// would wrap; both strings have the same length, so the index applies to the real text
			// too.
			int idx = ChunkRenderer.SplitAt(dc, DisplayText.Text, _format.FontDescr, maxWd);
			if(idx < 0)
				return null;

			// Make sure to split AFTER idx, so that idx is part of the first chunk
			TextPosition splitPos = new TextPosition(this, idx + 1);

			return SplitAt(splitPos);
		}

		
		/// <summary>
		/// Split at exactly the given width, assumes wd is bigger than the width of the first character
		/// </summary>
		/// <param name="wd"></param>
		/// <returns></returns>
		internal ContentChunk SplitAtExact(float wd) 
		{
			IAtomDC dc = OwnerDC;
			if(dc == null)
				return null;
			// A negative result is clamped to 0, so at least the first character stays in this
			// chunk and the split always makes progress.
			int idx = Math.Max(ChunkRenderer.SplitAtExact(dc, DisplayText.Text, _format.FontDescr, wd), 0);

			// Make sure to split AFTER idx, so that idx is part of the first chunk
			TextPosition splitPos = new TextPosition(this, idx + 1);

			return SplitAt(splitPos);
		}

		/// <summary>
		/// Split before the user index into this chunk, to create a new chunk that follows this one
		/// </summary>
		/// <returns>The new chunk that was split off after this one, null if no split happens</returns>
		public override ContentChunk SplitAt(TextPosition pos) 
		{
			int idx = pos.InChunkIdx;
			// A negative index means the whole text moves to the new chunk and this one is left
			// empty; any marker moves with the text unchanged because its offset is still from the
			// start of that text.
			if(idx < 0) 
			{
				// Everything goes into the split. But we don't want an empty chunk.
				// So, we absorb the content into it. We could "create" an empty split chunk, but we
				// will absorb this one, so that makes even less sense.
				ContentChunk newChunk = NewChunkFromSplit(_parentTextLine, _format, _speechStyle, _unicodeText.Text);
                
				_unicodeText = new UnicodeText(string.Empty);
                
				// Now, check for a marked index on this chunk, and convert it into one on the right chunk
				if(MarkerName != null) 
				{
					newChunk.MarkerName = MarkerName;
					newChunk.MarkerIndex = MarkerIndex;
					MarkerName = null;
				}
				ChunkRenderer.InvalidateCache();
				return newChunk;
			}
			else if(idx >= _unicodeText.Length) 
			{
				return NewChunkFromSplit(_parentTextLine, _format, _speechStyle, null);
			}
			else
			{
				ContentChunk newChunk = NewChunkFromSplit(_parentTextLine, _format, _speechStyle
					, _unicodeText.Substring(idx));
                
				_unicodeText = new UnicodeText(_unicodeText.Substring(0, idx));
                
				// Now, check for a marked index on this chunk, and convert it into one on the right chunk
				if(MarkerName != null  &&  MarkerIndex >= idx) 
				{
					newChunk.MarkerName = MarkerName;
					newChunk.MarkerIndex = MarkerIndex - idx;
					MarkerName = null;
				}

				ChunkRenderer.InvalidateCache();
				return newChunk;
			}
		}


		protected virtual ContentChunk NewChunkFromSplit(TextLine line, TextFormatting format,
          SpeechStyle style, string text) 
		{
			return new TextChunk(line, format, style, text);
		}

		/// <summary>
		/// Return the character at the given index, as a string
		/// </summary>
		public override string CharacterAt(int idx) 
		{
			if(idx < 0  ||  idx >= _unicodeText.Length) return "";

			return _unicodeText.CharacterAt(idx);
		}

		/// <summary>
		/// Returns the raw text from position pos1 to pos2, in marked up form. If formatting is
		/// includes, put the formatting tags in the given chunk were they are different from
		/// the previous formatting.
		/// </summary>
		public override string GetMarkedUpText(TextFormatting prevFormat, bool includeFormatting, int pos1, int pos2) 
		{
			string txt = GetText(pos1, pos2);
			if(txt == null)
				return null;
			txt = TextContent.ConvertRawText(txt);

			if(!includeFormatting)
				return txt;

			// Markup is written only where this chunk's format differs from the previous one, as
			// decided by GetMarkup.
			return _format.GetMarkup(prevFormat) + txt;
		}

		/// <summary>
		/// Returns the raw text from position pos1 to pos2, as one string. Leave out any formatting.
		/// </summary>
		public override string GetText(int pos1, int pos2) 
		{
			if(pos1 < 0)
				pos1 = 0;
			// A negative end means up to the last character; with both ends at -1 the whole text
			// is returned.
			if(pos2 < 0)
				pos2 = _unicodeText.Length - 1;
			if(pos1 > pos2)
				return null;
			// Any index still outside the text gives null rather than a partial string, which
			// callers such as GetMarkedUpText pass on.
			if(pos1 < 0  ||  pos1 >= _unicodeText.Length  ||  pos2 < 0  ||  pos2 >= _unicodeText.Length)
				return null;

			if(pos1 == 0 && pos2 == _unicodeText.Length - 1)
				return _unicodeText.Text;
			// The end index is inclusive, so 2..4 yields three characters.
			return _unicodeText.Substring(pos1, (pos2 + 1) - pos1);
		}

		/// <summary>
		/// Returns the raw text from position pos1 to pos2, as it should be spoken. Nothing special to do.
		/// </summary>
		public override string GetSpeakingText(int pos1, int pos2) 
		{
			return TextContent.ConvertRawText(GetText(pos1, pos2));
		}

		/// <summary>
		/// Insert the given text into this chunk
		/// </summary>
		/// <returns>The position after the inserted text</returns>
		public virtual TextPosition InsertText(string plainText, TextPosition pos) 
		{
			TextPosition retPos = new TextPosition(pos);
			// Insertion is accepted before an existing character or at the end, which is all of an
			// empty chunk; an index past the end returns the position unchanged.
			if(pos.InChunkIdx < 0  ||  pos.InChunkIdx > _unicodeText.Length)
				return retPos;

			bool atEnd = pos.InChunkIdx == _unicodeText.Length;
			_unicodeText = atEnd ? _unicodeText.Concat(plainText) : _unicodeText.Insert(pos.InChunkIdx, plainText);
			int lenAdded = plainText.Length;
            
			// A marker at or after the insertion point moves right by the inserted length so it
			// stays on the same character.
			if(MarkerName != null  &&  pos.InChunkIdx <= MarkerIndex)
				MarkerIndex += lenAdded;

			// Past the end there is no character of this chunk, so the position after text added
			// there is the start of the next chunk.
			if(atEnd)
			{
				retPos.ChunkIdx++;
				retPos.InChunkIdx = 0;
			}
			else
				retPos.InChunkIdx += lenAdded;
			ChunkRenderer.InvalidateCache();
			return retPos;
		}

		/// <summary>
		/// Delete the given range of raw text from this chunk
		/// </summary>
		public override void DeleteText(int pos1, int pos2) 
		{
			// Ranges are inclusive at both ends and must lie inside the text, so an empty chunk
			// never deletes anything.
			if(pos1 > pos2  ||  pos1 < 0  ||  pos1 >= _unicodeText.Length  ||  pos2 < 0  ||  pos2 >= _unicodeText.Length)
				return;	// lenient if not in range. For (-1,-1), we just won't do anything.

			if(pos1 == 0 && pos2 == _unicodeText.Length - 1)
				_unicodeText = new UnicodeText("");
			else
				_unicodeText = _unicodeText.Remove(pos1, (pos2 + 1) - pos1);
            
			if(MarkerName != null) 
			{
				// A marker after the deleted range shifts left by the deleted length; one inside
				// the range moves to its start. Deleting 2..4 moves a marker at 6 to 3 and one at
				// 3 to 2.
				if(MarkerIndex > pos2)
					MarkerIndex -= (pos2 + 1) - pos1;
				else if(MarkerIndex >= pos1)
					MarkerIndex = pos1;	// jump to the beginning of the deleted range
			}

			ChunkRenderer.InvalidateCache();
		}

		internal virtual void AppendText(string plainText) 
		{
			_unicodeText = _unicodeText.Concat(plainText);
			ChunkRenderer.InvalidateCache();
		}

		private static readonly char[]  Whitespace = new char[] {' ', '\t'};

		internal bool StartsWithSpace() 
		{
			if(_unicodeText.Length > 0) 
			{
				string ch = _unicodeText.CharacterAt(0);
				for(int ws = 0; ws < Whitespace.Length; ws++) 
				{
					// Only the first char of the returned character is tested, against space and
					// tab.
					if(Whitespace[ws] == ch[0])
						return true;
				}
			}
			return false;
		}
		internal bool EndsWithSpace() 
		{
			if(_unicodeText.Length > 0) 
			{
				string ch = _unicodeText.CharacterAt(_unicodeText.Length - 1);
				for(int ws = 0; ws < Whitespace.Length; ws++) 
				{
					if(Whitespace[ws] == ch[0])
						return true;
				}
			}
			return false;
		}
	}
	#endregion	// ChunkOfTextContent

	#region TextHighlightRange
	public class TextHighlightRange
    {
		public TTSRangeHighlightType    highlightType;
        public TextPosition             startPos;
        public TextPosition             endPos;
        public System.Drawing.Color     color;

        public TextHighlightRange(TTSRangeHighlightType hiType, TextPosition start, TextPosition end, System.Drawing.Color clr)
        {
			highlightType = hiType;
            startPos = start;
            endPos = end;
            color = clr;
        }

        bool DrawTimeMatchesHighlightType(HighlightDrawTime drawTime, TTSRangeHighlightType hiType)
        {
			// Fill highlights draw before the content, beneath the text; outline, invert and
			// text-colour highlights draw after it, over the text.
			if(drawTime == HighlightDrawTime.All)
				return true;

	        switch(drawTime)
			{
				case HighlightDrawTime.BeforeContent:
					return hiType == TTSRangeHighlightType.FillColor;
				default:
					return hiType ==  TTSRangeHighlightType.OutlineColor || hiType == TTSRangeHighlightType.Invert
						|| hiType == TTSRangeHighlightType.TextColor;
			}
        }

        //
        // Intersection with a chunk returns a start, end index relative to this chunk. If no intersection we return -1 as both ends
        //
        public bool IntersectsChunk(HighlightDrawTime drawTime, ContentChunk chunk, out int startSel, out int endSel)
        {
			if(!DrawTimeMatchesHighlightType(drawTime, highlightType)  ||  startPos == null  ||  endPos == null)
			{
				startSel = endSel = -1;
				return false;
			}
	
            TextLine    ourLine = chunk.OwningLine;
            if(ourLine == null)
            {
				startSel = endSel = -1;
                return false;
            }

            Paragraph   ourPara = ourLine.OwningParagraph;
            if(ourPara == null)
            {
				startSel = endSel = -1;
                return false;
            }

            TextContent ourContent = ourPara.OwningContent;
            if(ourContent == null)
            {
				startSel = endSel = -1;
                return false;
            }

            // Find out where the end position is relative to our chunk
            int ourChunkIdx = ourLine.Chunks.IndexOf(chunk);
            if(ourChunkIdx < 0)
            {
				startSel = endSel = -1;
                return false;
            }
            TextPosition lineStart = ourLine.StartPositionOf();
            lineStart.ChunkIdx = ourChunkIdx;
            lineStart.InChunkIdx = 0;
            // Positions are compared with their ordering operators; an end before this chunk's
            // first character means no overlap.
            if(endPos < lineStart)
            {
                // Our end position is before the start of the chunk
				startSel = endSel = -1;
                return false;
            }
                
            // And find out where start position is relative to our chunk
            TextPosition lineEnd = new TextPosition(ourContent, lineStart.ParaIdx, lineStart.LineIdx, ourChunkIdx, chunk.LastIndex());
            // A start after this chunk's last character also means no overlap.
            if(startPos > lineEnd)
            {
                // Our start position is after the end of the chunk
				startSel = endSel = -1;
                return false;
            }

            // Else, find out which indices apply.
            int ourLineIdx = ourPara.Lines.IndexOf(ourLine);
            if(ourLineIdx < 0)
            {
				startSel = endSel = -1;
                return false;
            }
            int ourParaIdx = ourContent.Paragraphs.IndexOf(ourPara);
            if(ourParaIdx < 0)
            {
				startSel = endSel = -1;
                return false;
            }

            // A start in an earlier paragraph, line or chunk selects from the chunk start;
            // otherwise its own in-chunk index applies.
            if(startPos.ParaIdx < ourParaIdx)
                startSel = 0;
            else if(startPos.LineIdx < ourLineIdx)
                startSel = 0;
            else if(startPos.ChunkIdx < ourChunkIdx)
                startSel = 0;
            else
                startSel = startPos.InChunkIdx;

            // An end in a later paragraph, line or chunk selects to the last character of this
            // chunk.
            if(endPos.ParaIdx > ourParaIdx)
                endSel = chunk.LastIndex();
            else if(endPos.LineIdx > ourLineIdx)
                endSel = chunk.LastIndex();
            else if(endPos.ChunkIdx > ourChunkIdx)
                endSel = chunk.LastIndex();
            else
                endSel = endPos.InChunkIdx;

			int		lastIdx = chunk.LastIndex();
			// Both ends are clamped into the chunk and end is kept no smaller than start, so an
			// empty chunk yields 0..0.
			startSel = Math.Min(Math.Max(startSel, 0), lastIdx);
			endSel = Math.Min(Math.Max(endSel, startSel), lastIdx);

            return true;
        }

    }
	#endregion	// TextHighlightRange

	#region WraparoundChunk
	public class WraparoundChunk 
	{
		float       _x;
		float       _y;
		ContentChunk  _chunk;

		public float X { 
			get { 
				return _x; 
			}
		}
		public float Y { 
			get { 
				return _y; 
			}
		}

		public float Width { 
			get { 
				// Size comes from the chunk each time, so it follows later edits while the
				// position stays fixed.
				return _chunk.GetWidth(); 
			}
		}

		public float Height { 
			get { 
				return _chunk.GetHeight(); 
			}
		}

		public float Bottom { 
			get { 
				return Y + Height;
			}
		}

		public float Right { 
			get { 
				return X + Width;
			}
		}

		public System.Drawing.RectangleF Rect { 
			get { 
				return new System.Drawing.RectangleF(_x, _y, Width, Height);
			}
		}

		public ContentChunk Chunk { 
			get { 
				return _chunk; 
			}
		}

		public WraparoundChunk(ContentChunk chunk, float x, float y) 
		{
			_chunk = chunk;
			_x = x;
			_y = y;
		}
	}
	#endregion	// WraparoundChunk

	#region ResizeFramePart
    public class ResizeFramePart
    {
        public System.Drawing.RectangleF Rect;
        public ResizeFramePartType PartType;

        public ResizeFramePart(System.Drawing.RectangleF r, ResizeFramePartType partType)
        {
            Rect = r;
            PartType = partType;
        }

		public System.Drawing.Color FillColorOf 
		{
			get { 
				// Intermediate handles are filled gray, all corner and edge handles white.
				if(PartType == ResizeFramePartType.Intermediate)
					return System.Drawing.Color.Gray;
				return System.Drawing.Color.White;
			}
		}

		public AtomCursor CursorOf 
		{
			get { 
				switch(PartType) 
				{
					// Diagonal corners share a cursor: upper right with lower left, upper left
					// with lower right.
					case ResizeFramePartType.UpperRight:    return AtomCursors.SizeNESW;
					case ResizeFramePartType.LowerLeft:     return AtomCursors.SizeNESW;
					case ResizeFramePartType.UpperLeft:     return AtomCursors.SizeNWSE;
					case ResizeFramePartType.LowerRight:    return AtomCursors.SizeNWSE;
					case ResizeFramePartType.UpperMiddle:   return AtomCursors.SizeNS;
					case ResizeFramePartType.LowerMiddle:   return AtomCursors.SizeNS;
					case ResizeFramePartType.MiddleLeft:    return AtomCursors.SizeWE;
					case ResizeFramePartType.MiddleRight:   return AtomCursors.SizeWE;
					// Any other part type shows the text cursor.
					default:								return AtomCursors.IBeam;
				} 
			}
		}
	}
	#endregion	// ResizeFramePart
}
