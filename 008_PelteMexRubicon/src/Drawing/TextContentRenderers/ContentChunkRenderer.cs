/*
 * Renders one ContentChunk as a list of draw shapes rather than painting to the context directly.
 * Subclasses supply Draw, GetWidth and GetHeight. The base builds shared pieces from those:
 * background and highlight rectangles sized to the chunk's measured box, text and image shapes,
 * and string measurement through the device context. The non-generic interface entry points cast
 * the IAtomDC to AtomDC and forward it, so callers must pass an AtomDC. A typical Draw appends, in
 * this order, background, highlights before content, the content itself, then highlights after
 * content, all into one list.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Core;
using Common.Base.DataTypes;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    public abstract class ContentChunkRenderer<T> : IContentChunkRenderer<T> where T : ContentChunk
    {
        private const float FontDimensionError = 10000f;

        /// <summary>
        /// The chunk being rendered. Subclasses keep their own typed reference to the same object,
        /// while the base reads its TextFormat for background, font and enabled state.
        /// </summary>
        private readonly T _chunk;

        public abstract IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights);

        public abstract float GetWidth();
        public abstract float GetHeight(out float descent);

        protected ContentChunkRenderer(T chunk)
        {
            _chunk = chunk;
        }

        #region "IContentChunkRenderer"
        /// <summary>
        /// The cast throws InvalidCastException when the context is any IAtomDC other than an
        /// AtomDC.
        /// </summary>
        IEnumerable<IDrawShape> IContentChunkRenderer.DrawTo(IAtomDC dc, RectangleF r)
        {
            return DrawTo((AtomDC)dc, r);
        }

        IEnumerable<IDrawShape> IContentChunkRenderer.Draw(IAtomDC dc, float x, float y, float wd, List<TextHighlightRange> highlights)
        {
            return Draw((AtomDC)dc, x, y, wd, highlights);
        }
        #endregion

        /// <summary>
        /// Holds no cache at this level; the image and speech style renderers override it to clear
        /// their own cached state and call through to it.
        /// </summary>
        public virtual void InvalidateCache()
        {
        }

        /// <summary>
        /// A fully transparent background (alpha 0) adds nothing. Otherwise one rectangle goes at
        /// (x, y) sized by GetWidth and GetHeight, so the subclass must be able to measure itself
        /// at this point; the colour passes through GetAdjustedColor first.
        /// </summary>
        public virtual void DrawBackground(List<IDrawShape> shapeData, AtomDC dc, float x, float y)
        {
            Color bg = _chunk.TextFormat.BackgroundColor;
            if (bg.A == 0)
                return;

            var displayBgColor = _chunk.GetAdjustedColor(_chunk.TextFormat.BackgroundColor);

            shapeData.Add(new RectDrawShape(new RectangleF(x, y, GetWidth(), GetHeight(out _)), displayBgColor));
        }

        /// <summary>
        /// Draws nothing by default; the image renderer overrides it to place its bitmap into the
        /// given rectangle.
        /// </summary>
        public virtual IEnumerable<IDrawShape> DrawTo(AtomDC dc, RectangleF r)
        {
            return Enumerable.Empty<IDrawShape>();
        }

        /// <summary>
        /// Overload for the before-content pass: it passes no text or font, with index and length
        /// 0.
        /// </summary>
        protected void DrawHighlights(List<IDrawShape> shapeData, HighlightDrawTime drawTime, AtomDC dc, List<TextHighlightRange>? highlights, float x, float y)
        {
            DrawHighlights(shapeData, drawTime, dc, highlights, x, y, null, 0, 0, null);
        }

        /// <summary>
        /// A null list draws nothing. Each range that reports an intersection with this chunk for
        /// the given draw time goes to TextHighlightRangeRenderer, together with the chunk's
        /// measured width and height and the optional text, index, length and font.
        /// </summary>
        protected void DrawHighlights(List<IDrawShape> shapeData, HighlightDrawTime drawTime, AtomDC dc, List<TextHighlightRange>? highlights, float x, float y, string? text, int idx, int len, FontDescr? font)
        {
            if (highlights == null)
                return;

            foreach (TextHighlightRange tr in highlights)
            {
                if (tr.IntersectsChunk(drawTime, _chunk, out int start, out int end))
                    TextHighlightRangeRenderer.Draw(shapeData, tr, dc, x, y, GetWidth(), GetHeight(out _), text, idx, len, font);
            }
        }

        public virtual float GetLocalWidth()
        {
            return GetWidth();
        }

        /// <summary>
        /// Default hit testing treats the chunk as one unit: every x maps to index 0 and every
        /// index to x 0.
        /// </summary>
        public virtual int IndexFromX(float x)
        {
            return 0;
        }

        public virtual float XFromIndex(int idx)
        {
            return 0.0f;
        }

        public float GetHeight() => GetHeight(out _);

        public static void HighlightRectangle(List<IDrawShape> shapeData, AtomDC dc, float x, float y, float width, float height)
        {
            shapeData.Add(new RectDrawShape(new RectangleF(x, y, width, height), TextContent.HighlightColor));
        }

        #region "Text drawing/layout utilities"
        protected FontDescr MakeFont() => MakeFont(out _);

        /// <summary>
        /// Builds a new FontDescr from the format's name, point size and style, and hands the same
        /// instance back through both the out parameter and the return value.
        /// </summary>
        protected FontDescr MakeFont(out FontDescr descr)
        {
            var chunkFontDescr = _chunk.TextFormat.FontDescr;
            descr = new FontDescr(chunkFontDescr.Name, chunkFontDescr.PtSize, chunkFontDescr.Style);
            return descr;
        }

        // IContentChunkRenderer implementation
        float IContentChunkRenderer.MeasureDisplayStringWidth(IAtomDC dc, string text, FontDescr fontDescr)
        {
            return MeasureDisplayStringWidth((AtomDC)dc, text, fontDescr);
        }

        public float MeasureDisplayStringWidth(AtomDC dc, string text, FontDescr font)
        {
            MeasureDisplayString(dc, text, font, out float wd, out _, out _);
            return wd;
        }

        public static float MeasureDisplayStringHeight(AtomDC dc, string text, FontDescr font, out float descent)
        {
            MeasureDisplayString(dc, text, font, out float wd, out float hgt, out descent);
            return hgt;
        }

        /// <summary>
        /// All outputs start at zero, so a null context or null or empty text yields width, height
        /// and descent of 0 without calling the context; for example, measuring "" gives (0, 0, 0).
        /// </summary>
        public static void MeasureDisplayString(AtomDC dc, string? text, FontDescr? font, out float wd, out float hgt, out float descent)
        {
            descent = 0;
            wd = 0;
            hgt = 0;
            if (dc == null || text == null || text.Length == 0)
                return;

            Rubicon.TextMeasurement measurement = dc.MeasureText(text, (AtomFont)font!);

            wd = measurement.Width;
            hgt = measurement.Height;
            descent = measurement.Descent;
        }

        /// <summary>
        /// A null image adds nothing. Otherwise one image shape covers the given box and is marked
        /// disabled when the chunk is not enabled.
        /// </summary>
        protected void DrawChunkImage(List<IDrawShape> shapeData, AtomDC dc, RefCountedImageProxy? image, float x, float y, float wd, float hgt)
        {
            if (image == null)
                return; /* No valid image, can't draw this one */

            shapeData.Add(new ImageDrawShape()
            {
                Rect = new RectangleF(x, y, wd, hgt),
                ImageSrc = image,
                Disabled = !_chunk.IsChunkEnabled()
            });
        }
        #endregion

        /// <summary>
        /// The chunks can do some of the calcs if they want
        /// </summary>
        public int SplitAt(IAtomDC dc, string text, FontDescr fontDescr, float maxWidth)
        {
            // Forwards to the context's SplitAt with the same arguments; the cast requires an
            // AtomDC.
            return ((AtomDC)dc).SplitAt(text, fontDescr, maxWidth);
        }

        /// <summary>
        /// The chunks can do some of the calcs if they want
        /// </summary>
        public int SplitAtExact(IAtomDC dc, string text, FontDescr fontDescr, float maxWidth)
        {
            // Same as SplitAt but forwards to the context's SplitAtExact.
            return ((AtomDC)dc).SplitAtExact(text, fontDescr, maxWidth);
        }

        #region "Drawing utilities"

        /// <summary>
        /// A null context or null or empty text adds nothing. The text shape's rectangle is the
        /// measured width and height at (x, y), not any width the caller's layout supplies.
        /// </summary>
        public static void DrawString(List<IDrawShape> shapeData, AtomDC dc, string text, FontDescr font, Color txtColor, float x, float y)
        {
            if (dc == null || string.IsNullOrEmpty(text))
                return;

            MeasureDisplayString(dc, text, font, out float wd, out float hgt, out _);

            shapeData.Add(new TextDrawShape()
            {
                Text = text,
                TextColor = txtColor,
                Rect = new RectangleF(x, y, wd, hgt),
                Font = font
            });
        }
        #endregion

        /// <summary>
        /// Ignores idx and draws the whole chunk with no highlights; DrawHighlights treats the null
        /// list as nothing to draw.
        /// </summary>
        internal virtual IEnumerable<IDrawShape> DrawFrom(AtomDC dc, float x, float y, float wd, int idx)
        {
            return Draw(dc, x, y, wd, null!);
        }
    }
}
