using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.LWData;
using PelteMex.Core;
using Common.Base.DataTypes;

namespace PelteMex.Atom
{
	/// <summary>
	/// One line of a paragraph, held as an ordered list of chunks. Positions address a chunk index
	/// plus an index inside that chunk.
	/// </summary>
	public class TextLine : IDisposable
	{
		#region Properties and Inline Accessors
			private Paragraph _paragraph;
			public Paragraph OwningParagraph { get { return _paragraph; } set { _paragraph = value; } }

			private System.Collections.Generic.List<ContentChunk> _chunks;
			public System.Collections.Generic.List<ContentChunk> Chunks { get { return _chunks; } }
		#endregion


		#region Constructors and Destructors
			public TextLine(Paragraph para, string markedUpText)
			{
				_paragraph = para;
				_chunks = new List<ContentChunk>();

				InsertText(markedUpText, null);
			}

			public TextLine DeepCopyOf()
			{
				// Null text inserts nothing, so the copy starts empty and gets re-owned copies of
				// each chunk.
				TextLine newLine = new TextLine(_paragraph, null);
				if (_chunks != null)
				{
					for (int i = 0; i < _chunks.Count; i++)
					{
						ContentChunk newChunk = _chunks[i].DeepCopyOf();
						newChunk.OwningLine = newLine;
						newLine.Chunks.Add(newChunk);
					}
				}

				return newLine;
			}

		#endregion


		#region methods

			public TextPosition InsertText(string text, TextPosition ipos)
			{
				// Empty input returns a copy or null, so the caller never shares the position it
				// passed.
				if (text == null || text.Length == 0)
					return ipos == null ? null : new TextPosition(ipos);

				TextPosition pos = new TextPosition(ipos);

				// current tags
				TextFormatting curFormat = null;
				SpeechStyle curSpeechStyle = null;

				// Plain runs and tags alternate until the text is used up. Formats from earlier
				// tags apply to later runs within this call only.
				do
				{
					// look for anything except a markup tag
					string plainText = TextMarkupTag.ConsumeUpToTag(TextMarkupTagType.AnyTag, true, ref text);

					// insert
					if (plainText != null && plainText.Length > 0)
						pos = InsertPlainText(pos, plainText, curFormat, curSpeechStyle);

					// look for markup
					if (text != null)
					{
						TextMarkupTag markup = TextMarkupTag.ParseOne(ref text);
						pos = ProcessMarkup(markup, pos, ref curFormat, ref curSpeechStyle);
						// A closing tag at the very end of the line carries its format and style
						// to the paragraph end, so later typing continues in them.
						if (text == null && pos == EndPositionOf())
						{
							_paragraph.SetEndParaFormat(curFormat, curSpeechStyle);
						}
					}
				} while (text != null);

				// Plain text that ends the line, after a format change, also passes the format to
				// the paragraph end.
				if (_paragraph != null && curFormat != null && pos == EndPositionOf())
				{
					_paragraph.SetEndParaFormat(curFormat, curSpeechStyle);
				}


				return pos;
			}

			private TextPosition InsertPlainText(TextPosition pos, string plainText, TextFormatting format, SpeechStyle style)
			{
				// get existing chunk at pos (if any) to check its kind
				ContentChunk chunk = ChunkAtPosition(pos);
				TextChunk textChunk = chunk as TextChunk;

				// get chunk before pos for symbol chunk fix up
				TextChunk prevTextChunk = PrecedingTextChunk(pos);

				// perform symbolate fixup for inserting text after a symbol chunk
				if (HandleForSymbolate(ref pos, ref plainText, format, style, textChunk, prevTextChunk))
					return pos;
				
				// favor directly attaching it to previous text chunk
				if (prevTextChunk != null && !IsAllWhite(plainText))
				{
					// Formats and styles are compared by reference, so an equal but separate copy
					// starts a new chunk.
					if (format == null || format == prevTextChunk.TextFormat)
					{
						if (style == prevTextChunk.TheSpeechStyle)
						{
							prevTextChunk.AppendText(plainText);
							return pos;
						}
					}
				}

				// try to insert it in existing text chunk
				if (textChunk != null && !IsAllWhite(plainText))
				{
					if ((format == null || format == chunk.TextFormat)
						&& (style == null || style == chunk.TheSpeechStyle))
					{
						pos = textChunk.InsertText(plainText, pos);
						return pos;
					}
				}
				
				// otherwise make a new one
					EndOfParaChunk eopChunk = null;
					// Without a format, the new chunk copies the format at the insertion point.
					// With one, an end-of-paragraph chunk at that point takes it too, so the
					// paragraph end matches the text typed before it.
					if (format == null)
					{
						format = new TextFormatting(TextFormatAt(pos));
					}
					else
					{
						eopChunk = ChunkAtPosition(pos) as EndOfParaChunk;
						if (eopChunk != null)
						{
							eopChunk.TextFormat = new TextFormatting(format);
						}
					}

					if (style == null)
					{
						style = SpeechStyle.Copy(SpeechStyleAt(pos));
					}

                ContentChunk chunkNew;
                // When the content always symbolates, plain text becomes a symbol button chunk
                // instead of a text chunk.
                if (OwningParagraph != null && OwningParagraph.OwningContent != null  && OwningParagraph.OwningContent.AlwaysSymbolate)
                    chunkNew = new SymButtonChunk(this, format, style, plainText, null, -1);
                else
                    chunkNew = new TextChunk(this, format, style, plainText);
				// Inserting in the middle of a splittable chunk first cuts it in two, so the new
				// chunk goes between the halves.
				if (chunk != null && chunk.CanSplit() && pos.InChunkIdx != 0)
				{
					ContentChunk newChunk = chunk.SplitAt(pos);
					pos.ChunkIdx++;
					_chunks.Insert(pos.ChunkIdx, newChunk);
	
				}
                _chunks.Insert(pos.ChunkIdx, chunkNew);
				pos.ChunkIdx++;
				pos.InChunkIdx = 0;
				return pos;
			}

		private bool IsAllWhite(string plainText)
		{
			if (string.IsNullOrEmpty(plainText))
				return false;
			for (int i = 0; i < plainText.Length; i++)
			{
				if (!char.IsWhiteSpace(plainText[i]))
					return false;
			}
			
			return true;
		}

