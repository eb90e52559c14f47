/*
 * Renders a list of atom render data into PNG or JPEG bytes without any UI. GenerateThumbnail
 * makes a white bitmap of the requested size and hands the list to DrawAtomList. DrawAtomList
 * rebuilds the parent/child tree from AtomId and ParentAtomId and draws the roots in ZOrder.
 * DrawAtom recursively applies each atom's offset, scale, rotation and clip, paints the atom
 * through PaintAtom, then draws its children, restoring canvas state afterward. PaintAtom chooses
 * what to paint from the runtime type of the render data and passes most drawing to the shared
 * SkiaShapePainter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Rubicon.Rubicon;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using AtomImageWrap = PelteMex.Atom.AtomImageWrap;

namespace PelteMex.Rubicon.ActivityConverter.Internal.Skia;

/// <summary>
/// Headless thumbnail generation, painted through
/// <see cref="SkiaShapePainter"/>.
/// </summary>
internal sealed class SkiaThumbnailGeneratorService : IThumbnailGeneratorService
{
    private readonly ILogger _logger;
    private readonly SkiaShapePainter _painter;

    public SkiaThumbnailGeneratorService(SkiaTypefaceProvider fonts, ILogger logger)
    {
        if (fonts is null) throw new ArgumentNullException(nameof(fonts));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // The painter receives this instance's DrawAtomList as a callback, along with the fonts
        // and logger, so it keeps a reference back into this service.
        _painter = new SkiaShapePainter(fonts, DrawAtomList, _logger);
    }

    /// <summary>
    /// Returns an empty array, not null, both for a null update and for any rendering or encoding
    /// failure; only the failure is logged, so callers cannot tell the two cases apart from the
    /// result.
    /// </summary>
    public byte[] GenerateThumbnail(IEnumerable<AtomRenderData> update, AtomSizeF size, bool useJpegCompression)
    {
        if (update is null)
            return Array.Empty<byte>();

        // Sizes round up and are kept at least 1, because a bitmap needs positive dimensions:
        // 100.2 x 0 becomes 101 x 1.
        int width = Math.Max(1, (int)Math.Ceiling(size.Width));
        int height = Math.Max(1, (int)Math.Ceiling(size.Height));

        try
        {
            // The bitmap keeps an alpha channel, but the white clear below makes every area that
            // no atom paints white, in both PNG and JPEG output.
            using var bitmap = new SKBitmap(width, height, isOpaque: false);
            // The canvas is disposed at the end of this block, so drawing is finished before the
            // bitmap is turned into an image.
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                DrawAtomList(canvas, update);
            }

            using var image = SKImage.FromBitmap(bitmap);
            using var data = image.Encode(
                useJpegCompression ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png,
                useJpegCompression ? 90 : 100);
            return data.ToArray();
        }
        catch (Exception exception)
        {
            // Any exception from allocation, drawing or encoding ends up here; a warning is logged
            // and the page is treated as having no preview.
            _logger.LogWarning(
                exception,
                "Headless thumbnail rendering failed; page will be saved without a preview.");
            return Array.Empty<byte>();
        }
    }

    private void DrawAtomList(SKCanvas canvas, IEnumerable<AtomRenderData> update)
    {
        // The input is enumerated twice below, so it is materialized once; a List passed in is
        // used as it is.
        var atomRenders = update as List<AtomRenderData> ?? update.ToList();
        if (atomRenders.Count == 0)
            return;

        // Children are grouped per parent id in input order; sorting by ZOrder happens only when
        // they are drawn.
        var renderByParent = new Dictionary<string, List<AtomRenderData>>(StringComparer.Ordinal);
        // The first pass collects every non-empty id so the second pass can tell whether an atom's
        // parent is present in this same list.
        var idsToRender = new HashSet<string>(StringComparer.Ordinal);
        foreach (var atomRender in atomRenders)
        {
            if (!string.IsNullOrEmpty(atomRender.AtomId)) idsToRender.Add(atomRender.AtomId);
        }

        var rootAtomRenders = new List<AtomRenderData>();
        foreach (var atomRender in atomRenders)
        {
            string parentAtomId = atomRender.ParentAtomId;
            // An atom with no parent, or whose parent is missing from the list, is drawn as a root
            // instead of being dropped. Atoms in a parent cycle, including one that names itself
            // as its parent, are never reached from a root and are not drawn.
            if (string.IsNullOrEmpty(parentAtomId) || !idsToRender.Contains(parentAtomId))
            {
                rootAtomRenders.Add(atomRender);
                continue;
            }
            if (!renderByParent.TryGetValue(parentAtomId, out var children))
            {
                children = new List<AtomRenderData>();
                renderByParent[parentAtomId] = children;
            }
            children.Add(atomRender);
        }

        // OrderBy is stable, so roots with equal ZOrder keep their input order; a lower ZOrder is
        // drawn first and ends up underneath.
        foreach (var atomRender in rootAtomRenders.OrderBy(a => a.ZOrder))
            DrawAtom(canvas, atomRender, renderByParent);
    }

    private void DrawAtom(
        SKCanvas canvas,
        AtomRenderData atom,
        Dictionary<string, List<AtomRenderData>> childrenByParent)
    {
        // An invisible or hidden atom returns before any drawing, so its whole subtree is skipped
        // too.
        if (!atom.Visible || atom.Hidden)
            return;

        // The save count is restored in finally, so this atom's transform and clip never leak to
        // its siblings, even if painting throws.
        int save = canvas.Save();
        try
        {
            // Children draw in this translated space, so a child's Rect is relative to its
            // parent's origin.
            canvas.Translate(atom.Rect.X, atom.Rect.Y);

            // A zero scale factor is read as 1, which leaves that axis unscaled instead of
            // collapsing it.
            float scaleX = atom.Scale.X == 0f ? 1f : atom.Scale.X;
            float scaleY = atom.Scale.Y == 0f ? 1f : atom.Scale.Y;
            if (scaleX != 1f || scaleY != 1f)
                canvas.Scale(scaleX, scaleY);

            // Rotation is applied after translate and scale, so the atom turns about its own
            // top-left corner.
            if (atom.Rotation != 0f)
                canvas.RotateDegrees(atom.Rotation);

            // The clip is in local, already scaled units with a one-unit margin on each side: a
            // 100 x 40 atom clips to (-1,-1)-(101,41). Intersect means every child is also clipped
            // to all its ancestors.
            canvas.ClipRect(
                new SKRect(-1f, -1f, atom.Rect.Width + 1f, atom.Rect.Height + 1f),
                SKClipOperation.Intersect,
                antialias: false);

            // The atom paints before its children, so its children appear on top of it.
            PaintAtom(canvas, atom);

            // If two atoms share an AtomId, both find the same key here, so each of them draws the
            // whole child list.
            if (!string.IsNullOrEmpty(atom.AtomId)
                && childrenByParent.TryGetValue(atom.AtomId, out var childAtoms))
            {
                foreach (var childAtom in childAtoms.OrderBy(a => a.ZOrder))
                    DrawAtom(canvas, childAtom, childrenByParent);
            }
        }
        finally
        {
            canvas.RestoreToCount(save);
        }
    }

    /// <summary>
    /// Render data of a type not listed here paints nothing, but DrawAtom still draws its children.
    /// Within each case the call order is the layer order, with the earliest call at the bottom.
    /// </summary>
    private void PaintAtom(SKCanvas canvas, AtomRenderData atom)
    {
        switch (atom)
        {
            case LabelRenderData label:
                _painter.Paint(canvas, label.Shapes);
                break;
            case SmartSymRenderData smartSym:
                _painter.Paint(canvas, smartSym.Image);
                break;
            case LineRenderData line:
                _painter.Paint(canvas, line.Line);
                break;
            case ButtonRenderData button:
                _painter.Paint(canvas, button.Background);
                // A button's tiled image is sized from its full Rect, while a page below uses its
                // ClientRect.
                PaintBackgroundImage(canvas, button.BackgroundImage, button.Rect);
                _painter.Paint(canvas, button.GridLines);
                break;
            case PageRenderData page:
                _painter.Paint(canvas, page.Background);
                PaintBackgroundImage(canvas, page.BackgroundImage, page.ClientRect);
                _painter.Paint(canvas, page.GridLines);
                break;
            case CheckboxRenderData checkbox:
                _painter.Paint(canvas, checkbox.Background);
                _painter.Paint(canvas, checkbox.Frame);
                _painter.Paint(canvas, checkbox.Check);
                _painter.Paint(canvas, checkbox.Image);
                break;
            case GroupBoxRenderData groupBox:
                _painter.Paint(canvas, groupBox.HeaderBorder);
                _painter.Paint(canvas, groupBox.HeaderText);
                _painter.Paint(canvas, groupBox.GridLines);
                break;
            case TabControlRenderData tabControl:
                _painter.Paint(canvas, tabControl.ControlBackground);
                _painter.Paint(canvas, tabControl.TabBackground);
                if (tabControl.TabShapes is not null)
                {
                    foreach (var tabShapeData in tabControl.TabShapes)
                    {
                        _painter.Paint(canvas, tabShapeData.TabDrawShapes);
                        // A tab without a smart symbol passes null here.
                        _painter.Paint(canvas, tabShapeData.TabSmartSymbol?.Image);
                    }
                }
                break;
            case TabRenderData tab:
                _painter.Paint(canvas, tab.Background);
                _painter.Paint(canvas, tab.GridLines);
                break;
            case MessageWindowRenderData messageWindow:
                _painter.Paint(canvas, messageWindow.Background);
                _painter.Paint(canvas, messageWindow.Text);
                _painter.Paint(canvas, messageWindow.Misspellings);
                break;
            case VideoRenderData video:
                // The preview image is drawn first, so the video's Background shape is layered
                // over it.
                PaintBackgroundImage(canvas, video.PreviewImage, video.Rect);
                _painter.Paint(canvas, video.Background);
                break;
            case DvScrollbarRenderData scrollbar:
                _painter.Paint(canvas, scrollbar.Shapes);
                break;
            case FreeformButtonRenderData freeform:
                PaintFreeformButton(canvas, freeform);
                _painter.Paint(canvas, freeform.GridLines);
                break;
            case GenericAtomRenderData generic:
                PaintGeneric(canvas, generic);
                break;
        }
    }

    private void PaintBackgroundImage(
        SKCanvas canvas,
        AtomBackgroundImageRenderData? background,
        AtomRect destination)
    {
        if (background?.ImageSrc is null)
            return;

        // Tiling fills a rectangle at the local origin and takes only the destination's width and
        // height, because the canvas is already translated to the atom. A non-tiled image goes to
        // the background's own Rect and ignores destination.
        if (background.WrapMode == AtomImageWrap.Tile)
        {
            _painter.DrawTiledImage(
                canvas,
                background.ImageSrc,
                background.Rect,
                new SKRect(0f, 0f, destination.Width, destination.Height));
        }
        else
        {
            _painter.DrawImage(canvas, background.ImageSrc, background.Rect, disabled: false);
        }
    }

    /// <summary>
    /// Fewer than two points draws nothing. The path is closed back to the first point, so two
    /// points give a zero-area shape that can show only as a stroke.
    /// </summary>
    private void PaintFreeformButton(SKCanvas canvas, FreeformButtonRenderData freeform)
    {
        var points = freeform.Points;
        if (points is null || points.Count < 2)
            return;

        using var builder = new SKPathBuilder();
        builder.MoveTo(points[0].X, points[0].Y);
        for (int i = 1; i < points.Count; i++)
            builder.LineTo(points[i].X, points[i].Y);
        builder.Close();
        using var path = builder.Detach();

        // Fill is drawn before stroke so the outline lies on top. Each paint is disposed right
        // after use, and a null paint skips that pass.
        using (var fill = SkiaPaintFor(freeform.Brush))
        {
            if (fill is not null)
                canvas.DrawPath(path, fill);
        }
        using (var stroke = SkiaStrokeFor(freeform.Pen))
        {
            if (stroke is not null)
                canvas.DrawPath(path, stroke);
        }
    }

    /// <summary>
    /// Draws one rectangle at the local origin, covering the atom's width and height, with its
    /// Border and Background.
    /// </summary>
    private void PaintGeneric(SKCanvas canvas, GenericAtomRenderData generic)
    {
        var borderOutline = new RectDrawShape(
            new AtomRectF(0f, 0f, generic.Rect.Width, generic.Rect.Height),
            generic.Border,
            generic.Background);
        _painter.Paint(canvas, borderOutline);
    }

    /// <summary>
    /// Returns null when the brush is null, has HasFill false or has no Color, and the caller then
    /// skips the fill. The caller owns the returned paint and must dispose it.
    /// </summary>
    private static SKPaint? SkiaPaintFor(Brush? brush)
    {
        if (brush is not { HasFill: true, Color: not null })
            return null;

        var color = brush.Color.Value;
        return new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
            Color = new SKColor(color.R, color.G, color.B, color.A),
        };
    }

    /// <summary>
    /// Follows the same null rules as SkiaPaintFor but checks HasOutLine. StrokeWidth is in the
    /// canvas's current scaled units, and in Skia a width of 0 draws a one-pixel hairline.
    /// </summary>
    private static SKPaint? SkiaStrokeFor(Pen? pen)
    {
        if (pen is not { HasOutLine: true, Color: not null })
            return null;

        var color = pen.Color.Value;
        return new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = pen.Width,
            Color = new SKColor(color.R, color.G, color.B, color.A),
        };
    }
}
