/*
 * Measures and draws a plain run of text from the chunk's display text and font on the owner's
 * device context. Draw layers the background, the before-content highlights, the string and the
 * after-content highlights in that order. The virtual GetFullHighlightExtent lets subclasses widen
 * the highlight and background extents. GetHeight also stores the measured height and descent in
 * protected fields, which DrawTextHighlights refreshes and reads. IndexFromX and XFromIndex
 * convert between pixel offsets and character boundaries by measuring prefixes of the display
 * text.
 */
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    internal class TextChunkRenderer : ContentChunkRenderer<TextChunk>
    {
        private readonly TextChunk _chunk;

        /// <summary>
        /// Last measured height and descent; every GetHeight call that has a device context
        /// rewrites both.
        /// </summary>
        protected float _cachedHgt;
        protected float _cachedDescent;

        public TextChunkRenderer(TextChunk chunk)
            : base(chunk)
        {
            _chunk = chunk;

        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange> highlights)
        {
            var drawParams = new List<IDrawShape>();

            DrawBackground(drawParams, dc, x, y);

            FontDescr fd = MakeFont();
            var txt = _chunk.DisplayText.Text;
            // Highlights drawn before the string sit underneath it.
            DrawTextHighlights(drawParams, HighlightDrawTime.BeforeContent, dc, x, y, highlights, fd, txt);

            DrawString(drawParams, dc, txt, fd, MakeTextColor(), x, y);

            DrawTextHighlights(drawParams, HighlightDrawTime.AfterContent, dc, x, y, highlights, fd, txt);

            return drawParams;
        }

        public override void DrawBackground(List<IDrawShape> shapeData, AtomDC dc, float x, float y)
        {
            if (_chunk.TextFormat.BackgroundColor.A != 0)
            {
                // For the full range, the base extent gives 0 and GetWidth, so the background
                // covers the whole run; subclasses may widen it.
                GetFullHighlightExtent(dc, "", null, 0, _chunk.LastIndex(), TTSRangeHighlightType.Emphasis, out var left, out var right);
                shapeData.Add(new RectDrawShape(new System.Drawing.RectangleF(x + left, y, right - left, GetHeight(out var descent)), _chunk.GetAdjustedColor(_chunk.TextFormat.BackgroundColor), null, 1));
            }
        }

        protected void DrawTextHighlights(List<IDrawShape> shapeData, HighlightDrawTime drawTime, AtomDC dc, float x, float y, List<TextHighlightRange> highlights, FontDescr font, string txt)
        {
            int startAt = 0;
            int endAt = 0;

            if (highlights != null)
            {
                foreach (var highlight in highlights)
                {
                    // IntersectsChunk yields the covered index range inside this chunk, such as
                    // startAt 1 and endAt 2.
                    if (highlight.IntersectsChunk(drawTime, _chunk, out startAt, out endAt))
                    {
                        if (!GetFullHighlightExtent(dc, txt, font, startAt, endAt, highlight.highlightType, out var left, out var right))
                        {
                            // Used when no whole-chunk extent applies: the bounds are prefix
                            // widths, so for the text abc with startAt 1 and endAt 1, left is the
                            // width of a and right is the width of ab.
                            if (startAt > 0)
                                left = MeasureDisplayStringWidth(dc, txt.Substring(0, Math.Min(startAt, txt.Length)), font);
                            else
                                left = 0;
                            right = MeasureDisplayStringWidth(dc, txt.Substring(0, Math.Min(endAt + 1, txt.Length)), font);
                        }
                        // Refreshes _cachedHgt, which is passed next as the highlight height.
                        GetHeight(out var descent);
                        // The highlight covers endAt minus startAt plus one characters.
                        TextHighlightRangeRenderer.Draw(shapeData, highlight, dc, x + left, y, right - left, _cachedHgt, txt, startAt, endAt - startAt + 1, font);
                    }
                }
            }
        }

        public override float GetWidth()
        {
            var dc = (AtomDC)_chunk.OwnerDC;
            if (dc == null)
            {
                // Without a device context nothing can be measured, so the width falls back to
                // zero.
                return 0;
            }
            return MeasureDisplayStringWidth(dc, _chunk.DisplayText.Text, _chunk.TextFormat.FontDescr);
        }

        public override float GetHeight(out float descent)
        {
            var dc = (AtomDC)_chunk.OwnerDC;
            if (dc == null)
            {
                descent = 0;
                return 0;
            }

            _cachedHgt = MeasureDisplayStringHeight(dc, _chunk.DisplayText.Text, _chunk.TextFormat.FontDescr, out _cachedDescent);
            descent = _cachedDescent;
            return _cachedHgt;
        }


        protected virtual bool GetFullHighlightExtent(AtomDC dc, string txt, FontDescr font, int startSel, int endSel, TTSRangeHighlightType hType, out float left, out float right)
        {
            // This function is only for cases where the display text does not align 1:1 w/ the underlying text.
            // Returns true if the extent of the highlighting should cover the entire text for this chunk.
            // For example, if the highlighting was on the very first part of a ContractionChunk, this would
            // return true to indicate that the entire ContractionChunk should be highlighted.
            if (startSel != 0 || endSel != _chunk.LastIndex())
            {
                left = right = 0;
                return false;
            }

            left = 0;
            right = GetWidth();
            return true;
        }

        protected virtual Color MakeTextColor()
        {
            return _chunk.GetAdjustedColor(_chunk.TextFormat.TheColor);
        }

        internal override IEnumerable<IDrawShape> DrawFrom(AtomDC dc, float x, float y, float wd, int idx)
        {
            var drawShapeData = new List<IDrawShape>();
            var underText = _chunk.GetText(0, -1);
            // An index at or past the end of the underlying text draws nothing.
            if (idx >= underText.Length)
                return drawShapeData;

            var text = _chunk.DisplayText;

            if  (_chunk.TextFormat.BackgroundColor.A != 0)
            {
                // The background loses the prefix width truncated to whole pixels, so a width of
                // 100 with a 33.7 prefix leaves 67.
                var newWd = GetWidth();
                if (idx > 0)
                    newWd -= (int)MeasureDisplayStringWidth(dc, text.Substring(0, idx), _chunk.TextFormat.FontDescr);
                drawShapeData.Add(new RectDrawShape(new RectangleF(x, y, newWd, GetHeight(out var descent)), _chunk.TextFormat.BackgroundColor, null, 1));
            }

            // Draws the text from idx onward starting at x, so the caller passes the x of that
            // character.
            DrawString(drawShapeData, dc, text.Substring(idx), _chunk.TextFormat.FontDescr, _chunk.TextFormat.TheColor, x, y);
            return drawShapeData;
        }

        public override int IndexFromX(float x)
        {
            var dc = (AtomDC)_chunk.OwnerDC;
            if (dc == null)
            {
                return 0;
            }
            // Points left of the run map to index 0, and points past its width map to the last
            // character index.
            if (x < 0)
                return 0;
            if (x > GetWidth())
                return _chunk.DisplayText.Length - 1;

            var txt = _chunk.DisplayText;

            // Binary search over prefix lengths for the boundary whose width matches x; mid holds
            // the width at the last probe, and bLast records whether that probe fell left of x.
            int a = 0;
            int b = txt.Length - 1;

            int i = 0;
            float mid = 0;
            bool bLast = false;

            while (a <= b)
            {
                i = (a + b) / 2;
                float width = MeasureDisplayStringWidth(dc, txt.Substring(0, i), _chunk.TextFormat.FontDescr);
                mid = width;
                if (width == x)
                {
                    bLast = false;
                    break;
                }
                else if (width > x)
                {
                    bLast = false;
                    b = i - 1;
                }
                else
                {
                    bLast = true;
                    a = i + 1;
                }
            }
            // The search stops beside x, so the nearer boundary is picked: for abcd with 10-pixel
            // characters and x at 24, the last probe is i 3 at 30, boundary 2 is at 20, and 4 is
            // less than 6, so 2 is returned.
            if (bLast)
            {
                // When the left-side probe is already the last character index, the result steps
                // past it to the display length.
                if (i < txt.Length - 1)
                {
                    int nWidthLastChar = (int)MeasureDisplayStringWidth(dc, txt.Substring(0, i + 1), _chunk.TextFormat.FontDescr);

                    if (nWidthLastChar - x < x - mid)
                    {
                        ++i;
                    }
                }
                else
                    ++i;
            }
            else if (i > 0)
            {
                int nWidthRight = (int)MeasureDisplayStringWidth(dc, txt.Substring(0, i - 1), _chunk.TextFormat.FontDescr);
                if (x - nWidthRight < mid - x)
                {
                    --i;
                }
            }
            return i;
        }

        public override float XFromIndex(int idx)
        {
            // The index is clamped: 0 and below map to the left edge, and the display length and
            // beyond map to the full width.
            if (idx <= 0)
                return 0;
            if (idx >= _chunk.DisplayText.Length)
                return GetWidth();
            var dc = (AtomDC)_chunk.OwnerDC;
            if (dc == null)
            {
                return 0;
            }
            return MeasureDisplayStringWidth(dc, _chunk.DisplayText.Substring(0, idx), _chunk.TextFormat.FontDescr);
        }

    }
}