		private bool HandleForSymbolate(ref TextPosition pos, ref string plainText, TextFormatting format, 
			SpeechStyle style, TextChunk textChunk, TextChunk prevTextChunk)
		{
			// Returns true only when it has inserted the text itself. The caller must then stop.
			if (prevTextChunk != null && prevTextChunk is SymButtonChunk)
			{
				// A lone underscore after a symbol chunk becomes a space and then goes through
				// normal insertion.
				if (plainText.Length == 1 && plainText[0] == '_')
				{
					plainText = " ";
					return false;
				}
				bool bWasWord = IsWord(prevTextChunk.UnicodeText.Text);
				bool bIsWord = IsWord(plainText);
				// A change between word and non-word text after a symbol chunk starts a separate
				// symbol chunk, so the symbol does not take in the new text.
				if (bWasWord != bIsWord)
				{
					// we need to make a new chunk since the symbol should not "attach" to this text
					EndOfParaChunk eopChunk = null;
					if (format == null)
					{
						format = new TextFormatting(TextFormatAt(pos));
					}
					else
					{
						eopChunk = ChunkAtPosition(pos) as EndOfParaChunk;
						if (eopChunk != null)
						{
							eopChunk.TextFormat = new TextFormatting(format);
						}
					}

					if (style == null)
						style = SpeechStyle.Copy(SpeechStyleAt(pos));

					SymButtonChunk chunkNew = new SymButtonChunk(this, format, style, plainText, null, -1);
					_chunks.Insert(pos.ChunkIdx, chunkNew);
					pos.ChunkIdx++;
					pos.InChunkIdx = 0;
					return true;
				}
			}
			return false;
		}

		private bool IsWord(string s)
		{
			if (s == null)
				return false;
			for (int i = 0; i < s.Length; i++)
			{
				if (LWDataManager.IsWordCharacter(s[i]))
					return true;
			}
			return false;
		}

		private TextChunk PrecedingTextChunk(TextPosition pos)
		{
			// A preceding chunk exists only at a chunk boundary. At the very start of the
			// paragraph there is none. At the start of a later line it is the last chunk of the
			// line before.
			if (pos.InChunkIdx > 0 || pos.LineIdx == 0 && pos.ChunkIdx == 0)
				return null;

			ContentChunk prev;
			if (pos.ChunkIdx > 0)
			{
				prev = NthChunk(pos.ChunkIdx - 1);
			}
			else
			{
				TextLine prevLine = _paragraph.Lines[pos.LineIdx - 1];
				if (prevLine.Chunks.Count == 0)
					return null;
				prev = prevLine.Chunks[prevLine.Chunks.Count - 1];
			}

			return prev as TextChunk;
		}

		internal TextPosition InsertChunk(ContentChunk newChunk, TextPosition ipos)
		{
			TextPosition pos = new TextPosition(ipos);
			ContentChunk chunk = ChunkAtPosition(pos);
			SplitIfNeeded(pos, chunk);

			// An end-of-paragraph chunk at the insertion point takes the new chunk's format, so
			// the paragraph end follows what was inserted.
			if (chunk is EndOfParaChunk)
				chunk.TextFormat = newChunk.TextFormat;

			// After a split the insertion goes after the left half, and at position 0 it goes
			// before the chunk.
			if (pos.InChunkIdx > 0)
				pos.ChunkIdx++;

			_chunks.Insert(pos.ChunkIdx, newChunk);
			newChunk.OwningLine = this;

			// Setting the position to the new chunk's last index and advancing it returns the
			// position just past the inserted chunk.
			pos.InChunkIdx = newChunk.LastIndex();
			return _paragraph.OwningContent.NextPosition(pos);
		}

		private TextPosition ProcessMarkup(TextMarkupTag tag, TextPosition pos, ref TextFormatting format, ref SpeechStyle style)
		{
			// has it got something to with chunks?
			if (tag.IsChunkMaker())
			{
                // When the content strips speech, speech style tags make no chunk and the position
                // is unchanged.
                if (SuppressChunkType(tag))
                {
                    // gui has disabled chunks (mostly for Speak Symbol Page text in Cadence only, to speed runtime checks).
                    return new TextPosition(pos);
                }

				if (format == null)
				{
                    format = TextFormatAt(pos);
				}

				ContentChunk chunk;
                TextContent text = FindContent();
                bool showCode = text != null && text.ShowCode; // when showing code (only Cadence), do not lose last known font size when writing the formatting characters.  It is ok to sill emit the sizing tag, but the size left in effect should be whatever was last established
                chunk = tag.MakeChunk(this, new TextFormatting(format), 
					SpeechStyle.Copy(style), showCode);

				if (chunk != null)
				{
					return InsertChunk(chunk, pos);
				}
			}
			// is it a format change rather than chunk inserter?
			else if (tag.IsTextFormatting())
			{
				if (format == null)
					format = TextFormatAt(pos);
                // The combine methods return new objects, so chunks already holding the old format
                // or style keep it.
                format = CombineTagWithFormat(tag, format);
			}
			else if (tag.IsSpeechStyle())
			{
				if (style == null)
					style = SpeechStyleAt(pos);
                style = CombineTagWithSpeechStyle(tag, style);
			}
			else if (tag.IsContentScope())
				tag.ApplyToContent(_paragraph.OwningContent);

			return new TextPosition(pos);
		}

        private bool SuppressChunkType(TextMarkupTag tag)
        {
            return tag.TagType == TextMarkupTagType.SpeechStyle && OwningParagraph != null && OwningParagraph.OwningContent != null && OwningParagraph.OwningContent.StripSpeech; 
        }

	    private TextContent FindContent()
	    {
	        if (_paragraph == null)
	            return null;
	        return _paragraph.OwningContent;
	    }

        private static TextFormatting CombineTagWithFormat(TextMarkupTag tag, TextFormatting inFormat)
        {
            TextFormatting newFormat = new TextFormatting(inFormat);
            switch(tag.TagType)
            {
                case TextMarkupTagType.Face:
                    newFormat.FontDescr.Name = tag.StringValue;
                    break;
                case TextMarkupTagType.PointSize:
                    newFormat.FontDescr.PtSize = tag.FloatValue;
                    break;
                case TextMarkupTagType.Bold:
                    newFormat.FontDescr.SetStyleAttribute(AtomFontStyle.Bold, tag.BoolValue);
                    break;
                case TextMarkupTagType.Italic:
                    newFormat.FontDescr.SetStyleAttribute(AtomFontStyle.Italic, tag.BoolValue);
                    break;
                case TextMarkupTagType.Strike:
                    newFormat.FontDescr.SetStyleAttribute(AtomFontStyle.Strikeout, tag.BoolValue);
                    break;
                case TextMarkupTagType.Underline:
                    newFormat.FontDescr.SetStyleAttribute(AtomFontStyle.Underline, tag.BoolValue);
                    break;
                case TextMarkupTagType.Color:
                    newFormat.TheColor = tag.ColorValue;
                    break;
                case TextMarkupTagType.BkgColor:
                    newFormat.BackgroundColor = tag.ColorValue;
                    break;
            }
            return newFormat;
        }

