using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using Svg.Skia;

namespace PelteMex.Rubicon.ActivityConverter.Internal.Skia;

/// <summary>
/// Paints decoded shape primitives onto an SKCanvas. Colors arrive as System.Drawing.Color and are
/// converted as they are, and fonts are resolved through the typeface provider.
/// </summary>
internal sealed class SkiaShapePainter
{
    private readonly SkiaTypefaceProvider _fonts;
    private readonly ILogger _logger;
    private readonly Action<SKCanvas, IEnumerable<AtomRenderData>> _drawAtomList;
    private bool _imageFailureLogged;

    public SkiaShapePainter(SkiaTypefaceProvider fonts, Action<SKCanvas, IEnumerable<AtomRenderData>> drawAtomList, ILogger logger)
    {
        _fonts = fonts ?? throw new ArgumentNullException(nameof(fonts));
        _drawAtomList = drawAtomList ?? throw new ArgumentNullException(nameof(drawAtomList));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public void Paint(SKCanvas canvas, IEnumerable<IDrawShape>? shapes)
    {
        if (shapes is null)
            return;
        foreach (IDrawShape shape in shapes)
            Paint(canvas, shape);
    }

    public void Paint(SKCanvas canvas, IDrawShape? shape)
    {
        switch (shape)
        {
            case null: return;
            case TextDrawShape text: DrawText(canvas, text); break;
            case ImageDrawShape image: DrawImage(canvas, image.ImageSrc, image.Rect, image.Disabled); break;
            case RectDrawShape rect: DrawRect(canvas, rect); break;
            case LineDrawShape line: DrawLine(canvas, line); break;
            case EllipseDrawShape ellipse: DrawEllipse(canvas, ellipse.Rect, ellipse.Fill, ellipse.Outline); break;
            case CircleDrawShape circle: DrawCircle(canvas, circle); break;
            case ArcDrawShape arc: DrawArc(canvas, arc); break;
            case BezierDrawShape bezier: DrawBezier(canvas, bezier); break;
            case PathDrawShape path: DrawPath(canvas, path); break;
            case AtomDrawShape atom:
                if (atom.RenderData is not null)
                    _drawAtomList(canvas, atom.RenderData);
                break;
        }
    }

    /// <summary>
    /// Draws the image contained in rect; drawing stretches the source to the rect size.
    /// SVG data is rasterized at the rect size; other images are decoded by Skia.
    /// Disabled images are drawn at half opacity.
    /// </summary>
    public void DrawImage(SKCanvas canvas, RefCountedImageProxy? imageSrc, AtomRectF rect, bool disabled)
    {
        if (imageSrc is null || rect.Width <= 0 || rect.Height <= 0)
            return;
        using var bitmap = DecodeImage(imageSrc, rect);
        if (bitmap is null)
            return;
        var destination = new SKRect(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
        // The white color only carries alpha for the image draw; 128 dims disabled images to about
        // half opacity.
        using var paint = new SKPaint { IsAntialias = true, Color = SKColors.White.WithAlpha(disabled ? (byte) 128 : (byte) 255) };
        // Marking the bitmap immutable before wrapping it lets the image share its pixels instead
        // of copying them.
        bitmap.SetImmutable();
        using var image = SKImage.FromBitmap(bitmap);
        // The device mapping includes the stretch from bitmap pixels to the destination, so the
        // sampling choice sees the real on-screen scale; a 200 px bitmap drawn into a 100-unit
        // rect under identity gives 0.5 and so mipmaps.
        var imageToDevice = canvas.TotalMatrix.PreConcat(SKMatrix.CreateScale(destination.Width / bitmap.Width, destination.Height / bitmap.Height));
        canvas.DrawImage(image, destination, SkiaSampling.ForImageToDevice(imageToDevice), paint);
    }

    private void DrawText(SKCanvas canvas, TextDrawShape text)
    {
        if (string.IsNullOrEmpty(text.Text) || text.Font is null)
            return;
        var font = text.Font;
        using var paint = new SKPaint { IsAntialias = true, Color = Sk(text.TextColor) };
        using var skiaFont = new SKFont(_fonts.Resolve(font.Family), font.Size)
        {
            Edging = SKFontEdging.Antialias,
            Embolden = font.Style.HasFlag(AtomFontStyle.Bold),                // bold via synthetic weight
            SkewX = font.Style.HasFlag(AtomFontStyle.Italic) ? -0.25f : 0f    // italic via slant
        };
        var metrics = skiaFont.Metrics;
        // Ascent is negative in Skia, so subtracting it moves the baseline down from the box top
        // by the ascent height.
        float baseline = text.Rect.Y - metrics.Ascent;          // TextRect.Y is the top of the text box
        canvas.DrawText(text.Text, text.Rect.X, baseline, SKTextAlign.Left, skiaFont, paint);
        if ((font.Style & (AtomFontStyle.Underline | AtomFontStyle.Strikeout)) != 0)
        {
            float width = skiaFont.MeasureText(text.Text);
            // Decoration thickness tracks the font size with a floor of one unit; a 20-point font
            // gets 1.2.
            using var stroke = new SKPaint { IsAntialias = true, Color = Sk(text.TextColor), StrokeWidth = Math.Max(1f, font.Size * 0.06f) };
            if (font.Style.HasFlag(AtomFontStyle.Underline))
            {
                float y = baseline + font.Size * 0.1f;
                canvas.DrawLine(text.Rect.X, y, text.Rect.X + width, y, stroke);
            }
            if (font.Style.HasFlag(AtomFontStyle.Strikeout))
            {
                float y = baseline - font.Size * 0.3f;              // x-height center approximation
                canvas.DrawLine(text.Rect.X, y, text.Rect.X + width, y, stroke);
            }
        }
    }

    private void DrawRect(SKCanvas canvas, RectDrawShape rect)
    {
        // With no outline the inset is zero and the fill covers the full rect.
        float inset = (rect.Outline?.Width ?? 0f) / 2f;         // inset by half the stroke so the outline stays inside the rect
        var bounds = new SKRect(rect.Rect.X + inset, rect.Rect.Y + inset, rect.Rect.X + rect.Rect.Width - inset, rect.Rect.Y + rect.Rect.Height - inset);
        // The fill is drawn before the stroke so the outline stays on top.
        using var fill = CreateFillPaint(rect.Fill, rect.Rect);
        if (fill is not null)
            canvas.DrawRect(bounds, fill);
        using var stroke = CreateStrokePaint(rect.Outline);
        if (stroke is not null)
            canvas.DrawRect(bounds, stroke);
    }

    private void DrawLine(SKCanvas canvas, LineDrawShape line)
    {
        using var stroke = CreateStrokePaint(line.Pen);
        if (stroke is null)
            return;
        canvas.DrawLine(line.Start.X, line.Start.Y, line.End.X, line.End.Y, stroke);
    }

    private void DrawEllipse(SKCanvas canvas, AtomRectF rect, Brush? fill, Pen? outline)
    {
        var bounds = new SKRect(rect.X, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
        using (var fillPaint = CreateFillPaint(fill, rect))
        {
            if (fillPaint is not null)
                canvas.DrawOval(bounds, fillPaint);
        }
        using var stroke = CreateStrokePaint(outline);
        if (stroke is not null)
            canvas.DrawOval(bounds, stroke);
    }

    private void DrawCircle(SKCanvas canvas, CircleDrawShape circle)
    {
        var bounds = new AtomRectF(circle.Center.X - circle.Radius, circle.Center.Y - circle.Radius, circle.Radius * 2f, circle.Radius * 2f);
        using (var fill = CreateFillPaint(circle.Fill, bounds))
        {
            if (fill is not null)
                canvas.DrawCircle(circle.Center.X, circle.Center.Y, circle.Radius, fill);
        }
        using var stroke = CreateStrokePaint(circle.Outline);
        if (stroke is not null)
            canvas.DrawCircle(circle.Center.X, circle.Center.Y, circle.Radius, stroke);
    }

    private void DrawArc(SKCanvas canvas, ArcDrawShape arc)
    {
        var rect = new SKRect(arc.Rect.X, arc.Rect.Y, arc.Rect.X + arc.Rect.Width, arc.Rect.Y + arc.Rect.Height);
        using (var fill = CreateFillPaint(arc.Brush, arc.Rect))
        {
            if (fill is not null)
                canvas.DrawArc(rect, arc.StartAngle, arc.SweepAngle, true, fill);
        }
        using var stroke = CreateStrokePaint(arc.Pen);
        if (stroke is not null)
            canvas.DrawArc(rect, arc.StartAngle, arc.SweepAngle, false, stroke);
    }

    private void DrawBezier(SKCanvas canvas, BezierDrawShape bezier)
    {
        using var builder = new SKPathBuilder();
        builder.MoveTo(bezier.P1.X, bezier.P1.Y);
        builder.CubicTo(bezier.P2.X, bezier.P2.Y, bezier.P3.X, bezier.P3.Y, bezier.P4.X, bezier.P4.Y);
        using var path = builder.Detach();
        // With no bounds a gradient brush here relies on its own rect; otherwise the gradient
        // spans an empty rect.
        using (var fill = CreateFillPaint(bezier.Brush, AtomRectF.Empty))
        {
            if (fill is not null)
                canvas.DrawPath(path, fill);
        }
        using var stroke = CreateStrokePaint(bezier.Pen);
        if (stroke is not null)
            canvas.DrawPath(path, stroke);
    }

    private void DrawPath(SKCanvas canvas, PathDrawShape path)
    {
        if (string.IsNullOrEmpty(path.Path))
            return;
        using var skPath = SKPath.ParseSvgPathData(path.Path);
        if (skPath is null)
            return;
        using (var fill = CreateFillPaint(path.Fill, path.Bounds))
        {
            if (fill is not null)
                canvas.DrawPath(skPath, fill);
        }
        using var stroke = CreateStrokePaint(path.Outline);
        if (stroke is not null)
            canvas.DrawPath(skPath, stroke);
    }

    /// <summary>
    /// Creates a fill paint from a decoded brush. A null GradientColor or ThemeGradient.None keeps the
    /// flat Color fill (the common case), and so gradient brushes degrade to flat rather than failing.
    /// SKPaint is a native-backed type; the caller owns the returned paint.
    /// </summary>
    private static SKPaint? CreateFillPaint(Brush? brush, AtomRectF bounds)
    {
        // A brush without a base color paints nothing, even when it names a gradient color.
        if (brush?.Color is null)
            return null;
        var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill };
        // A brush rect, when present, overrides the shape bounds as the gradient extent.
        var gradientRect = brush.Rect ?? bounds;
        var shader = TryCreateGradient(brush, gradientRect);
        if (shader is not null)
            paint.Shader = shader;
        else
            paint.Color = Sk(brush.Color.Value);
        return paint;
    }

    private static SKShader? TryCreateGradient(Brush brush, AtomRectF rect)
    {
        // Both colors are needed for a gradient; anything else falls back to the flat color.
        if (brush.Gradient == ThemeGradient.None || brush.GradientColor is null || brush.Color is null)
            return null;
        var from = Sk(brush.Color.Value);
        var to = Sk(brush.GradientColor.Value);
        SKPoint start;
        SKPoint end;
        SKColor startColor;
        SKColor endColor;
        switch (brush.Gradient)
        {
            case ThemeGradient.Right:
                start = new SKPoint(rect.X, rect.Y);
                end = new SKPoint(rect.X + rect.Width, rect.Y);
                startColor = from;
                endColor = to;
                break;
            case ThemeGradient.Left:
                start = new SKPoint(rect.X, rect.Y);
                end = new SKPoint(rect.X + rect.Width, rect.Y);
                startColor = to;
                endColor = from;
                break;
            case ThemeGradient.Down:
                start = new SKPoint(rect.X, rect.Y);
                end = new SKPoint(rect.X, rect.Y + rect.Height);
                startColor = from;
                endColor = to;
                break;
            case ThemeGradient.Up:
                start = new SKPoint(rect.X, rect.Y);
                end = new SKPoint(rect.X, rect.Y + rect.Height);
                startColor = to;
                endColor = from;
                break;
            default:
                return null;
        }
        // Clamp keeps the end colors beyond the gradient extent when the brush rect is smaller
        // than the shape.
        return SKShader.CreateLinearGradient(start, end, [startColor, endColor], [0f, 1f], SKShaderTileMode.Clamp);
    }

    /// <summary>
    /// Creates a stroke paint from a decoded pen, or null when the pen has no color (no outline is painted).
    /// SKPaint is a native-backed type; the caller owns the returned paint.
    /// </summary>
    private static SKPaint? CreateStrokePaint(Pen? pen)
    {
        if (pen?.Color is null)
            return null;
        var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, Color = Sk(pen.Color.Value), StrokeWidth = pen.Width };
        var intervals = DashPattern(pen.LineStyle, pen.Width);
        if (intervals is not null)
            paint.PathEffect = SKPathEffect.CreateDash(intervals, 0f);
        // The near-zero dot intervals only show with caps, which draw each dot as a pen-wide disc
        // for the round styles and a pen-wide square for the square ones.
        if (intervals is not null && pen.LineStyle is ThemeLineStyle.RoundDot or ThemeLineStyle.RoundDashDot)
            paint.StrokeCap = SKStrokeCap.Round;
        else if (intervals is not null && pen.LineStyle is ThemeLineStyle.SquareDot or ThemeLineStyle.SquareDashDot)
            paint.StrokeCap = SKStrokeCap.Square;
        return paint;
    }

    /// <summary>
    /// The dash intervals for a line style: dotted, dashed or dash-dot, each scaled by the pen width.
    /// Solid styles and non-positive widths return null.
    /// </summary>
    private static float[]? DashPattern(ThemeLineStyle lineStyle, float width)
    {
        // A zero width would give zero-length intervals, so hairline and non-positive pens draw
        // solid.
        if (width <= 0f)
            return null;
        // Intervals scale with the pen; a width of 3 gives dashes and gaps of 6.
        float dash = width * 2f;
        return lineStyle switch
        {
            ThemeLineStyle.RoundDot or ThemeLineStyle.SquareDot => new[] { 0.001f, dash },          // Dotted: the caps draw the dots
            ThemeLineStyle.RoundDash or ThemeLineStyle.SquareDash => new[] { dash, dash },          // Dashed
            ThemeLineStyle.RoundDashDot or ThemeLineStyle.SquareDashDot => new[] { dash, dash, 0.001f, dash },
            _ => null
        };
    }

    /// <summary>
    /// Fills the destination with the image repeated at the tile's size and position. The tile is decoded
    /// through the same decode and SVG rasterization paths as single images.
    /// </summary>
    public void DrawTiledImage(SKCanvas canvas, RefCountedImageProxy? imageSrc, AtomRectF tile, SKRect destination)
    {
        if (imageSrc is null || tile.Width <= 0 || tile.Height <= 0)
            return;
        if (destination.Width <= 0 || destination.Height <= 0)
            return;
        // The tile is decoded at the tile size, not the destination size, so SVG tiles are
        // rasterized once per tile.
        using var bitmap = DecodeImage(imageSrc, tile);
        if (bitmap is null)
            return;
        // The shader matrix maps one decoded tile onto the tile rect, so the repeat starts at the
        // tile's position and period.
        var matrix = SKMatrix.CreateScaleTranslation(tile.Width / bitmap.Width, tile.Height / bitmap.Height, tile.X, tile.Y);
        using var shader = SKShader.CreateBitmap(bitmap, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat, matrix);
        using var paint = new SKPaint { Shader = shader, IsAntialias = true };
        canvas.DrawRect(destination, paint);
    }

    /// <summary>
    /// Decodes the source image bytes into a bitmap for the given destination rect. SVG-format data is
    /// rasterized at the rect size; any other format is decoded by Skia's codecs.
    /// An image that cannot be decoded yields null so the caller skips the draw rather than failing; only the
    /// first failure of this painter is logged, since missing images mean missing artwork in the produced page.
    /// </summary>
    private SKBitmap? DecodeImage(RefCountedImageProxy imageSrc, AtomRectF rect)
    {
        try
        {
            byte[] bytes;
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the memory stream usable after the writer is disposed, so
                // ToArray can still read it.
                using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
                {
                    // SaveImage writes the encoded bytes through the writer; a false result means
                    // nothing usable was written, so the image is skipped.
                    if (!((IImage) imageSrc).SaveImage(writer, false))
                    {
                        LogSkippedImage(null, "the source image could not be encoded");
                        return null;
                    }
                    // Flush before the writer is disposed so every buffered byte reaches the
                    // stream before it is copied out.
                    writer.Flush();
                }
                bytes = stream.ToArray();
            }
            // SVG is detected from the bytes rather than trusted to Skia, whose codecs decode
            // raster formats only.
            var bitmap = IsSvg(bytes) ? RasterizeSvg(bytes, rect) : SKBitmap.Decode(bytes);
            if (bitmap is null)
                LogSkippedImage(null, IsSvg(bytes) ? "the SVG produced no picture" : "Skia could not decode the bytes");
            return bitmap;
        }
        catch (Exception ex)
        {
            LogSkippedImage(ex, "decoding threw");
            return null;
        }
    }

