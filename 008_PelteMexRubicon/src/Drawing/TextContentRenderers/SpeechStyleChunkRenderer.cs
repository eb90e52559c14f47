/*
 * Draws a speech style chunk as a rectangle built from the style's display colour and black, with
 * a label from the style inset by fixed offsets. CacheDisplay computes the size, label and colour
 * when GetWidth or GetHeight runs while _text is null. Draw only reads those cached values, so a
 * measurement call must come before Draw. InvalidateCache clears _text, which forces a
 * recomputation on the next measurement.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    internal class SpeechStyleChunkRenderer : ContentChunkRenderer<SpeechStyleChunk>
    {
        private const int _maxPointSize = 10;
        /// <summary>
        /// The label's inset from the box corner, also added on both sides of the measured label
        /// size.
        /// </summary>
        private const float _labelOffX = 2f, _labelOffY = 2f;

        private Color _color;
        private string? _text;
        /// <summary>
        /// Zero until CacheDisplay runs, so a Draw before any measurement emits a zero-size box.
        /// </summary>
        private float _cachedWd, _cachedHgt;
        private readonly SpeechStyleChunk _chunk;

        public SpeechStyleChunkRenderer(SpeechStyleChunk chunk) : base(chunk)
        {
            _chunk = chunk;
        }

        public override void InvalidateCache()
        {
            base.InvalidateCache();
            _text = null;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
        {
            // The caller's width is replaced by the cached one.
            wd = _cachedWd;
            float ht = _cachedHgt;
            var shapeData = new List<IDrawShape>();

            shapeData.Add(new RectDrawShape(
                new RectangleF(x, y, wd, ht),
                _chunk.GetAdjustedColor(_color),
                _chunk.GetAdjustedColor(Color.Black)));

            DrawHighlights(shapeData, HighlightDrawTime.BeforeContent, dc, highlights, x, y);

            var font = GrabFont();
            // With no label (no speech style), only the box and highlights are drawn.
            if (_text != null)
                DrawString(shapeData, dc, _text, font, _chunk.GetAdjustedColor(Color.Black), x + _labelOffX, y + _labelOffY);

            DrawHighlights(shapeData, HighlightDrawTime.AfterContent, dc, highlights, x, y, _text, 0, -1, font);

            return shapeData;
        }

        private void CacheDisplay()
        {
            // Without a speech style the box is a blank 20 by 20 beige square. Because _text stays
            // null, each later measurement runs this again and picks up a style once one is set.
            if (_chunk.TheSpeechStyle == null)
            {
                /* Not set yet, leave the dang thing blank */
                _text = null;
                _color = Color.Beige;
                _cachedWd = 20;
                _cachedHgt = 20;

                return;
            }

            _text = _chunk.TheSpeechStyle.DisplayString(2);
            _color = _chunk.TheSpeechStyle.DisplayColor();

            // Uses the format's font on the owner context. A null context or empty label measures
            // 0, which gives a 4 by 4 box, and a label 30 wide and 12 high gives 34 by 16.
            MeasureDisplayString((AtomDC)_chunk.OwnerDC!, _text, GrabFont(), out float wd, out float hgt, out _);

            _cachedWd = wd + (2 * _labelOffX);
            _cachedHgt = hgt + (2 * _labelOffY);
        }

        public override float GetWidth()
        {
            if (_text == null)
                CacheDisplay();

            return _cachedWd;
        }

        public override float GetHeight(out float descent)
        {
            if (_text == null)
                CacheDisplay();

            // The box has no baseline part, so descent is always 0.
            descent = 0;
            return _cachedHgt;
        }

        /// <summary>
        /// Returns the format's own descriptor, not a new one as the base MakeFont does.
        /// </summary>
        private FontDescr GrabFont()
        {
            return _chunk.TextFormat.FontDescr;
        }
    }
}