        private SpeechStyle CombineTagWithSpeechStyle(TextMarkupTag tag, SpeechStyle inStyle)
        {
            // A null incoming style starts from defaults. End tags clear the matching flag and
            // leave the value in place.
            SpeechStyle newStyle = inStyle == null ? new SpeechStyle() : new SpeechStyle(inStyle);

            switch(tag.TagType)
            {
                case TextMarkupTagType.Voice:
                    newStyle.HasVoice = true;
                    newStyle.Voice = tag.StringValue;
                    break;
                case TextMarkupTagType.Volume:
                    newStyle.HasVolume = true;
                    newStyle.Volume = tag.IntValue;
                    break;
                case TextMarkupTagType.Speed:
                    newStyle.HasSpeed = true;
                    newStyle.Speed = tag.IntValue;
                    break;
                case TextMarkupTagType.Pitch:
                    newStyle.HasPitch = true;
                    newStyle.Pitch = tag.IntValue;
                    break;
                case TextMarkupTagType.Emph:
                    newStyle.HasEmphasis = tag.BoolValue;
                    break;
                case TextMarkupTagType.Spell:
                    newStyle.HasSpell = tag.BoolValue;
                    break;
                case TextMarkupTagType.Context:
                    newStyle.HasContextType = true;
                    newStyle.ContextType = tag.MPIContextValue;
                    break;
                case TextMarkupTagType.EndContext:
                    newStyle.HasContextType = false;
                    break;
                case TextMarkupTagType.EndPitch:
                    newStyle.HasPitch = false;
                    break;
                case TextMarkupTagType.EndSpeed:
                    newStyle.HasSpeed = false;
                    break;
                case TextMarkupTagType.EndVoice:
                    newStyle.HasVoice = false;
                    break;
                case TextMarkupTagType.EndVolume:
                    newStyle.HasVolume = false;
                    break;
            }

            return newStyle;
        }

		private void SplitIfNeeded(TextPosition pos, ContentChunk chunk)
		{
			if (!chunk.CanSplit())
				return;
			// No split at the chunk start or past its end, because one side would be empty.
			if (pos.InChunkIdx == 0 || pos.InChunkIdx > chunk.LastIndex())
				return;

			ContentChunk newChunk = chunk.SplitAt(pos);
			_chunks.Insert(pos.ChunkIdx+1, newChunk);
		}

		private ContentChunk ChunkAtPosition(TextPosition pos)
		{
			return NthChunk(pos.ChunkIdx);
		}

		// ----------------------- Delete Text Methods ---------------------

		public void DeleteText(TextPosition pos1, TextPosition pos2)
		{
			if (pos1 == null)
				pos1 = StartPositionOf();
			if (pos2 == null)
				pos2 = EndPositionOf();

			ContentChunk chunk = ChunkAtPosition(pos1);
			if (chunk == null)
				throw new ArgumentException("Bad position in TextLine.DeleteText");

			bool bDeleted;
			if (pos1.ChunkIdx == pos2.ChunkIdx)
			{
				// just chop out the text between pos1 and pos2
				DeleteFromChunk(chunk, pos1, pos2, out bDeleted);
				EnsureOneChunk();
				return;
			}

			// otherwise delete the text from each chunk that they span
			// determine the chunk that is at pos2
			ContentChunk chunk2 = ChunkAtPosition(pos2);
			if (chunk2 == null)
				throw new ArgumentException("Bad position in TextLine.DeleteText");

			// remove all chunks in between and to the side of the first and last
			if (pos2.ChunkIdx - pos1.ChunkIdx > 1)
				_chunks.RemoveRange(pos1.ChunkIdx + 1, pos2.ChunkIdx - (pos1.ChunkIdx + 1));
				
			DeleteFromChunk(chunk, pos1, null, out bDeleted);
			// If the first chunk was wholly removed, the list closed up and chunk2 now sits at
			// pos1's index. Otherwise chunk2 is directly after it, because the range in between
			// was already removed.
			if (bDeleted)
				pos2.ChunkIdx = pos1.ChunkIdx;
			else
				pos2.ChunkIdx = pos1.ChunkIdx + 1;
			DeleteFromChunk(chunk2, null, pos2, out bDeleted);
			EnsureOneChunk();
		}

		public void EnsureOneChunk()
		{
		}

		private void DeleteFromChunk(ContentChunk chunk, TextPosition pos1, TextPosition pos2, out bool bDeleted)
		{
			if (pos1 == null && pos2 == null)
				throw new ArgumentException("Bad position in TextLine.DeleteFromChunk");

			int chunkIdx = pos1 == null ? pos2.ChunkIdx : pos1.ChunkIdx;

			if (SpansWholeChunk(chunk, pos1, pos2))
			{
				_chunks.RemoveAt(chunkIdx);
				bDeleted = true;
				return;
			}

			bDeleted = false;
			if (pos1 == null)
				chunk.DeleteText(0, pos2.InChunkIdx);
			else if (pos2 == null)
				chunk.DeleteText(pos1.InChunkIdx, chunk.LastIndex());
			else
				chunk.DeleteText(pos1.InChunkIdx, pos2.InChunkIdx);
		}

		private static bool SpansWholeChunk(ContentChunk chunk, TextPosition pos1, TextPosition pos2)
		{
			// A null end means "to that edge of the chunk". Both ends reaching the edges means the
			// whole chunk goes rather than being emptied.
			return ( pos1 == null || pos1.InChunkIdx <= 0 ) && ( pos2 == null || pos2.InChunkIdx >= chunk.LastIndex() );
		}


		// ----------------------- Layout Methods ---------------------


		public float GetWidth()
		{
			float wd = 0.0f;
			for (int i = 0; i < _chunks.Count; i++)
				wd += GetChunkWidth(_chunks[i], wd);
			return wd;
		}

		public float GetChunkWidth(ContentChunk chunk, float xOfChunk)
		{
			// tab chunks don't know their own width
			if (chunk is TabChunk)
				return _paragraph.OwningContent.WidthToNextTabStop(xOfChunk);
			else
				return chunk.GetWidth();
		}

		public float GetHeightAndDescent(out float descent)
		{
			float hgt = 0.0f;
			descent = 0.0f;
			for (int i = 0; i < _chunks.Count; i++)
			{
				float d;
				float h = _chunks[i].GetHeight(out d);
				// The chunk height includes its descent, so this leaves the ascent. The line is
				// the tallest ascent plus the deepest descent, which may come from different
				// chunks. Example: (20,4) and (16,6) give 16 + 6 = 22.
				h -= d; // adjust to get the max extent above the baseline (height without the descent)
				if (h > hgt)
					hgt = h;
				if (d > descent)
					descent = d;
			}
			return hgt + descent;
		}

		public float GetHeight()
		{
		    float descent;
			return GetHeightAndDescent(out descent);
		}

		public TextLine SplitAt(TextPosition pos)
		{
			ContentChunk chunk = ChunkAtPosition(pos);
			if (chunk == null)
				throw new ArgumentException("Bad position in TextLine.SplitAt");

			// make a new line
			TextLine newLine = new TextLine(_paragraph, null);

			// split the position's chunk, if necessary
			int nextIdx;
			// Position 0 moves the whole chunk to the new line. A position past the last index
			// keeps the whole chunk here. Anything else splits the chunk in two.
			if (pos.InChunkIdx == 0)
				nextIdx = pos.ChunkIdx;
			else if (pos.InChunkIdx > chunk.LastIndex())
				nextIdx = pos.ChunkIdx + 1;
			else
			{
				ContentChunk splitChunk = chunk.SplitAt(pos);
				_chunks.Insert(pos.ChunkIdx+1, splitChunk);
				nextIdx = pos.ChunkIdx+1;
			}

			// close off the contents of newLine with the rest of _chunks
			for (int i = nextIdx; i < _chunks.Count; i++)
			{
				ContentChunk chunk1 = _chunks[i];
				chunk1.OwningLine = newLine;
				newLine._chunks.Add(chunk1);
			}

			// trim _chunks to remove the stuff we have already transfered
			if (_chunks.Count > nextIdx)
				_chunks.RemoveRange(nextIdx, _chunks.Count - nextIdx);

            newLine.EnsureOneChunk();
            EnsureOneChunk();

			return newLine;
		}

