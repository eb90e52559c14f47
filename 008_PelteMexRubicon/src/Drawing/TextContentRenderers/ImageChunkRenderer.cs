/*
 * Draws an image chunk from the bitmap held by its SymbolRef. SetCachedImage builds the bitmap
 * lazily, once, at the chunk's draw size times the owner's image scale, and _imageValid records
 * that this has happened. InvalidateCache clears the flag, so the next Draw or DrawTo rebuilds the
 * bitmap. Layout size is DrawWd by DrawHgt with no descent, whatever the bitmap's pixel size.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.LWData;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using System.Drawing;
using PelteMex.Core;

namespace PelteMex.Rubicon.Drawing.TextContentRenderers
{
    /// <summary>
    /// Handles drawing of image chunks.
    /// </summary>
    internal class ImageChunkRenderer : ContentChunkRenderer<ImageChunk>
    {
        private readonly ImageChunk _chunk;
        /// <summary>
        /// False after construction and after InvalidateCache; set to true once InitBitmap has run.
        /// </summary>
        private bool _imageValid;

        public ImageChunkRenderer(ImageChunk chunk) : base(chunk)
        {
            _chunk = chunk;
        }

        public override void InvalidateCache()
        {
            base.InvalidateCache();
            _imageValid = false;
        }

        public override IEnumerable<IDrawShape> Draw(AtomDC dc, float x, float y, float wd, List<TextHighlightRange>? highlights)
        {
            // A suppressed chunk produces no shapes at all, not even highlights.
            if (_chunk.ShouldSuppressDraw)
                return Enumerable.Empty<IDrawShape>();

            var shapeData = new List<IDrawShape>();

            DrawHighlights(shapeData, HighlightDrawTime.BeforeContent, dc, highlights, x, y);

            // Must run before the check below, because it builds the bitmap and sets _imageValid
            // on first use or after invalidation.
            SetCachedImage();

            if (_imageValid)
                DrawChunkImage(shapeData, dc, _chunk.SymbolRef.CurBitmap, x, y, _chunk.DrawWd, _chunk.DrawHgt);

            DrawHighlights(shapeData, HighlightDrawTime.AfterContent, dc, highlights, x, y, null, 0, -1, null);

            return shapeData;
        }

        /// <summary>
        /// An invalid symbol reference returns early and leaves _imageValid false, so Draw adds no
        /// image. Example: with DrawWd 40, DrawHgt 30 and both scales 2, InitBitmap gets 80 by 60,
        /// and Draw then places that bitmap in a 40 by 30 box.
        /// </summary>
        private void SetCachedImage()
        {
            /* No point making the bitmap if the num is not valid */
            if (!SymbolReference.IsValid(_chunk.SymbolRef))
                return;

            // The scale is fetched on every call, even when no rebuild follows.
            _chunk.OwningTextContent!.Owner!.GetOptimalImageScale(out int xScale, out int yScale, read: true);

            /* Ye olde file handles -- we need to update these bitmaps from time to time */
            if (!_imageValid)
            {
                _chunk.SymbolRef.InitBitmap(_chunk.DrawWd * xScale, _chunk.DrawHgt * yScale, ImgSizeFlags.Average, null);
                _imageValid = true;
            }
        }

        /// <summary>
        /// Renders the image chunk
        /// </summary>
        public override IEnumerable<IDrawShape> DrawTo(AtomDC dc, RectangleF r)
        {
            // Unlike Draw, this ignores ShouldSuppressDraw and _imageValid and places CurBitmap in
            // r; DrawChunkImage skips a null bitmap.
            SetCachedImage();

            /*
            * draw the image, relatively easy 
            */
            var shapeData = new List<IDrawShape>();
            DrawChunkImage(shapeData, dc, _chunk.SymbolRef.CurBitmap, r.X, r.Y, r.Width, r.Height);
            return shapeData;
        }

        public override float GetWidth()
        {
            return _chunk.DrawWd;
        }

        public override float GetHeight(out float descent)
        {
            descent = 0;
            return _chunk.DrawHgt;
        }
    }
}
