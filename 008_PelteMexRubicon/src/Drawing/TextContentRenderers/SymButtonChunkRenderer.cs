/*
 * Renders a chunk that pairs its text with a symbol image stacked above or below it, centered
 * horizontally on the wider of the two, or on the widest symbol button when the owner asks for
 * equal widths. Sizes come from the base text measurement plus a symbol height taken from the
 * owner. SetCachedImage builds the symbol bitmap lazily and reuses it until InvalidateCache runs
 * or the vertical scale changes. Draw shifts the text right by SymbolOverhang plus CenteringOffset
 * and the symbol by SymbolUnderhang plus CenteringOffset. GetFullHighlightExtent, IndexFromX and
 * XFromIndex account for that same shift, so highlights and caret positions line up.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.Shapes;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    internal class SymButtonChunkRenderer : TextChunkRenderer, IContentChunkRenderer<SymButtonChunk> 
    {
        private readonly SymButtonChunk _chunk;
        /// <summary>
        /// True once a bitmap has been built for the symbol; InvalidateCache clears it.
        /// </summary>
        private bool _imageValid = false;
        /// <summary>
        /// Vertical scale the cached bitmap was built at; SetCachedImage rebuilds only when a
        /// different vertical scale is requested.
        /// </summary>
        private int _imageMacroScale = 0;
        /// <summary>
        /// Bitmap width divided by its horizontal scale, used as the symbol's layout width.
        /// </summary>
        private float _cachedImageWidth = 0;

        public SymButtonChunkRenderer(SymButtonChunk chunk)
            : base(chunk)
        {
            _chunk = chunk;
        }

        public override void InvalidateCache()
        {
            base.InvalidateCache();
            _imageValid = false;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange> highlights)
        {
            var drawShapeData = new List<IDrawShape>();
            // With the symbol below, text starts at y and the symbol at y plus the text height;
            // with it above, the symbol starts at y and the text at y plus the symbol height.
            var yText = SymbolBelowText() ? y : y + SymbolHeightSetting();
            var ySym = SymbolBelowText() ? y + GetTextHeight() : y;

            var centerOffset = CenteringOffset();

            // The base draw also calls this class's DrawBackground with the shifted x and yText,
            // and that override works back to the chunk's own corner.
            drawShapeData.AddRange(base.Draw(dc, x + SymbolOverhang() + centerOffset, yText, wd, highlights));
            _chunk.OwningTextContent.Owner.GetOptimalImageScale(out var xScale, out var yScale, true);
            // Size queries build the bitmap at scale 1, so an owner scale with a different
            // vertical factor rebuilds it here before the symbol is drawn.
            SetCachedImage(xScale, yScale);

            if (_imageValid)
                DrawSymbol(drawShapeData, dc, _chunk.SymbolRef.CurBitmap, x + SymbolUnderhang() + centerOffset, ySym);
            // A highlighted symbol also gets a black emphasis over the full chunk width, starting
            // at the text row.
            if (_chunk.HighlightSymbol)
                InvertText(drawShapeData, dc, x, yText, GetWidth());
            return drawShapeData;
        }

        public override void DrawBackground(List<IDrawShape> shapeData, AtomDC dc, float x, float y)
        {
            if (_chunk.TextFormat.BackgroundColor.A != 0)
            {
                // A full-range Emphasis always takes the whole-chunk branches of the override, so
                // the empty text and null font are never measured; left comes back as minus the
                // text shift, which puts the rectangle at the chunk's unshifted x.
                GetFullHighlightExtent(dc, "", null, 0, _chunk.LastIndex(), TTSRangeHighlightType.Emphasis, out var left, out var right);
                if (!SymbolBelowText())
                    y -= SymbolHeightSetting(); // SymButtonShape(s) draw with top left corner at specified point; MTXT draws in sym, then text.
                shapeData.Add(new RectDrawShape(new System.Drawing.RectangleF(x + left, y, right - left, GetHeight(out var descent)), _chunk.GetAdjustedColor(_chunk.TextFormat.BackgroundColor), null, 1));
            }
        }

        public float GetTextWidth()
        {
            return base.GetWidth();
        }

        public float GetTextHeight()
        {
            return base.GetHeight(out _);
        }

        public override float GetWidth()
        {
            var txtWidth = GetLocalWidth();
            if (BlankSpace()) return txtWidth; // no symbol, no widening
            // SymbolWidthFromOwner returns -1 unless the owner wants equal widths, and Max then
            // keeps the chunk's own width.
            var widestSymbol = SymbolWidthFromOwner();
            return (float)Math.Max(txtWidth, widestSymbol);
        }

        public override float GetLocalWidth()
        {
            var wOfText = base.GetWidth();
            // Builds the bitmap at scale 1 if nothing is cached; without a valid symbol, the width
            // is the text width alone.
            if (!TryCacheImage(1, 1))
                return wOfText;
            return (float)Math.Max(wOfText, _cachedImageWidth);
        }

        public override float GetHeight(out float descent)
        {
            var hOfText = base.GetHeight(out descent);
            var hOfSym = SymbolHeightSetting();
            var hOfAll = hOfText + hOfSym;
            // The symbol height joins the descent only when the symbol hangs below the text, so
            // the baseline stays on the text row; for example, text 20 high with descent 4 and a
            // 40-pixel symbol below gives height 60 and descent 44.
            if (SymbolBelowText())
                descent += hOfSym;
            return hOfAll;
        }

        protected override bool GetFullHighlightExtent(AtomDC dc, string txt, FontDescr font, int startSel, int endSel, TTSRangeHighlightType hType, out float left, out float right)
        {
            // Bolden returns false with zero extents, so DrawTextHighlights falls back to
            // measuring the selected characters directly.
            if (hType == TTSRangeHighlightType.Bolden)
            {
                left = right = 0;
                return false;
            }

            // A selection that starts at index 0 reaches back by the text shift to the chunk's
            // left edge, and one that ends at the last index reaches GetWidth minus the shift, so
            // a full selection spans exactly GetWidth; inner ends are measured on the text.
            if (startSel > 0)
                left = MeasureDisplayStringWidth(dc, txt.Substring(0, Math.Min(startSel, txt.Length)), font);
            else
                left = -(SymbolOverhang() + CenteringOffset());

            if (endSel >= _chunk.LastIndex())
                right = GetWidth() - (SymbolOverhang() + CenteringOffset());
            else
                right = MeasureDisplayStringWidth(dc, txt.Substring(0, Math.Min(endSel + 1, txt.Length)), font);
            return true;
        }

        private void DrawSymbol(List<IDrawShape> shapeData, AtomDC dc, RefCountedImageProxy image, float x, float y)
        {
            if (image == null)
                return;
            // The bitmap is drawn at the cached layout width and the symbol height setting.
            var hText = SymbolHeightSetting();
            DrawChunkImage(shapeData, dc, image, x, y, _cachedImageWidth, hText);
            if (_chunk.HighlightSymbol)
                HighlightRectangle(shapeData, dc, x, y, image.Width, hText);
        }

        private void InvertText(List<IDrawShape> shapeData, AtomDC dc, float x, float y, float wd)
        {
            TextHighlightRange highlight = new TextHighlightRange(TTSRangeHighlightType.Emphasis, null, null, Color.Black);
            GetHeight(out var descent);
            TextHighlightRangeRenderer.Draw(shapeData, highlight, dc, x, y, wd, GetTextHeight(), "", 0, 0, null);
        }

        private bool TryCacheImage(int scaleX, int scaleY)
        {
            // Builds only into an empty cache, so a bitmap that Draw built at another scale stays
            // in use for these measurements.
            if (!_imageValid)
                SetCachedImage(scaleX, scaleY);
            return _imageValid;
        }

        private void SetCachedImage(int scaleX, int scaleY)
        {
            // If someone asks to change scale, INVALIDATE.
            if (_imageValid && scaleY == _imageMacroScale)
                return;

            // Without a valid symbol reference nothing is built or changed, and _imageValid keeps
            // its previous value.
            if (!SymbolReference.IsValid(_chunk.SymbolRef))
                return;

            float hOfSym = SymbolHeightSetting();
            // Asks for the bitmap by height only, with -1 for the width; the height is rounded to
            // whole pixels before scaling, so 40.6 at scale 2 requests 82.
            var img = _chunk.SymbolRef.InitBitmap(-1, (int)(hOfSym + .5f) * scaleY, ImgSizeFlags.Height, null);
            _imageValid = true;
            _imageMacroScale = scaleY;
            _cachedImageWidth = img != null ? img.Width / scaleX : default; // overestimates, but that lets the text be centered on the image
        }

        private float SymbolHeightSetting()
        {
            // The height comes from an IAtomSymbolatable owner; without one it is the chunk's
            // default when positive, else 40.
            if (_chunk.OwningTextContent == null ||
                _chunk.OwningTextContent.Owner == null ||
                !(_chunk.OwningTextContent.Owner is IAtomSymbolatable symHeight))
            {
                if (_chunk.SymbolateHeightDefault > 0)
                    return _chunk.SymbolateHeightDefault;
                return 40; // this number is readily replaceable, I just wanted it set consistently at one location
            }

            return symHeight.SymbolateHgt; // this is UI's "height"
        }

        private bool SymbolBelowText()
        {
            // Without an IAtomSymbolatable owner, the symbol goes below the text.
            if (_chunk.OwningTextContent == null ||
                _chunk.OwningTextContent.Owner == null ||
                !(_chunk.OwningTextContent.Owner is IAtomSymbolatable symLoc))
                return true;
            return symLoc.SymbolateLoc == SymbolateLocation.OnBottom;
        }

        private float SymbolUnderhang()
        {
            // returns how many pixels the text hangs over the left side of the symbol
            // metric: halfway; if symbol is wider, no underhang
            if (!TryCacheImage(1, 1))
                return 0;
            // Text 50 wide over a 30-wide symbol gives 10, which centers the symbol under the
            // text; SymbolOverhang handles the mirror case, so at most one of the two is nonzero.
            var over = (GetTextWidth() - _cachedImageWidth);
            if (over < 0)
                return 0;
            return over / 2;
        }

        private float SymbolWidthFromOwner()
        {
            // If these are two widths, apparently I need to write an extra variable assignment for readability's sake.
            // A one-liner looks like I'm checking owner's type twice, which I'm not, because I can't capture it first.
            // This looks verbose, but it's effectively one line.
            if (_chunk.OwningTextContent != null &&
                _chunk.OwningTextContent.Owner != null &&
                _chunk.OwningTextContent.Owner is IAtomSymbolatable illWidth &&
                illWidth.SymbolateAllSameWidth)
                return _chunk.OwningTextContent.GetWidestSymButtonWidth();
            // -1 means no shared width applies; CenteringOffset then returns zero, and the Max in
            // GetWidth ignores it.
            return -1;
        }

        public float SymbolOverhang()
        {
            // returns how many pixels the symbol hangs over the right side of the text
            if (!TryCacheImage(1, 1))
                return 0;
            // A 60-wide symbol over 40-wide text gives 10, which shifts the text so it is centered
            // on the symbol.
            var over = _cachedImageWidth - GetTextWidth();
            if (over < 0)
                return 0;
            return over / 2;
        }

        public float CenteringOffset()
        {
            // Some effort to deal with punctuation following a left-symbolate.
            var widestWidth = SymbolWidthFromOwner();
            if (widestWidth <= 0 ||
                BlankSpace())
                return 0;
            // Centers the chunk within the widest symbol button; a widest width of 80 and a local
            // width of 60 give 10.
            return (widestWidth - GetLocalWidth()) / 2;
        }

        public bool BlankSpace()
        {
            // Some chunks may have neither an image nor nonwhitespace characters, and can be treated as invisible, even if they have underlying characters
            if (SymbolReference.IsValid(_chunk.SymbolRef))
                return false;

            var txt = _chunk.GetText(0, -1);
            if (string.IsNullOrEmpty(txt))
                return true;

            // Any non-whitespace character makes the chunk visible; empty or all-whitespace text
            // counts as blank.
            for (int i = 0; i < txt.Length; i++)
            {
                if (!Char.IsWhiteSpace(txt[i]))
                    return false;
            }

            return true;
        }

        public override int IndexFromX(float x)
        {
            // XFromIndex adds both offsets; this mapping reverses it by subtracting both.
            var contentX = x - SymbolOverhang() - CenteringOffset();
            return base.IndexFromX(contentX);
        }

        public override float XFromIndex(int idx)
        {
            // Adds the same shift Draw applies to the text, so positions land on the drawn glyphs.
            return base.XFromIndex(idx) + SymbolOverhang() + CenteringOffset();
        }
    }
}