		public TextLine SplitAt(float maxWd)
		{
			// Null means the line cannot be split at this width. A zero or negative width always
			// gives null.
			if (maxWd <= 0.0f)
				return null;

			float wd = 0.0f;

			// find the last chunk that fits completely -- stop if we find one that doesn't
			int i;
			for (i = 0; i < _chunks.Count; i++)
			{
				ContentChunk chunk = _chunks[i];
				float wdChunk = GetChunkWidth(chunk, wd);
				if (wd + wdChunk > maxWd)
					break;
				wd += wdChunk;
			}

			// if we ran off the end, return the whole line
			if (i == _chunks.Count)
			{
				TextPosition pos = EndPositionOf();
				return SplitAt(pos);
			}

			// if 'i' is not a splittable chunk, split before the chunk
			ContentChunk tryChunk = _chunks[i];
			if (!tryChunk.CanSplit())
			{
				TextPosition posBefore = StartPositionOf();
				// A too-wide unsplittable first chunk is kept alone on this line even though it
				// overflows, so wrapping still moves forward. If it is the only chunk there is no
				// split.
				if (i == 0)
				{
					if (_chunks.Count > 1)
						posBefore.ChunkIdx = 1;  // split after first chunk
					else
						return null; // We can't split -- no splittable chunks at all!
				}
				else
					posBefore.ChunkIdx = i; // split before failing chunk
				posBefore.InChunkIdx = 0;
				return SplitAt(posBefore);
			}

			// if we can split the chunk with what is left, move that part of the chunk to the next line
			ContentChunk splitChunk = tryChunk.SplitAt(maxWd - wd);
			if (splitChunk != null)
			{
				_chunks.Insert(i+1, splitChunk);
				TextPosition pos = StartPositionOf();
				pos.ChunkIdx = i+1;
				pos.InChunkIdx = 0;
				return SplitAt(pos);
			}


			// otherwise, the chunk cannot be split anymore, so move back from it until we find the place to split...

			// otherwise, find the first preceeding chunk that has a decent format split possibility
			int iLeft = i;
			// Walks left to find a break between chunks that a format split allows. A trailing
			// end-of-sentence chunk is skipped so it stays with the word before it.
			while (iLeft > 0)
			{
				if (!_chunks[iLeft-1].CanSplitForFormat())
				{
					// see if this is a punctuation chunk. If it is, we won't split at the right
					// side of it. You dont want to force punctuation to the next line, but rather
					// keep it with the text that comes before it.
					// Gotta check it here because for some reason CanSplitForFormat is return true on a 
					// period, while the decision align brother says false.  You would expect exclamation 
					// point to yield true as well, but it doesn't.  Decide to fix it here, rather than run the 
					// risk of changing obscure code that works in all cases other than the issue at hand, i.e. 
					// we don't want "hello." to appear on a line by itself after the period if at all possible.
					if (_chunks[iLeft].IsEndSentenceChunk())
						iLeft--;
					else
					{
					// we can't do any splitting in the left anymore

					    TextPosition posBefore = StartPositionOf();
					    posBefore.ChunkIdx = iLeft;
					    posBefore.InChunkIdx = 0;
					    return SplitAt(posBefore);
					}
				}
				else
				{
					iLeft--;
					ContentChunk leftChunk = _chunks[iLeft];
					TextChunk leftTextChunk = TextContent.ToRealTextChunk(leftChunk);
					if (leftTextChunk != null)
					{
						// A left chunk ending in a space allows a clean break right after it.
						if (leftTextChunk.EndsWithSpace())
						{
							TextPosition posBefore = StartPositionOf();
							posBefore.ChunkIdx = iLeft+1;
							posBefore.InChunkIdx = 0;
							return SplitAt(posBefore);
						}
						// A negative width asks the chunk to split at its own left-side boundary.
						splitChunk = leftChunk.SplitAt(-1.0f); // split at left boundary
						if (splitChunk != null)
						{
							_chunks.Insert(iLeft+1, splitChunk);
							TextPosition posBefore = StartPositionOf();
							posBefore.ChunkIdx = iLeft+1;
							posBefore.InChunkIdx = 0;
							return SplitAt(posBefore);
						}
					}
				}
			}
			// In very special circumstances, you can get here without being able to split
			// say you type _this , break the line and then in another line type This ?{comma}e or something to that effect
			// the end result is a line with a chunk that has "This' in it which cannot be split
			// in order to accomodate the comma after he on the previous line
			// so in this special circumstance we will return null and say we cannot split this line

			// before we give up, try cutting the last chunk down to fit the remaining space
			tryChunk = _chunks[i];
			TextChunk lastTextChunk = TextContent.ToRealTextChunk(tryChunk);
			if (lastTextChunk != null)
			{
				splitChunk = lastTextChunk.SplitAtExact(maxWd - wd);
				if (splitChunk != null)
				{
					_chunks.Insert(i + 1, splitChunk);
					TextPosition posBefore = StartPositionOf();
					posBefore.ChunkIdx = i + 1;
					posBefore.InChunkIdx = 0;
					return SplitAt(posBefore);
				}
			}
            
			return null;
		}


		// -------------------- Text Formatting Methods ---------------------

		public void SetTextFormat(TextPosition pos1, TextPosition pos2, TextFormatting format)
		{
			if (pos1 == null)
				pos1 = StartPositionOf();
			if (pos2 == null)
				pos2 = EndPositionOf();

			ContentChunk chunk = ChunkAtPosition(pos1);
			if (chunk == null)
				throw new ArgumentException("Bad position in TextLine.SetTextFormat");

			int nNew;
			if (pos1.ChunkIdx == pos2.ChunkIdx)
			{
				SetChunkTextFormat(chunk, pos1.ChunkIdx, pos1, pos2, format, out nNew);
				return;
			}

			// if spanning more than one chunk..
			// determine the chunk that is at pos2
			ContentChunk chunk2 = ChunkAtPosition(pos2);
			if (chunk2 == null)
				throw new ArgumentException("Bad position in TextLine.SetTextFormat");

			int idx1 = pos1.ChunkIdx;
			int idx2 = pos2.ChunkIdx;
			SetChunkTextFormat(chunk, pos1.ChunkIdx, pos1, null, format, out nNew);
			// Splitting the first chunk inserted nNew chunks after it. The middle range and the
			// last chunk's index must move right by that many. Example: idx2 = 5 with nNew = 2
			// makes the last chunk 7.
			int idx = idx1 + nNew;
			idx2 += nNew;
			for (int i = idx+1; i < idx2; i++)
				_chunks[i].TextFormat = new TextFormatting(format);
			SetChunkTextFormat(chunk2, idx2, null, pos2, format, out nNew);
		}