    private void LogSkippedImage(Exception? ex, string reason)
    {
        // Only the first failure per painter is logged so a page full of broken images produces
        // one warning.
        if (_imageFailureLogged)
            return;
        _imageFailureLogged = true;
        _logger.LogWarning(ex, "Skipping an image in a headless page preview ({Reason}). Later image failures in this render are not logged.", reason);
    }

    /// <summary>True when the bytes look like SVG text. The check scans the start only; SVG
    /// documents can open with an XML declaration, whitespace or comments.</summary>
    private static bool IsSvg(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
            return false;
        // Only the first 512 bytes are scanned; an svg tag placed after a longer prologue is not
        // detected.
        int probe = Math.Min(bytes.Length, 512);
        string head = Encoding.UTF8.GetString(bytes, 0, probe);
        return head.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Rasterizes SVG bytes with Svg.Skia at the destination size, remapping the
    /// picture's cull rect to the origin. A 0-sized destination (intrinsic size requested)
    /// uses the picture's own size.
    /// </summary>
    private static SKBitmap? RasterizeSvg(byte[] bytes, AtomRectF rect)
    {
        using var svg = new SKSvg();
        using (var stream = new MemoryStream(bytes))
        {
            var picture = svg.Load(stream);
            if (picture == null)
                return null;
            var cull = picture.CullRect;
            // An empty cull rect would make the scale factors divide by zero, so such pictures are
            // skipped.
            if (cull.Width <= 0 || cull.Height <= 0)
                return null;
            // A non-positive destination size falls back to the picture's own size, and the
            // ceiling plus the minimum of 1 keeps the bitmap at least one pixel; a 10.2 wide rect
            // gives 11 pixels.
            int width = Math.Max(1, (int) Math.Ceiling(rect.Width > 0 ? rect.Width : cull.Width));
            int height = Math.Max(1, (int) Math.Ceiling(rect.Height > 0 ? rect.Height : cull.Height));
            var bitmap = new SKBitmap(width, height, isOpaque: false);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                // Scale first, then translate, so the cull rect's top-left maps to the bitmap
                // origin and the cull size fills the bitmap exactly.
                canvas.Scale(width / cull.Width, height / cull.Height);
                canvas.Translate(-cull.Left, -cull.Top);
                canvas.DrawPicture(picture);
            }
            return bitmap;
        }
    }

    /// <summary>
    /// Colors are copied channel by channel, so the alpha stays as given.
    /// </summary>
    private static SKColor Sk(System.Drawing.Color color) => new(color.R, color.G, color.B, color.A);
}
