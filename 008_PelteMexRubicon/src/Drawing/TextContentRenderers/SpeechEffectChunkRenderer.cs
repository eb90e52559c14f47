/*
 * Renders a speech-effect chunk as a bordered box that holds the chunk's effect text. GetWidth and
 * GetHeight fill the cache on first use by measuring that text on the owner's device context and
 * adding padding. Draw then paints the box, the highlights and the label from the cached size and
 * ignores the width it is passed. InvalidateCache clears _text, and a null _text makes the next
 * size query measure again.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Collections.Generic;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    internal class SpeechEffectChunkRenderer : ContentChunkRenderer<SpeechEffectChunk>
    {
        private readonly SpeechEffectChunk _chunk;

        /// <summary>
        /// Fill color for every speech-effect box; CacheDisplay copies it into _color, which Draw
        /// passes through GetAdjustedColor.
        /// </summary>
        private static Color _speechEffectColor = Color.MintCream;

        private Color _color;
        private const int _maxPointSize = 12;
        /// <summary>
        /// Padding on each side of the label: CacheDisplay adds twice these to the measured text,
        /// so a 40 by 12 label gives a 44 by 16 box, and Draw insets the label by the same amount.
        /// </summary>
        private const float _labelOffX = 2;
        private const float _labelOffY = 2;
        private float _cachedWd;
        private float _cachedHgt;
        private string _text;

        public SpeechEffectChunkRenderer(SpeechEffectChunk chunk)
            : base(chunk)
        {
            _chunk = chunk;

        }

        public override void InvalidateCache()
        {
            base.InvalidateCache();
            _text = null;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange> highlights)
        {
            var DrawParams = new List<IDrawShape>();

            // Draw expects a size query to have run CacheDisplay since the last InvalidateCache;
            // until then _text is null, no label is drawn and the box keeps the sizes cached
            // before.
            wd = _cachedWd;
            var hgt = _cachedHgt;

            DrawParams.Add(new RectDrawShape(new RectangleF(x, y, wd, hgt), _chunk.GetAdjustedColor(_color), _chunk.GetAdjustedColor(Color.Black), 1));

            DrawHighlights(DrawParams, HighlightDrawTime.BeforeContent, dc, highlights, x, y);

            var font = MakeFont();

            if (_text != null)
            {
                DrawString(DrawParams, dc, _text, font, _chunk.GetAdjustedColor(Color.Black), x + _labelOffX, y + _labelOffY);
            }

            DrawHighlights(DrawParams, HighlightDrawTime.AfterContent, dc, highlights, x, y, _text, 0, -1, font);

            return DrawParams;
        }

        private void CacheDisplay()
        {
            _text = _chunk.Effect;
            _color = _speechEffectColor;

            var font = MakeFont();

            MeasureDisplayString((AtomDC)_chunk.OwnerDC, _text, font, out var width, out var height, out var descent);

            _cachedWd = width + 2 * _labelOffX;
            _cachedHgt = height + 2 * _labelOffY;
        }

        public override float GetWidth()
        {
            if (_text == null)
            {
                CacheDisplay();
            }
            return _cachedWd;
        }

        public override float GetHeight(out float descent)
        {
            if (_text == null)
            {
                CacheDisplay();
            }
            // Descent is reported as zero, and the whole padded height is returned as the height.
            descent = 0;
            return _cachedHgt;
        }
    }
}