		void SetChunkTextFormat(ContentChunk chunk, int idx, TextPosition pos1, TextPosition pos2, TextFormatting format, out int nNew)
		{
			nNew = 0;
			// Unsplittable chunks, or ranges covering the whole chunk, change the whole chunk.
			// Otherwise only the covered piece does, and nNew reports how many chunks were
			// inserted.
			if (!chunk.CanSplitForFormat() || 
				((pos1 == null || pos1.InChunkIdx <= 0) &&
				 (pos2 == null || pos2.InChunkIdx >= chunk.LastIndex())) )
			{
				chunk.TextFormat = new TextFormatting(format);
				return;
			}

			// otherwise, split the chunk as needed
			if (pos1 != null && pos1.InChunkIdx > 0)
			{
				ContentChunk chunk1 = chunk.SplitAt(pos1);
				_chunks.Insert(pos1.ChunkIdx+1, chunk1);
				if (pos2 == null || pos2.InChunkIdx - pos1.InChunkIdx >= chunk1.LastIndex())
				{
					// we are done...
					nNew = 1;
					chunk1.TextFormat = new TextFormatting(format);
					return;
				}

				// otherwise, split the second part:
				TextPosition pos = new TextPosition(pos2);
				// pos2 is rebased into chunk1, which begins at pos1.InChunkIdx of the old chunk.
				// It is then bumped by one so the character at pos2 stays in chunk1. Example: pos1
				// at 3 and pos2 at 6 give a split at 4, so old characters 3..6 take the change.
				pos.InChunkIdx -= pos1.InChunkIdx;
				pos.InChunkIdx++;
				ContentChunk chunk2 = chunk1.SplitAt(pos);
				_chunks.Insert(pos1.ChunkIdx+2, chunk2);
				nNew = 2;

				chunk1.TextFormat = new TextFormatting(format);
			}
			else
			{
				// split the second part:
				TextPosition pos = new TextPosition(pos2);
				// pos2 is inclusive, so the split is one past it. chunk keeps 0..pos2 and takes
				// the new format, and the remainder keeps the old one.
				pos.InChunkIdx++;
				ContentChunk chunk1 = chunk.SplitAt(pos);
				chunk.TextFormat = new TextFormatting(format);
				_chunks.Insert(idx+1, chunk1);
				nNew = 1;
			}
		}

		public void SetSpeechStyle(TextPosition pos1, TextPosition pos2, SpeechStyle style)
		{
			if (pos1 == null)
				pos1 = StartPositionOf();
			if (pos2 == null)
				pos2 = EndPositionOf();

			ContentChunk chunk = ChunkAtPosition(pos1);
			if (chunk == null)
				throw new ArgumentException("Bad position in TextLine.SetSpeechStyle");

			int nNew;
			if (pos1.ChunkIdx == pos2.ChunkIdx)
			{
				SetChunkSpeechStyle(chunk, pos1.ChunkIdx, pos1, pos2, style, out nNew);
				return;
			}

			// if spanning more than one chunk..
			// determine the chunk that is at pos2
			ContentChunk chunk2 = ChunkAtPosition(pos2);
			if (chunk2 == null)
				throw new ArgumentException("Bad position in TextLine.SetSpeechStyle");

			int idx1 = pos1.ChunkIdx;
			int idx2 = pos2.ChunkIdx;
			SetChunkSpeechStyle(chunk, pos1.ChunkIdx, pos1, null, style, out nNew);
			// Same index shift as in SetTextFormat: the chunks inserted by the first split push
			// the later indices right.
			int idx = idx1 + nNew;
			idx2 += nNew;
			for (int i = idx + 1; i < idx2; i++)
				_chunks[i].TheSpeechStyle = SpeechStyle.Copy(style);
			SetChunkSpeechStyle(chunk2, idx2, null, pos2, style, out nNew);
		}

		public void ChangeTextFormatting(TextPosition pos1, TextPosition pos2, TextFormatChange changeType, string face, float sz, AtomFontStyle style, Color clr)
		{
			if (pos1 == null)
				pos1 = StartPositionOf();
			if (pos2 == null)
				pos2 = EndPositionOf();

			ContentChunk chunk = ChunkAtPosition(pos1);
			if (chunk == null)
				throw new ArgumentException("Bad position in TextLine.SetTextFormat");

			int nNew;
			if (pos1.ChunkIdx == pos2.ChunkIdx)
			{
				ChangeChunkTextFormat(chunk, pos1.ChunkIdx, pos1, pos2, changeType, face, sz, style, clr, out nNew);
				return;
			}

			// if spanning more than one chunk..
			// determine the chunk that is at pos2
			ContentChunk chunk2 = ChunkAtPosition(pos2);
			if (chunk2 == null)
				throw new ArgumentException("Bad position in TextLine.SetTextFormat");

			int idx1 = pos1.ChunkIdx;
			int idx2 = pos2.ChunkIdx;
			ChangeChunkTextFormat(chunk, pos1.ChunkIdx, pos1, null, changeType, face, sz, style, clr, out nNew);
			// Same index shift as in SetTextFormat: the chunks inserted by the first split push
			// the later indices right.
			int idx = idx1 + nNew;
			idx2 += nNew;
			for (int i = idx+1; i < idx2; i++)
			{
				ContentChunk chunki = _chunks[i];
				ChangeChunkTextFormat(chunki, pos1.ChunkIdx, null, null, changeType, face, sz, style, clr, out nNew);
			}
			ChangeChunkTextFormat(chunk2, idx2, null, pos2, changeType, face, sz, style, clr, out nNew);
		}

		void ChangeChunkTextFormat(ContentChunk chunk, int idx, TextPosition pos1, TextPosition pos2, TextFormatChange changeType, string face, float sz, AtomFontStyle style, Color clr, out int nNew)
		{
			nNew = 0;
			if (!chunk.CanSplitForFormat() || 
				((pos1 == null || pos1.InChunkIdx <= 0) &&
				 (pos2 == null || pos2.InChunkIdx >= chunk.LastIndex())) )
			{
				chunk.TextFormat = DoTextFormatChange(chunk.TextFormat, changeType, face, sz, style, clr);
				return;
			}

			// otherwise, split the chunk as needed
			if (pos1 != null && pos1.InChunkIdx > 0)
			{
				ContentChunk chunk1 = chunk.SplitAt(pos1);
				_chunks.Insert(pos1.ChunkIdx+1, chunk1);
				if (pos2 == null || pos2.InChunkIdx - pos1.InChunkIdx >= chunk1.LastIndex())
				{
					// we are done...
					nNew = 1;
					chunk1.TextFormat = DoTextFormatChange(chunk1.TextFormat, changeType, face, sz, style, clr);
					return;
				}

				// otherwise, split the second part:
				TextPosition pos = new TextPosition(pos2);
				// Same rebasing as in SetChunkTextFormat: subtract where chunk1 starts, then add
				// one so pos2's character stays inside the changed piece.
				pos.InChunkIdx -= pos1.InChunkIdx;
				pos.InChunkIdx++;
				ContentChunk chunk2 = chunk1.SplitAt(pos);
				_chunks.Insert(pos1.ChunkIdx+2, chunk2);
				nNew = 2;

				chunk1.TextFormat = DoTextFormatChange(chunk1.TextFormat, changeType, face, sz, style, clr);
			}
			else
			{
				// split the second part:
				TextPosition pos = new TextPosition(pos2);
				pos.InChunkIdx++;
				ContentChunk chunk1 = chunk.SplitAt(pos);
				chunk.TextFormat = DoTextFormatChange(chunk1.TextFormat, changeType, face, sz, style, clr);
				_chunks.Insert(idx+1, chunk1);
				nNew = 1;
			}
		}

