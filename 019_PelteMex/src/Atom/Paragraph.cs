/*
 * Holds one paragraph as an ordered list of wrapped lines, each a list of content chunks, with an
 * end-of-paragraph chunk normally closing the last line. Edits, formatting and text queries take
 * positions made of line index, chunk index and in-chunk index, fill in a null start or end with
 * the paragraph's own bounds, and hand the work to each affected line. A range spanning lines is
 * handled as the first line from the start position onward, each middle line whole, and the last
 * line up to the end position. WrapFrom then reflows the lines against widths supplied by the
 * owning content, splitting lines that are too wide and pulling text up from the next line.
 * Positions carry this paragraph's index in the owning content's paragraph list, so start and end
 * positions are null while the paragraph is not in that list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Core;
using Common.Base.DataTypes;

namespace PelteMex.Atom
{
	public class Paragraph : IDisposable
	{
		/// <summary>
		/// Owning content: supplies wrap widths, tab size, the NoWrap switch and the paragraph
		/// index stored in positions; it may be null, which IndexInContent treats as detached.
		/// </summary>
		private TextContent _textContent;
		/// <summary>
		/// Lines in display order; the paragraph's closing chunk is expected as the last chunk of
		/// the last line, which TextFormat, SpeechStyle and GetEndChunk read.
		/// </summary>
		private List<TextLine> _lines;
		/// <summary>
		/// Both constructors copy the formatting they are given, while SetParaFormat stores the
		/// caller's object as is.
		/// </summary>
		private ParaFormatting _formatting;
		/// <summary>
		/// Full width used by CalculateLineX for centering and right alignment; Resize changes it
		/// and rewraps.
		/// </summary>
		private float _maxWidth;
		private bool _isPageBreak;
		private bool _disposed;

        internal bool IsPageBreak
        {
            get { return _isPageBreak; }
            set { _isPageBreak = value; }
        }

		public float MaxWidth
		{
			get { return _maxWidth; }
			set { _maxWidth = value; }
		}

		public ParaFormatting Formatting { get { return _formatting; } }

		/// <summary>
		/// Reads the last chunk of the last line, normally the end-of-paragraph chunk, so the
		/// result is the format that newly typed text at the end would take; throws if that line
		/// has no chunks.
		/// </summary>
		public TextFormatting TextFormat
		{
			get 
			{
				if ((Lines.Count == 0) || (Lines[Lines.Count - 1].Chunks.Count == 0))
				{
					throw new Exception("Bad paragraph in Paragraph.TextFormat");
					// paragraph wasn't initialized.
				}
				int n = Lines[Lines.Count - 1].Chunks.Count;
				return Lines[Lines.Count - 1].NthChunk(n - 1).TextFormat;
			}
		}

		/// <summary>
		/// Same lookup as TextFormat, returning the speech style of the last chunk of the last
		/// line.
		/// </summary>
		public SpeechStyle SpeechStyle
		{
			get 
			{
				if ((Lines.Count == 0) ||
					(Lines[Lines.Count - 1].Chunks.Count == 0))
				{
					throw new Exception("Bad paragraph in Paragraph.TextFormat");
					// paragraph wasn't initialized.
				}
				int n = Lines[Lines.Count - 1].Chunks.Count;
				return Lines[Lines.Count - 1].NthChunk(n - 1).TheSpeechStyle;
			}
		}

		public TextContent OwningContent
		{
			get { return _textContent; }
			set { _textContent = value; }
		}

		public List<TextLine> Lines { get { return _lines; } }


		/// <summary>
		/// A new paragraph starts with exactly one line holding only an end-of-paragraph chunk that
		/// carries the given text format and speech style.
		/// </summary>
		public Paragraph(TextContent content, float wd, ParaFormatting paraForm,
             TextFormatting textForm, SpeechStyle speechStyle)
		{
			_lines = new List<TextLine>();
			_lines.Add(new TextLine(this, null));
			_textContent = content;
			_formatting = new ParaFormatting(paraForm);
			_maxWidth = wd;
			// Put in initial end of para chunk
			TextLine textLine = _lines[0];
			textLine.Chunks.Add(new EndOfParaChunk(textLine, textForm, speechStyle));
		}

		public Paragraph(Paragraph para, TextLine initLine)
		{
			_lines = new List<TextLine>();
			_lines.Add(initLine);
			_textContent = para.OwningContent;
			_formatting = new ParaFormatting(para.Formatting);
			_maxWidth = para.MaxWidth;
			initLine.OwningParagraph = this;
		}

		/// <summary>
		/// The constructor call reads TextFormat and SpeechStyle, so copying throws when the last
		/// line is empty; the placeholder line it creates is then cleared and replaced by deep
		/// copies of every line, each re-parented to the copy.
		/// </summary>
		public Paragraph DeepCopyOf()
		{
			Paragraph para = new Paragraph(_textContent, _maxWidth, _formatting, TextFormat, SpeechStyle);
			para.Lines.Clear();
			if (_lines != null)
			{
				for (int kk = 0; kk < _lines.Count; kk++)
				{
					TextLine ln = _lines[kk].DeepCopyOf();
					ln.OwningParagraph = para;
					para.Lines.Add(ln);
				}
			}
			return para;
		}

		/// <summary>
		/// Insert text at specified position.  Null position means the end of the paragraph.
		/// </summary>
		/// <param name="text">Text to insert</param>
		/// <param name="pos">Position for insertion, null means at end of paragraph</param>
		/// <returns>Returns end position of inserted text</returns>
		public TextPosition InsertText(string text, TextPosition pos)
		{
			if (pos == null)
			{
				pos = EndPositionOf();
			}
			// Only the line index picks the line; the line itself interprets the chunk and
			// in-chunk parts of the position.
			TextLine line = NthLine(pos.LineIdx); // pos.ChunkIdx is not used;
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.InsertText");
			}
			else
			{
				return line.InsertText(text, pos);
			}
		}

		/// <summary>
		/// Same routing as InsertText, but for a ready-made chunk instead of a string.
		/// </summary>
		internal TextPosition InsertChunk(ContentChunk chunk, TextPosition pos)
		{
			if (pos == null)
			{
				pos = EndPositionOf();
			}
			TextLine line = NthLine(pos.LineIdx); // pos.ChunkIdx is not used;
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.InsertChunk");
			}
			else
			{
				return line.InsertChunk(chunk, pos);
			}
		}

		/// <summary>
		/// Null bounds mean the start or end of the paragraph; no rewrap or line merge happens
		/// here, so the surviving first and last lines stay separate.
		/// </summary>
		public void DeleteText(TextPosition pos1, TextPosition pos2)
		{
			if (pos1 == null)
			{
				pos1 = StartPositionOf();
			}
			if (pos2 == null)
			{
				pos2 = EndPositionOf();
			}
			TextLine line = NthLine(pos1.LineIdx);
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.DeleteText");
			}
			else if (pos1.LineIdx == pos2.LineIdx)
			{
				line.DeleteText(pos1, pos2);
			}
			else
			{
				TextLine line2 = NthLine(pos2.LineIdx);
				if (line2 == null)
				{
					throw new ArgumentException("Bad position in Paragraph.DeletText");
				}
				line.DeleteText(pos1, null);
				if ((pos2.LineIdx - pos1.LineIdx) > 1)
				{
					for (int kk = pos1.LineIdx + 1; kk < pos2.LineIdx; kk++)
					{
						_lines[kk].Dispose(); // -- not needed any more
					}
					_lines.RemoveRange(
						pos1.LineIdx + 1, pos2.LineIdx - (pos1.LineIdx + 1));
				}
				line2.DeleteText(null, pos2);
			}
		}

		public void SetTextFormat(TextPosition pos1, TextPosition pos2, TextFormatting format)
		{
			if (pos1 == null)
			{
				pos1 = StartPositionOf();
			}
			// A pos2 equal to the position just before the end is widened to the end, so the
			// end-of-paragraph chunk takes the new format as well and later typing at the end
			// inherits it.
			if ((pos2 == null) || (pos2 == _textContent.PrevPosition(EndPositionOf())))
			{
				// Also detect case where pos2 selects last printable chunk
				pos2 = EndPositionOf();
			}
			TextLine line = NthLine(pos1.LineIdx);
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.SetTextFormat");
			}
			if (pos1.LineIdx == pos2.LineIdx)
			{
				line.SetTextFormat(pos1, pos2, format);
			}
			else
			{
				TextLine line2 = NthLine(pos2.LineIdx);
				if (line2 == null)
				{
					throw new ArgumentException("Bad position in Paragraph.SetTextFormat");
				}
				line.SetTextFormat(pos1, null, format);
				for (int kk = pos1.LineIdx + 1; kk < pos2.LineIdx; kk++)
				{
					_lines[kk].SetTextFormat(null, null, format);
				}
				line2.SetTextFormat(null, pos2, format);
			}
		}

		public void SetSpeechStyle(TextPosition pos1, TextPosition pos2, SpeechStyle style)
		{
			if (pos1 == null)
			{
				pos1 = StartPositionOf();
			}
			if (pos2 == null)
			{
				pos2 = EndPositionOf();
			}
			TextLine line = NthLine(pos1.LineIdx);
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.SetSpeechStyle");
			}
			if (pos1.LineIdx == pos2.LineIdx)
			{
				line.SetSpeechStyle(pos1, pos2, style);
			}
			else
			{
				TextLine line2 = NthLine(pos2.LineIdx);
				if (line2 == null)
				{
					throw new ArgumentException("Bad position in Paragraph.SetSpeechStyle");
				}
				line.SetSpeechStyle(pos1, null, style);
				for (int kk = pos1.LineIdx + 1; kk < pos2.LineIdx; kk++)
				{
					_lines[kk].SetSpeechStyle(null, null, style);
				}
				line2.SetSpeechStyle(null, pos2, style);
			}
		}

		public void ChangeTextFormatting(TextPosition pos1, TextPosition pos2, TextFormatChange changeType,
			string face, float sz, AtomFontStyle style, Color clr)
		{
			if (pos1 == null)
			{
				pos1 = StartPositionOf();
			}
			if (pos2 == null)
			{
				pos2 = EndPositionOf();
			}
            else if (_textContent != null && _textContent.NextPosition(pos2) == EndPositionOf())
            {
            	pos2 = EndPositionOf();
			}
			
			TextLine line = NthLine(pos1.LineIdx);
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.SetTextFormat");
			}
			if (pos1.LineIdx == pos2.LineIdx)
			{
				line.ChangeTextFormatting(pos1, pos2, changeType, face, sz, style, clr);
			}
			else
			{
				TextLine line2 = NthLine(pos2.LineIdx);
				if (line2 == null)
				{
					throw new ArgumentException("Bad position in Paragraph.SetTextFormat");
				}
				line.ChangeTextFormatting(pos1, null, changeType, face, sz, style, clr);
				for (int kk = pos1.LineIdx + 1; kk < pos2.LineIdx; kk++)
				{
					_lines[kk].ChangeTextFormatting(null, null, changeType, face, sz, style, clr);
				}
				line2.ChangeTextFormatting(null, pos2, changeType, face, sz, style, clr);
			}
		}

		public void SetParaFormat(ParaFormatting format)
		{
			_formatting = format;
		}

		/// <summary>
		/// Three cases: adding a bullet to a bulleted paragraph only swaps the character; adding
		/// one to an unbulleted paragraph indents by one tab size; removing one outdents by one tab
		/// size. Removing from an unbulleted paragraph does nothing. wrapped reports whether the
		/// rewrap changed any lines.
		/// </summary>
		public void SetBullet(bool doBullet, char bulletChar, out bool wrapped)
		{
			wrapped = false;
			if (bulletChar == TextContent.NoBulletChar)
			{
				bulletChar = TextContent.DefaultBulletCharacter;
			}
			if (doBullet && _formatting.HasBullet)
			{
				_formatting.BulletChar = bulletChar;
			}
			else if (doBullet)
			{
				_formatting.BulletChar = bulletChar; // must do this before ChangeIndent
				wrapped = ChangeIndent(_textContent.HorzTabSize);
			}
			else if (_formatting.HasBullet)
			{
				_formatting.BulletChar = TextContent.NoBulletChar; // must do this before ChangeIndent
				wrapped = ChangeIndent(-_textContent.HorzTabSize);
			}
		}

		public bool ChangeIndent(float delta)
		{
			float x = _formatting.Indentation + delta;
			if (x < 0)
			{
				x = 0;
			}
			if (x != _formatting.Indentation)
			{
				_formatting.Indentation = x;
				return WrapFrom(0);
			}
			return false;
		}

		/// <summary>
		/// An out-of-range line index yields an empty string rather than an exception.
		/// </summary>
		public string CharacterAt(TextPosition pos) // returns null means string terminator.
		{
			TextLine line = NthLine(pos.LineIdx);
			if (line == null)
			{
				return string.Empty;
			}
			return line.CharacterAt(pos);
		}

		public TextFormatting TextFormatAt(TextPosition pos)
		{
			TextLine line = NthLine(pos.LineIdx);
			if (line == null)
			{
				return null;
			}
			return line.TextFormatAt(pos);
		}

		public SpeechStyle SpeechStyleAt(TextPosition pos)
		{
			TextLine line = NthLine(pos.LineIdx);
			if (line == null)
			{
				return null;
			}
			return line.SpeechStyleAt(pos);
		}

		public string GetText(TextPosition pos1, TextPosition pos2)
		{
			return GetText(null, null, pos1, pos2, GetTextType.Plain, false, false, false, out _, out _);
		}

		public string GetSpeakingText(TextPosition pos1, TextPosition pos2)
		{
			return GetText(null, null, pos1, pos2, GetTextType.Speaking, false, false, false, out _, out _);
		}

		/// <summary>
		/// The indent comes from the content's AllowableLineWidth out value and is added to every
		/// alignment. Example: max width 400, paragraph indentation 20, line width 180, centered
		/// gives (380 - 180) / 2 = 100 plus indent; right gives 200 plus indent; any other
		/// justification gives just the indent.
		/// </summary>
		public float CalculateLineX(TextLine textLine)
		{
			_textContent.AllowableLineWidth(textLine, out float indent);
			float wd = textLine.GetWidth();
			float usableWd = _maxWidth - Formatting.Indentation;
			float xx;
			switch (Formatting.HorzJust)
			{
				case HorizontalJust.Center:
					xx = (usableWd - wd) / 2;
					break;
				case HorizontalJust.Right:
					xx = usableWd - wd;
					break;
				default:
					xx = 0;
					break;
			}
			return xx + indent;
		}

		public TextLine GetFirstLine()
		{
			if (_lines.Count == 0)
			{ // shouldn't happen
				return null;
			}
			else
			{
				return _lines[0];
			}
		}

		public TextLine GetLastLine()
		{
			if (_lines.Count == 0)
			{ // shouldn't happen
				return null;
			}
			else
			{
				return _lines[_lines.Count - 1];
			}
		}

		/// <summary>
		/// Returns null instead of throwing; most callers turn that null into an ArgumentException.
		/// </summary>
		public TextLine NthLine(int nth)
		{
			if ((nth < 0) || (nth >= _lines.Count))
			{
				return null;
			}
			return _lines[nth];
		}

		/// <summary>
		/// returns the text between seltext positions 'pos1' and 'pos2'
		/// </summary>
		/// <param name="prevFormat"></param>
		/// <param name="prevStyle"></param>
		/// <param name="pos1">if null, start of paragraph</param>
		/// <param name="pos2">if null, end of paragraph</param>
		/// <param name="gtType">type of result</param>
		/// <param name="outFormat">out value</param>
		/// <param name="outStyle">out value</param>
		/// <returns></returns>
		public string GetText(
			TextFormatting prevFormat, SpeechStyle prevStyle, 
			TextPosition pos1, TextPosition pos2, GetTextType gtType,
			bool includeFormatting, bool includeCode, bool includeSpeech,
			out TextFormatting outFormat, out SpeechStyle outStyle)
		{
			// The previous format and style are threaded from line to line so that markup for each
			// line is produced relative to where the previous line left off; the out values are
			// those after the last line read.
			if (pos1 == null)
			{
				pos1 = StartPositionOf();
			}
			if (pos2 == null)
			{
				pos2 = EndPositionOf();
			}
			TextLine line = NthLine(pos1.LineIdx);
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.GetTextHelper");
			}

			outFormat = null;
			if (pos1.LineIdx == pos2.LineIdx)
			{
				return GetLineText(line, prevFormat, prevStyle, pos1, pos2, 
					gtType, includeFormatting, includeCode, includeSpeech,
					out outFormat, out outStyle);
			}
			else
			{
				TextLine line2 = NthLine(pos2.LineIdx);
				if (line2 == null)
				{
					throw new ArgumentException("Bad position in Paragraph.GetTextHelper");
				}
				string result = GetLineText(line, prevFormat, prevStyle, pos1, null, 
					gtType, includeFormatting, includeCode, includeSpeech, 
					out outFormat, out outStyle);
				// Carry the first line's ending state forward before reading the next line.
				prevFormat = outFormat;
				prevStyle = outStyle;
				for (int kk = pos1.LineIdx + 1; kk < pos2.LineIdx; kk++)
				{
					result += GetLineText(NthLine(kk), prevFormat, prevStyle, null, null, 
						gtType, includeFormatting, includeCode, includeSpeech, 
						out outFormat, out outStyle);
					prevFormat = outFormat;
					prevStyle = outStyle;
				}
				result += GetLineText(line2, prevFormat, prevStyle, null, pos2, 
					gtType, includeFormatting, includeCode, includeSpeech, 
					out outFormat, out outStyle);
				return result;
			}
		}

		/// <summary>
		/// Only the markup types consume and return both format and style; plain text returns null
		/// for both; speaking text threads only the style; any other type yields an empty string.
		/// </summary>
		private string GetLineText(TextLine line, TextFormatting prevFormat, SpeechStyle prevStyle,
			TextPosition pos1, TextPosition pos2, GetTextType gtType, bool includeFormatting,
			bool includeCode, bool includeSpeech, out TextFormatting outFormat, out SpeechStyle outStyle)
		{
			switch (gtType)
			{
			case GetTextType.TextMarkup:
			case GetTextType.DocumentMarkup:
				return line.GetText(prevFormat, prevStyle, pos1, pos2, gtType,
								includeFormatting, includeCode, includeSpeech, out outFormat, out outStyle);
			case GetTextType.Plain:
				outFormat = null;
				outStyle = null;
				return line.GetText(pos1, pos2);
			case GetTextType.Speaking:
				outFormat = null;
				return line.GetSpeakingText(pos1, pos2, prevStyle, out outStyle);
			default: // should rarely happen
				outFormat = null;
				outStyle = null;
				return "";
			}
		}

		/// <summary>
		/// Linear search of the owning content's paragraph list; -1 means no owner or not in its
		/// list.
		/// </summary>
		private int IndexInContent
		{
			get
			{
				return ((_textContent != null) ? _textContent.Paragraphs.IndexOf(this) : -1);
			}
		}

		public TextPosition StartPositionOf()
		{
			int contentIdx = IndexInContent;
			if (contentIdx < 0 || Lines.Count == 0 || Lines[0].Chunks.Count == 0)
			{
				return null;
			}
			return new TextPosition(_textContent, contentIdx, 0, 0, 0);
		}

		public TextPosition EndPositionOf()
		{
			int contentIdx = IndexInContent;
			if (contentIdx < 0 || Lines.Count == 0)
			{
				return null;
			}
			TextLine line = _lines[_lines.Count - 1];
			if (line.Chunks.Count == 0)
			{
				return null;
			}
			int chunkIdx, charIdx;
			// The last line decides which chunk and offset count as its end.
			line.GetLastChunkPos(out chunkIdx, out charIdx);

			return new TextPosition(_textContent, contentIdx, (_lines.Count - 1),
				chunkIdx, charIdx);
		}

		/// <summary>
		/// Format and style are read before the line is split, so the end-of-paragraph chunk added
		/// to the first half keeps the formatting found at the split point. The lines after the
		/// split line then move, in order, to the new paragraph, which this method does not add to
		/// the owning content.
		/// </summary>
		public Paragraph SplitAt(TextPosition pos)
		{
			TextLine line = NthLine(pos.LineIdx);
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.SplitAt");
			}
			TextFormatting format = TextFormatAt(pos); // save format
			SpeechStyle style = SpeechStyleAt(pos);
			TextLine newLine = line.SplitAt(pos);
			line.AppendEndOfPara(format, style);
			// Create new paragraph that starts with newLine.
			Paragraph newPara = new Paragraph(this, newLine);
			// Transfer the remaining lines from old paragraph
			// to new paragraph.
			while (_lines.Count > (pos.LineIdx + 1))
			{
				TextLine tmpLine = _lines[pos.LineIdx + 1];
				tmpLine.OwningParagraph = newPara;
				newPara.Lines.Add(tmpLine);
				_lines.RemoveAt(pos.LineIdx + 1);
			}
			return newPara;
		}

		/// <summary>
		/// Stores the name and in-chunk offset on the chunk itself, so the marker follows the chunk
		/// when edits or rewrapping renumber lines and chunks; it fails if no chunk exists at the
		/// position.
		/// </summary>
		public bool EmbedPositionMarker(TextPosition pos, string name)
		{
			ContentChunk chunk = ChunkAtPosition(pos);
			if (chunk == null)
			{
				return false;
			}
			chunk.MarkerName = name;
			chunk.MarkerIndex = pos.InChunkIdx;
			return true;
		}

		public TextPosition ExtractPositionMarker(string name)
		{
			// Takes the first chunk carrying the name, in line and chunk order.
			ContentChunk chunk = ChunkFromMarkerName(name);
			if (chunk == null)
			{
				return null;
			}

			// Using this constructor makes it not-null-but-not-attached, not null
			// This allows insertion of new text
			TextPosition markerPos = new TextPosition(chunk, chunk.MarkerIndex);
			// The name is cleared before the attachment check, so a marker can be extracted only
			// once even when the rebuilt position turns out to be unusable.
			chunk.MarkerName = null;
			if (!markerPos.IsAttached)
			{
				return null;
			}
			return markerPos;
		}

		public void Resize(float newWd)
		{
			_maxWidth = newWd;
			RewrapAll();
		}

		public void RewrapAll()
		{
			for (int kk = 1; kk < _lines.Count; kk++)
			{
				_lines[0].AppendLine(_lines[kk]);
			}
			if (_lines.Count > 1)
			{
				_lines.RemoveRange(1, _lines.Count - 1);
			}
			WrapFrom(0);
		}

		/// <summary>
		/// Every line is resymbolated even after one reports a change; the recorded index only
		/// serves as a flag, since any change triggers a full rewrap.
		/// </summary>
		public void Resymbolate(bool refetchSymbol)
		{
			// Tell each line to Resymbolate and remember the first line that changed.
			int wrapNeededIdx = -1;
			for (int kk = 0; kk < _lines.Count; kk++)
			{
				if (_lines[kk].Resymbolate(refetchSymbol) && wrapNeededIdx < 0)
				{
					wrapNeededIdx = kk;
				}
			}

			// Rewrap if any line changed.
			if (wrapNeededIdx >= 0)
			{
				RewrapAll();
			}
		}

		/// <summary>
		/// This should be called when the text is edited and the line is getting too long
		/// or when text preceding this line is getting shorter.
		/// It can also be called when the size of the TextPanel itself is changed.
		/// </summary>
		/// <param name="lineIdx">line to start wrapping in</param>
		/// <returns></returns>
		public bool WrapFrom(int lineIdx)
		{
			// Wrapping is disabled for Button TextContent
			if (_textContent.NoWrap)
			{
				// With wrapping disabled, lines are left exactly as they are and no change is
				// reported.
				return false;
			}

			TextLine line = NthLine(lineIdx);
			if (line == null)
			{
				throw new ArgumentException("Bad position in Paragraph.WrapFrom");
			}

			// This call will attempt to join a soft line that was added by wrapping but
			// has more recently become unnecessary to keep because a space was deleted.
			bool anyChange = TryJoinWithNext(lineIdx);

			// Width of the line being examined is tracked as it goes: after a split it is reduced
			// by the kept part, so the new line's width is known without measuring it again.
			float wd = line.GetWidth();

			// Walks forward from lineIdx; each step either splits the current line, pulls text up
			// from the next line, or moves on, stopping at the last line once it fits.
			for (bool wrapUpNext = false; lineIdx < _lines.Count;)
			{
				line = NthLine(lineIdx);
				if (line == null)
				{
					break;
				}
				if (wrapUpNext)
				{
					wd = line.GetWidth();
				}
				float wrapWd = _textContent.AllowableLineWidth(line);
				// Example: width 500 against an allowed 300; after the split the kept line
				// measures 280, so wd becomes 220 for the inserted line, which is checked next
				// without remeasuring because wrapUpNext is false.
				if (wd > wrapWd && line.CanSplit())
				{
					// start a new line
					TextLine newLine = line.SplitAt(wrapWd);
					if (newLine == null)
					{
						// No usable split point means the rest of the paragraph is left as it is.
						break;
					}
					++lineIdx;
					_lines.Insert(lineIdx, newLine);
					wd -= line.GetWidth();
					wrapUpNext = false;

					anyChange = true;
				}
				else if (lineIdx == _lines.Count - 1)
				{
					// The last line fits, so there is nothing left below it to pull up.
					break;
				}
				else if (wd < wrapWd)
				{
					// wrap up from the next line
					float wdRemaining = wrapWd - wd;
					TextLine nextLine = _lines[lineIdx + 1];
					TextLine line2 = nextLine.TryWrappingUp(wdRemaining);
					wrapUpNext = true;
					if (line2 != null)
					{
						line.AppendLine(line2);
						// A next line that was fully consumed is removed; lineIdx still advances
						// afterward, so each line gets at most one pull-up per pass.
						if (nextLine.Chunks.Count == 0)
						{
							// the next line is used up
							_lines.RemoveAt(lineIdx + 1);
						}

						anyChange = true;
					}
					++lineIdx;
				}
				else
				{
					++lineIdx;
				}
			}
			return anyChange;
		}

		/// <summary>
		/// Try to join the line at 'idx' with the line after it without wrapping.
		/// Check for conditions where join is not possible.
		/// </summary>
		/// <param name="idx">first line to join</param>
		/// <returns>true if 'idx' and 'idx+1' lines are joined</returns>
		private bool TryJoinWithNext(int idx)
		{
			// Check bounds 
			if (idx >= _lines.Count - 1)
			{
				return false;
			}

			// Check if first or second lines are null
			TextLine line1 = _lines[idx];
			TextLine line2 = _lines[idx + 1];
			int chunkCount = line1.Chunks.Count;
			if (line1 == null || chunkCount == 0 || line2.Chunks.Count == 0 ||
				!TextContent.IsReallyTextChunk(line1.Chunks[chunkCount - 1]) ||
				!TextContent.IsReallyTextChunk(line2.Chunks[0]))
			{
				return false;
			}

			// Check if either line ends or starts with a space
			TextChunk tc1 = (TextChunk)line1.Chunks[chunkCount - 1];
			TextChunk tc2 = (TextChunk)line2.Chunks[0];
			if (tc1.EndsWithSpace() || tc2.StartsWithSpace())
			{
				return false;
			}

			// All checks passed, join lines
			line1.AppendLine(line2);
			_lines.RemoveAt(idx + 1);
			return true;
		}

		/// <summary>
		/// Find the chunk at the specified position
		/// </summary>
		/// <param name="pos">position to find</param>
		/// <returns>chunk found, may be null</returns>
		private ContentChunk ChunkAtPosition(TextPosition pos)
		{
			TextLine line = NthLine(pos.LineIdx);
			if (line == null)
			{
				return null;
			}
			return line.NthChunk(pos.ChunkIdx);
		}

		/// <summary>
		/// Linear scan that returns the first chunk whose marker name matches, or null.
		/// </summary>
		private ContentChunk ChunkFromMarkerName(string name)
		{
			for (int ii = 0; ii < Lines.Count; ii++)
			{
				TextLine line = _lines[ii];
				for (int jj = 0; jj < line.Chunks.Count; jj++)
				{
					ContentChunk chunk = line.Chunks[jj];
					if ((chunk.MarkerName != null) && (chunk.MarkerName == name))
					{
						return chunk;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// called by TextContent.AppendParagraph when a paragraph is being joined
		/// or converted to list
		/// </summary>
		internal void RemoveEndPara()
		{
			if (_lines.Count > 0)
			{
				TextLine lastLine = _lines[Lines.Count - 1];
				if (lastLine.Chunks.Count > 0)
				{
					ContentChunk cc = lastLine.Chunks[lastLine.Chunks.Count - 1];
					if (cc is EndOfParaChunk)
					{
						lastLine.Chunks.RemoveAt(lastLine.Chunks.Count - 1);
					}
				}
			}
		}

		/// <summary>
		/// Null when the paragraph is empty or its last chunk is not an end-of-paragraph chunk.
		/// </summary>
		internal EndOfParaChunk GetEndChunk()
		{
			if (_lines.Count > 0)
			{
				TextLine lastLine = _lines[Lines.Count - 1];
				if (lastLine.Chunks.Count > 0)
				{
					return (lastLine.Chunks[lastLine.Chunks.Count - 1] as EndOfParaChunk);
				}
			}
			return null;
		}

		/// <summary>
		/// A null format leaves the chunk's format unchanged, but the style is assigned even when
		/// it is null.
		/// </summary>
		internal void SetEndParaFormat(TextFormatting format, SpeechStyle style)
		{
			EndOfParaChunk endChunk = GetEndChunk();
			if (endChunk != null)
			{
				if (format != null)
				{
					endChunk.TextFormat = format;
				}
				endChunk.TheSpeechStyle = style;
			}
		}

		/// <summary>
		/// Each chunk counts as LastIndex() + 1 characters. Example: chunks with LastIndex 4 and 2,
		/// then a position at offset 1 in the third chunk gives 5 + 3 + 1 = 9; a position that
		/// matches no chunk returns the total count.
		/// </summary>
		public int CharOffsetOf(TextPosition pos)
		{
			int charCount = 0;
			for (int lineIdx = 0; lineIdx < _lines.Count; lineIdx++)
			{
				TextLine textLine = _lines[lineIdx];
				for (int chunkIdx = 0; chunkIdx < textLine.Chunks.Count; chunkIdx++)
				{
					if (lineIdx == pos.LineIdx && chunkIdx == pos.ChunkIdx)
					{
						return (charCount + pos.InChunkIdx);
					}
					charCount += textLine.Chunks[chunkIdx].LastIndex() + 1;
				}
			}
			return charCount;
		}

		/// <summary>
		/// Inverse of CharOffsetOf: with chunks covering offsets 0..4 and 5..7, offset 6 gives
		/// chunk 1 at in-chunk index 1; an offset beyond the last chunk, or a detached paragraph,
		/// gives null.
		/// </summary>
		public TextPosition PositionFromOffset(int posOffset)
		{
			int paraIdx = IndexInContent;
			if (paraIdx < 0)
			{
				return null;
			}

			int charCount = 0;
			for (int lineIdx = 0; lineIdx < _lines.Count; lineIdx++)
			{
				TextLine textLine = _lines[lineIdx];
				for (int chunkIdx = 0; chunkIdx < textLine.Chunks.Count; chunkIdx++)
				{
					ContentChunk chunk = textLine.Chunks[chunkIdx];
					if (charCount + chunk.LastIndex() >= posOffset)
					{
						return new TextPosition(_textContent, paraIdx, lineIdx, chunkIdx, (posOffset - charCount));
					}
					charCount += textLine.Chunks[chunkIdx].LastIndex() + 1;
				}
			}
			return null;
		}

		/// <summary>
		/// More than one line counts as not empty without looking at the lines' contents.
		/// </summary>
		internal bool IsEmpty()
		{
			if (_lines.Count == 0)
			{
				return true;
			}
			else if (_lines.Count > 1)
			{
				return false;
			}

			// Only one line:

			TextLine line = _lines[0];
			if (line.Chunks.Count == 0 || (line.Chunks.Count == 1 && line.Chunks[0] is EndOfParaChunk))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the paragraph text is lowered for a case-insensitive search; the search text is
		/// used as given.
		/// </summary>
		internal bool Find(string srchText, bool bMatchCase, TextPosition startPos, TextPosition endPos,
							out TextPosition startMatch, out TextPosition endMatch)
		{
			if (startPos == null)
			{
				startPos = StartPositionOf();
			}

			if (endPos == null)
			{
				endPos = EndPositionOf();
			}

			// The match index is an offset into the plain text between startPos and endPos, which
			// GetMatchPositions maps back to chunk positions.
			string text = GetText(startPos, endPos);
			if (!bMatchCase)
			{
				text = text.ToLower();
			}

			// Search for the text.
			int idx = text.IndexOf(srchText);
			if (idx < 0)
			{
				startMatch = null;
				endMatch = null;
				return false;
			}
			GetMatchPositions(startPos, idx, srchText.Length, out startMatch, out endMatch);
			return true;
		}

		/// <summary>
		/// Find finds the text - this gets the positions of the text found, but converts to
		/// the smallest chunk (but not completely down to the individual characters).
		/// </summary>
		/// <param name="startMatch"></param>
		/// <param name="endMatch"></param>
		private void GetMatchPositions(TextPosition startPos, int idx, int len,
									out TextPosition startMatch, out TextPosition endMatch)
		{
			// Starting the running offset at minus the in-chunk index lines up whole-chunk text
			// with plain text that began partway into the first chunk. Example: start offset 3 in
			// a chunk of length 7 gives strIdx -3; a match at idx 2 lands at in-chunk index 5.
			int strIdx = -startPos.InChunkIdx;

			startMatch = null;

			for (int lineIdx = startPos.LineIdx; lineIdx < _lines.Count; lineIdx++)
			{
				TextLine lineOfParagraph = NthLine(lineIdx);
				for (int chunkIdx = (lineIdx == startPos.LineIdx) ? startPos.ChunkIdx : 0; chunkIdx < lineOfParagraph.Chunks.Count; chunkIdx++)
				{
					ContentChunk chunkOfParagraph = lineOfParagraph.NthChunk(chunkIdx);
					string s = chunkOfParagraph.GetText(-1, -1);
					if (s != null)
					{
						int lenChunk = s.Length;
						if (startMatch == null)
						{
							if ((strIdx + lenChunk) > idx)
							{
								// Non-text chunks are addressed as a whole, so their in-chunk
								// index is 0.
								int inChunkIdx = (chunkOfParagraph is TextChunk) ? (idx - strIdx) : 0;
								startMatch = new TextPosition(_textContent,
											_textContent.Paragraphs.IndexOf(this),
											lineIdx, chunkIdx, inChunkIdx);
							}
						}
						// The end position points at the match's last character, idx + len - 1,
						// not one past it.
						if ((strIdx + lenChunk) >= (idx + len))
						{
							int inChunkIdx = (chunkOfParagraph is TextChunk) ?
												(idx + (len - 1) - strIdx) : 0;
							endMatch = new TextPosition(_textContent,
											_textContent.Paragraphs.IndexOf(this),
											lineIdx, chunkIdx, inChunkIdx);
							return;
						}
						strIdx += lenChunk;
					}
				}
			}
			// Reached when the match runs past the last chunk; endMatch is null, and startMatch
			// may be null as well.
			endMatch = null;
		}

		~Paragraph() // finalizer
		{
			// The finalizer only marks the object disposed; it does not touch the lines.
			Dispose(false);
		}

		public void Dispose() // implement IDisposable
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes each non-null line, then empties the list and drops its capacity; later calls
		/// do nothing because of the flag.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Dispose or Clear managed resources.
					for (int kk = 0; kk < _lines.Count; kk++)
					{
						if (_lines[kk] != null)
						{
							_lines[kk].Dispose();
						}
					}
					_lines.Clear();
					_lines.Capacity = 0;
				}

				_disposed = true;
			}
		}

		internal void AppendEndPara(TextFormatting tf, SpeechStyle style)
		{
			// Recreates the line list or a first line if either is missing, so an end chunk can be
			// appended to an emptied paragraph.
			if (_lines == null || _lines.Count == 0)
			{
				if (_lines == null)
				{
					_lines = new List<TextLine>();
				}
				_lines.Add(new TextLine(this, ""));
			}

			// This just adds it to existing line, which may not be
			// correct when wrapping but that happens as further text
			// is inserted..
			_lines[0].AppendEndOfPara(tf, style);
		}
	}
}