		TextFormatting DoTextFormatChange(TextFormatting oldFormat, TextFormatChange changeType, string face, float sz, AtomFontStyle style, Color clr)
		{
			// modify a copy of the original
			TextFormatting newFormat = new TextFormatting(oldFormat);
			// Flags are applied in this order, so SetSize overrides ChangeSize, and RemoveStyle
			// beats AddStyle for the same style.
			if ((changeType & TextFormatChange.AddStyle) != 0)
				newFormat.FontDescr.SetStyleAttribute(style, true);
			if ((changeType & TextFormatChange.ChangeSize) != 0)
				newFormat.FontDescr.PtSize += sz;
			if ((changeType & TextFormatChange.RemoveStyle) != 0)
				newFormat.FontDescr.SetStyleAttribute(style, false);
			if ((changeType & TextFormatChange.SetColor) != 0)
				newFormat.TheColor = clr;
			if ((changeType & TextFormatChange.SetBackgroundColor) != 0)
				newFormat.BackgroundColor = clr;
			if ((changeType & TextFormatChange.SetFace) != 0)
				newFormat.FontDescr.Name = face;
			if ((changeType & TextFormatChange.SetSize) != 0)
				newFormat.FontDescr.PtSize = sz;

			return newFormat;
		}

		void SetChunkSpeechStyle(ContentChunk chunk, int idx, TextPosition pos1, TextPosition pos2, SpeechStyle style, out int nNew)
		{
			nNew = 0;
			if (!chunk.CanSplitForFormat() || 
				((pos1 == null || pos1.InChunkIdx <= 0) &&
				 (pos2 == null || pos2.InChunkIdx >= chunk.LastIndex())) )
			{
				chunk.TheSpeechStyle = SpeechStyle.Copy(style);
				return;
			}

			// otherwise, split the chunk as needed
			if (pos1 != null && pos1.InChunkIdx > 0)
			{
				ContentChunk chunk1 = chunk.SplitAt(pos1);
				_chunks.Insert(pos1.ChunkIdx+1, chunk1);
				if (pos2 == null || pos2.InChunkIdx - pos1.InChunkIdx >= chunk1.LastIndex())
				{   // we are done...
					nNew = 1;
					chunk1.TheSpeechStyle = SpeechStyle.Copy(style);
					return;
				}

				// otherwise, split the second part:
				TextPosition pos = new TextPosition(pos2);
				// Same rebasing as in SetChunkTextFormat: subtract where chunk1 starts, then add
				// one so pos2's character stays inside the restyled piece.
				pos.InChunkIdx -= pos1.InChunkIdx;
				pos.InChunkIdx++;
				ContentChunk chunk2 = chunk1.SplitAt(pos);
				_chunks.Insert(pos1.ChunkIdx+2, chunk2);
				nNew = 2;

				chunk1.TheSpeechStyle = SpeechStyle.Copy(style);
			}
			else
			{
				// split the second part:
				TextPosition pos = new TextPosition(pos2);
				pos.InChunkIdx++;
				ContentChunk chunk1 = chunk.SplitAt(pos);
				chunk.TheSpeechStyle = SpeechStyle.Copy(style);
				_chunks.Insert(idx+1, chunk1);
				nNew = 1;
			}
		}



		// -------------------- Inline getters ---------------------

		public string CharacterAt(TextPosition pos)
		{
			ContentChunk chunk = ChunkAtPosition(pos);
			if (chunk == null)
				return String.Empty;
		
			return chunk.CharacterAt(pos.InChunkIdx);
		}


		public TextFormatting TextFormatAt(TextPosition pos)
		{
			ContentChunk chunk = ChunkAtPosition(pos);
			if (chunk == null)
				return null;
		
			return chunk.TextFormat;
		}

		public SpeechStyle SpeechStyleAt(TextPosition pos)
		{
			ContentChunk chunk = ChunkAtPosition(pos);
			if (chunk == null)
				return null;
		
			return chunk.TheSpeechStyle;
		}

		public string GetText(TextFormatting prevFormat, SpeechStyle prevStyle, TextPosition pos1,
			TextPosition pos2, GetTextType gtType, bool includeFormatting, bool includeCode, bool includeSpeech,
			out TextFormatting outFormat, out SpeechStyle outStyle)
		{
			if (pos1 == null)
				pos1 = StartPositionOf();
			if (pos2 == null)
				pos2 = EndPositionOf();

			ContentChunk chunk = ChunkAtPosition(pos1);
			if (chunk == null)
				throw new ArgumentException("Bad position in TextLine.GetMarkedUpText");

			string sRetVal;
			if (pos1.ChunkIdx == pos2.ChunkIdx)
			{
				// same chunk
				sRetVal = GetChunkText(chunk, prevFormat, prevStyle, pos1.InChunkIdx, pos2.InChunkIdx, gtType, includeFormatting, includeCode, includeSpeech);
				outFormat = chunk.TextFormat;
				outStyle = chunk.TheSpeechStyle;
				return sRetVal;
			}

			ContentChunk chunk2 = ChunkAtPosition(pos2);
			if (chunk2 == null)
				throw new ArgumentException("Bad position in TextLine.GetMarkedUpText");
					
			// first piece
			int lastIdx = chunk.LastIndex();
			sRetVal = GetChunkText(chunk, prevFormat, prevStyle, pos1.InChunkIdx, lastIdx, gtType, includeFormatting, includeCode, includeSpeech);
			// Each piece is marked up relative to the chunk before it, so only changes are
			// emitted.
			prevFormat = chunk.TextFormat;
			prevStyle = chunk.TheSpeechStyle;
			
			// middle pieces
			for (int i = pos1.ChunkIdx+1; i < pos2.ChunkIdx; i++)
			{
				ContentChunk chunki = _chunks[i];
				sRetVal += GetChunkText(chunki, prevFormat, prevStyle, 0, chunki.LastIndex(), gtType, includeFormatting, includeCode, includeSpeech);
				prevFormat = chunki.TextFormat;
				prevStyle = chunki.TheSpeechStyle;
			}
			
			// last piece
			sRetVal += GetChunkText(chunk2, prevFormat, prevStyle, 0, pos2.InChunkIdx, gtType, includeFormatting, includeCode, includeSpeech);
			outFormat = chunk2.TextFormat;
			outStyle = chunk2.TheSpeechStyle;
			
			return sRetVal;
		}

		private string GetChunkText(ContentChunk chunk, TextFormatting format, SpeechStyle style, int p1, int p2, GetTextType gtType, 
			bool includeFormatting, bool includeCode, bool includeSpeech)
		{
			string sRetVal = "";
           
			// The style is re-encoded only where it changes from the previous chunk. The old style
			// is closed before the new one opens, and a style chunk emits its own opening.
			if (gtType == GetTextType.Speaking || ((gtType == GetTextType.TextMarkup || gtType == GetTextType.DocumentMarkup) && includeSpeech))
			{
				if (style != chunk.TheSpeechStyle)
				{
					sRetVal += SpeechStyleChunk.EncodeDisableStyle(style);
					
					if (!(chunk is SpeechStyleChunk))
						sRetVal += SpeechStyleChunk.EncodeMarkup(chunk.TheSpeechStyle);
				}
			}
		    
			if (gtType == GetTextType.Speaking)
				return sRetVal + chunk.GetSpeakingText(p1, p2);

			// Plain requests, and code chunks when code is not included, give the raw text with no
			// markup.
			if (gtType == GetTextType.Plain || (!includeCode && chunk is CodeChunk))
				return chunk.GetText(p1, p2);

			if (chunk is SpeechStyleChunk)
			{
				SpeechStyleChunk styleChunk = (SpeechStyleChunk)chunk;
				sRetVal += styleChunk.GetMarkup(format, includeFormatting, includeSpeech);
			}
			else
				sRetVal += chunk.GetMarkedUpText(format, includeFormatting, p1, p2);

			return sRetVal;
		}

		public string GetText(TextPosition pos1, TextPosition pos2)
		{
			TextFormatting format;
			SpeechStyle style;
			return GetText(null, null, pos1, pos2, GetTextType.Plain, false, false, false, out format, out style);
		}

		public string GetSpeakingText(TextPosition pos1, TextPosition pos2, SpeechStyle prevStyle, out SpeechStyle style)
		{
            TextFormatting format;
            return GetText(null, prevStyle, pos1, pos2, GetTextType.Speaking, false, false, false, out format, out style);
		}

		public void AppendLine(TextLine newFragment)
		{
			if (_chunks.Count > 0 && newFragment.Chunks.Count > 0 &&
                TextContent.IsReallyTextChunk(_chunks[_chunks.Count -1]) && TextContent.IsReallyTextChunk(newFragment.Chunks[0]))
			{
				TextChunk prevChunk = _chunks[_chunks.Count -1] as TextChunk;
				TextChunk nextChunk = newFragment.Chunks[0] as TextChunk;
				// Boundary text chunks merge only when they share the same format and style
				// objects.
				if (prevChunk.TextFormat == nextChunk.TextFormat && 
					prevChunk.TheSpeechStyle == nextChunk.TheSpeechStyle)
				{
					// inherit the marker name from the incoming line, if possible.  Otherwise, we
					// we may have a marker name set on the marker text inserted at front of the line, 
					// which will have to be undone
					if (nextChunk.MarkerName != null)
					{
						prevChunk.MarkerName = nextChunk.MarkerName;
						// The marker index is an offset inside nextChunk, so it is shifted by
						// prevChunk's length before the append changes that length. Example: prev
						// "hello" (5) and a marker at 2 in next give 7.
						prevChunk.MarkerIndex = prevChunk.UnicodeText.Length + nextChunk.MarkerIndex;
					}

					prevChunk.AppendText(nextChunk.UnicodeText.Text);
					newFragment.Chunks.RemoveAt(0);
				}
			}
			for (int i = 0; i < newFragment.Chunks.Count; i++)
			{
				ContentChunk chunk = newFragment.Chunks[i];
				chunk.OwningLine = this;
				_chunks.Add(chunk);
			}
		}

		/// <summary>
		/// Pulls chunks from the front of this line, while they fit within needWd, into a new line
		/// for the line above. Returns null when nothing fits.
		/// </summary>
		public TextLine TryWrappingUp(float needWd)
		{
			TextLine newLine = null;
			while (_chunks.Count > 0)
			{
				ContentChunk chunk = _chunks[0];
				// Under plasma coats mode, doing new flow will fail here.
				// The text line may fit, but the chunk widths (which may contain question marks) do not parallel the
				// final coated string. Hence, we may fail to detect a chunk that should move to the next line.  As
				// a result, we will probably get a big off-page ellipsis.  DDL tests pass because they use different
				// font characters for the vowels, and so the coated ssring is wider than the sum of the chunk widths.
				// Essentially, the chunk widths are not additive in coats mode.  This could be fixed, but it might be
				// too time consuming to verify all is well after modification.
				float w = GetChunkWidth(chunk, _paragraph.MaxWidth - needWd);

				bool endSentenceChunk = false;
				ContentChunk eosChunk = null;
				// try to avoid having an end of sentence marker at the left margin when wrapping:
				// keep the eos chunk with the chunk it terminates.
			    if (_chunks.Count > 1)
				{
					eosChunk = _chunks[1];
					if (eosChunk.IsEndSentenceChunk())
					{
						float wNot = GetChunkWidth(_chunks[1], _paragraph.MaxWidth - needWd);
						w += wNot;
						endSentenceChunk = true;
					}
				}

				// The width here includes any trailing end-of-sentence chunk, so that chunk may
				// push the gathered line slightly past needWd on purpose.
				if (w <= needWd)
				{
					if (newLine == null)
						newLine = new TextLine(_paragraph, null);
					newLine._chunks.Add(chunk);
					_chunks.RemoveAt(0);

					// can intentionally make newline go over by one chunk if this chunk is 
					// punctuation
					if (endSentenceChunk)
					{
						newLine._chunks.Add(eosChunk);
						_chunks.RemoveAt(0);
					}
					needWd -= w;
					continue;
                                    }
                    
				// The first chunk that does not fit and cannot split stops the gathering.
				// Everything already gathered goes up, and this chunk and the rest stay.
				if (!chunk.CanSplit())
				{
					// if we encounter a chunk that is bigger than what is left, and that chunk cannot
					// split for wrap, then we just leave all that we have accumulated for the next line
					break;
				}

				// if we encounter a chunk that is bigger than what is left, try to split it:
				// this means the split will occur in the middle of a text chunk!
				ContentChunk splitChunk = chunk.SplitAt(needWd);
				if (splitChunk == null)
				// This happens when a very long textchunk is sandwiched within less than one char in the same line.
					break;
				
				if (newLine == null)
					newLine = new TextLine(_paragraph, null);
				newLine._chunks.Add(chunk);
				chunk.OwningLine = newLine;
				_chunks.RemoveAt(0);
				_chunks.Insert(0, splitChunk);
				break;
			}
			return newLine;
		}

		public ContentChunk NthChunk(int nth)
		{
			if (nth < 0 || nth >= _chunks.Count)
				return null;
			
			return _chunks[nth];
		}

		public bool Resymbolate(bool refetchSymbol)
		{
			bool bRet = false;
			for (int i = 0; i < _chunks.Count; i++)
			{
				if (_chunks[i].Resymbolate(refetchSymbol))
					bRet = true;
			}
			return bRet;
		}

		public void GetLastChunkPos(out int chunkIdx, out int inChunkIdx)
		{
			chunkIdx = _chunks.Count-1;
			inChunkIdx = _chunks[chunkIdx].LastIndex();
		}

		public TextPosition StartPositionOf()
		{
			return new TextPosition(_paragraph.OwningContent, 
				_paragraph.OwningContent.Paragraphs.IndexOf(_paragraph), 
				_paragraph.Lines.IndexOf(this), 0, 0);
		}
		
		public TextPosition EndPositionOf()
		{
			// An empty line has no end position and returns null. Callers comparing against it get
			// false.
			if (_chunks.Count == 0)
				return null;

			ContentChunk chunk = _chunks[_chunks.Count-1];
			return new TextPosition(_paragraph.OwningContent, 
				_paragraph.OwningContent.Paragraphs.IndexOf(_paragraph), 
				_paragraph.Lines.IndexOf(this), _chunks.Count-1, chunk.LastIndex());
		}

		internal TextPosition PosFromX(float x, bool bClosest, out ContentChunk chunkX, out float offX)
		{
			// the heuristic here is: find the chunk that x is in (fudging to the left
			// when x is exactly on a chunk edge).  Then pass x onto the chunk to ask about
			// which position it corresponds to (chunk internals may get fancy here)
			// Finally, return a textposition derived from the formula that takes into account
			// the breakdown of this line into chunks.
			// We really only want a rough bracketing to the character we are in, but
			// there are cases where you want an exact hit on the chunk (when splitting a number)
			// so this function gets a little complicated.  

			// this can happen if we are using a [lin]ePosition instigated all the way back
			// at a chunk that is on another line.
			// theoretically, we want closestness to mean closest to the chunk that contains x,
			// not closest to xEnd even if x is on a next chunk, but in this case we are lost as to
			// the x of the chunk before causing us to pick the last of the chunk containing x.
			//
			// Note: this fudge expects that chunks between us and the next line have been kerned
			// which they would be because another line needed to wrap.
			if (x < 0)
			{
				chunkX = null;
				offX = 0.0f;
				return bClosest ? StartPositionOf() : null;
			}
		
			float wd = 0.0f;
			for (int i = 0; i < Chunks.Count; i++)
			{
				ContentChunk chunki = Chunks[i];
				float w = GetChunkWidth(chunki, wd);
				
				/* BUG FIX: 'n' fix just below: if we find that x lies on a word boundary
				 of two chunks, we have to decide which chunk to position into (think of x as a DRAG point).
				 in the case of a wordwrapping line, 'x' must position into the first chunk and
				 put the caret at the end, because the second word has been wrapped off of the line
				 and has no actual width on this line.
				 8-9-2000
				 */
				if (wd + w > x)
				{
				    // used to cause problems with plus-minus symbol chunk when it starts the line.  Two things happen when you press 
                    // on the plus minus that is coated (like a symbol than contain more than 1 character).
				    // 1. current position is right edge, because the x position appears to be after this chunk
                    // 2. drag still wants caret to go to left edge of next character - this wont work for 2 reasons.
                    //  a. if you press the drag point left, you uncoat the plus minus character, as the tags are reinserted
                    //  b. you position yourself slightly in to the space character at time of insertion.  Therefore the whole thing
				    // gets plus-minus, minus one space and one time in caret position
                    // There was an argument for doing this check before, because if the round-off in the enclosing loop caused us to
				    // think this chunk is complete and the chunk is splittable, we always know the position reaching that calc must
				    // be on in the chunk.  now as we see the next chunk, we now know that this is not where the drag point lands, 
				    // because the pt is left of that chunk, which means in this chunk...
                    if (chunki.CanSplit() || chunki.IsSelectable() || i == Chunks.Count -1 ||  x - wd <= w)
					{
						chunkX = chunki;
						offX = x - wd;
						int idx = chunki.IndexFromX(offX);
						// An index past the chunk's end means the caret is at the start of the
						// next chunk, or at the end of the last chunk.
						if (idx > chunki.LastIndex())
						{
							if (i == Chunks.Count - 1)
								idx = chunki.LastIndex();
							else
							{
								chunki = Chunks[i + 1];
								idx = 0;
							}
						}
						return new TextPosition(chunki, idx);
					}
					else
					{
						chunkX = Chunks[i+1];
						offX = x - wd;
						TextPosition pos = new TextPosition(chunkX, 0);
						chunkX = chunki;
						return pos;
					}
				}
				wd += w;
			}
			chunkX = null;
			offX = 0.0f;
			return bClosest ? EndPositionOf() : null;
		}


		/// <summary>
		/// Chunk indexes below the range map to 0 and indexes past the end map to the full width.
		/// </summary>
		internal float XFromPos(TextPosition pos)
		{
			if (pos.ChunkIdx < 0)
				return 0.0f;
			if (pos.ChunkIdx >= Chunks.Count)
				return GetWidth();

			// sum width of chunks that precede that containing pos
			float x = 0.0f;
			// Preceding widths are accumulated in order so that tab chunks measure from their true
			// x.
			for (int i = 0; i < pos.ChunkIdx; i++)
				x += GetChunkWidth(Chunks[i], x);

			// add width w/i chunk to get usefull x
			return x + Chunks[pos.ChunkIdx].XFromIndex(pos.InChunkIdx);
		}

		internal void AppendEndOfPara(TextFormatting format, SpeechStyle style)
		{
			// Make sure this isn't already there
			if (_chunks.Count > 0 && _chunks[_chunks.Count - 1] is EndOfParaChunk)
				return;

			_chunks.Add(new EndOfParaChunk(this, format, style));
		}


		#endregion

		#region IDisposable Members

		/// <summary>
		/// The finalizer only marks the line disposed. Chunks are disposed only by an explicit
		/// Dispose.
		/// </summary>
		~TextLine()
		{
			Dispose(false);
		}
	
		public void Dispose()
		{
			Dispose(true);
			// Take myself off the finalization queue
			GC.SuppressFinalize(this);
		}
	
		bool _disposed = false;
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					for (int i = 0; i < _chunks.Count; i++)
						_chunks[i].Dispose();
					_chunks.Clear();
					// Capacity 0 releases the list's backing array.
					_chunks.Capacity = 0;
				}
				_disposed = true;
			}
		}

		internal bool CanSplit()
		{
			// one last chunk does not count as lines to split
			int nCount = _chunks.Count;
			if (_chunks[nCount-1] is EndOfParaChunk)
				nCount--;
			if (nCount > 1)
				return true;
			
			// if one last chunk, it must decide
			return _chunks[0].CanSplit();
		}

		#endregion

	}
}
