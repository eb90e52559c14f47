/*
 * Rasterizes an enhanced metafile onto an SKBitmap by walking its records in order. Render first
 * turns the header frame into device pixels and builds one device-to-output matrix. HasEmfPlus
 * then picks a player, and only one of them draws: the classic one (Record and its helpers, driven
 * by _dc and the handle table) or the EMF+ one (Comment and PlusRecord, driven by _plus and the
 * EMF+ object tables). Every read goes through the shared _data array and is bounded by
 * _recordEnd, and image decodes draw on a shared pixel budget. An instance renders one metafile
 * and frees the paths and bitmaps it holds when Render ends.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace PelteMex.Rubicon.ActivityConverter.Internal.Skia;

/// <summary>
/// Rasterizes an enhanced metafile, with or without an EMF+ block, onto a
/// SkiaSharp bitmap instead of GDI. Records and features it cannot reproduce
/// are collected in <see cref="Unsupported"/>.
/// </summary>
internal sealed class EmfSkiaRenderer
{
    /// <summary>
    /// Sorted notes without duplicates on what was skipped or approximated; filled during Render
    /// and readable afterwards.
    /// </summary>
    public IReadOnlyCollection<string> Unsupported => _unsupported;

    /// <summary>
    /// Reports the frame size in device pixels without rendering. For example, 1920 pixels over 480
    /// mm gives 4 pixels per millimetre, so a frame from 0 to 10000 hundredths of a millimetre is
    /// 400 pixels wide. Data shorter than the 88 header bytes read, or a frame with zero or
    /// negative width or height, yields false.
    /// </summary>
    public static bool TryGetFrameSize(byte[] data, out SKSize size)
    {
        size = SKSize.Empty;
        if (data is null || data.Length < 88)
        {
            return false;
        }

        SKRect frame = ReadFrameInDevicePixels(data, out _, out _);
        if (frame.Width <= 0 || frame.Height <= 0)
        {
            return false;
        }

        size = frame.Size;
        return true;
    }

    /// <summary>
    /// Plays the metafile into a new premultiplied BGRA bitmap of the given size, stretching the
    /// header frame to fill it. Returns null for short data, a non-positive size or an empty frame.
    /// A record that runs past its data still returns the partly drawn bitmap with a note; any
    /// other exception disposes the bitmap and propagates.
    /// </summary>
    public SKBitmap? Render(byte[] data, int width, int height)
    {
        // _data serves as the single-use flag: once a call passes the argument checks it is set
        // and never cleared, so a second call throws.
        if (_data is not null)
        {
            throw new InvalidOperationException("An EmfSkiaRenderer renders a single metafile.");
        }

        if (data is null || data.Length < 88 || width <= 0 || height <= 0)
        {
            return null;
        }

        _data = data;
        SKRect frame = ReadFrameInDevicePixels(data, out _pixelsPerMillimeterX, out _pixelsPerMillimeterY);
        if (frame.Width <= 0 || frame.Height <= 0)
        {
            return null;
        }

        // Moves the frame's top-left to the origin and scales the frame to the target; a
        // 400-pixel-wide frame drawn at width 800 gets an x scale of 2. Every later drawing
        // transform is built on this matrix.
        _deviceToDestination = SKMatrix.CreateScale(width / frame.Width, height / frame.Height)
            .PreConcat(SKMatrix.CreateTranslation(-frame.Left, -frame.Top));
        var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));

        try
        {
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                _canvas = canvas;
                // Decided before playback so Play can skip classic records when EMF+ drawing is
                // present.
                _usePlus = HasEmfPlus();
                Play();
            }
        }
        catch (Exception ex) when (ex is ArgumentException or IndexOutOfRangeException)
        {
            // A record shorter than its declared length or count.
            _unsupported.Add("malformed record");
        }
        catch
        {
            bitmap.Dispose();
            throw;
        }
        finally
        {
            // Runs on success and failure alike, so paths and images held in state are freed even
            // when playback stops midway.
            ReleaseResources();
        }

        return bitmap;
    }

    /// <summary>
    /// Disposes what the playback state owns: the pending mask image, the current and saved clips
    /// of both players, cached EMF+ decodes and partly received EMF+ objects. The collections are
    /// not cleared.
    /// </summary>
    private void ReleaseResources()
    {
        _pendingMask?.Image.Dispose();
        _pendingMask = null;
        _dc.Release();
        foreach (DcState state in _savedStates)
        {
            state.Release();
        }
        _plus.Release();
        foreach (PlusState state in _plusSavedStates.Values)
        {
            state.Release();
        }
        foreach (SKBitmap? image in _plusImages.Values)
        {
            image?.Dispose();
        }
        foreach (var pending in _plusPending.Values)
        {
            pending.Bytes.Dispose();
        }
    }

    /// <summary>
    /// Converts the frame, stored in hundredths of a millimetre, to device pixels using the ratio
    /// of the header's pixel size to its millimetre size. A zero or negative millimetre size falls
    /// back to a fixed ratio instead of dividing by zero.
    /// </summary>
    private static SKRect ReadFrameInDevicePixels(byte[] data, out double pixelsPerMillimeterX, out double pixelsPerMillimeterY)
    {
        int pixelWidth = BitConverter.ToInt32(data, 72);
        int pixelHeight = BitConverter.ToInt32(data, 76);
        int widthMillimeters = BitConverter.ToInt32(data, 80);
        int heightMillimeters = BitConverter.ToInt32(data, 84);
        pixelsPerMillimeterX = widthMillimeters > 0 ? (double)pixelWidth / widthMillimeters : 3.7795275590551185;
        pixelsPerMillimeterY = heightMillimeters > 0 ? (double)pixelHeight / heightMillimeters : 3.7795275590551185;

        return new SKRect(
            (float)(BitConverter.ToInt32(data, 24) * pixelsPerMillimeterX / 100),
            (float)(BitConverter.ToInt32(data, 28) * pixelsPerMillimeterY / 100),
            (float)(BitConverter.ToInt32(data, 32) * pixelsPerMillimeterX / 100),
            (float)(BitConverter.ToInt32(data, 36) * pixelsPerMillimeterY / 100));
    }

    private void Play()
    {
        int offset = 0;
        while (offset + 8 <= _data!.Length)
        {
            uint type = U32(offset);
            uint size = U32(offset + 4);
            // The size must cover the 8-byte type and size fields and stay inside the data, or
            // playback stops with a note.
            if (size < 8 || size > (uint)(_data.Length - offset))
            {
                _unsupported.Add("malformed record");
                return;
            }

            if (type == 14) return; // EOF
            // Bounds every variable-length read made while handling this record.
            _recordEnd = offset + (int)size;

            // Comment records reach Comment in both modes; it ignores them unless the EMF+ player
            // was chosen.
            if (type == 70)
            {
                Comment(offset);
            }
            else if (!_usePlus)
            {
                Record(type, offset);
            }

            offset += (int)size;
        }
    }

    /// <summary>
    /// Scans the record chain for a comment whose signature field matches EMF+. The scan stops at
    /// the end-of-file record or the first bad size, so EMF+ data after a malformed record goes
    /// unseen and the classic player is used.
    /// </summary>
    private bool HasEmfPlus()
    {
        int position = 0;
        while (position + 16 <= _data!.Length)
        {
            uint type = U32(position);
            uint length = U32(position + 4);
            if (length < 8 || length > (uint)(_data.Length - position) || type == 14)
            {
                return false;
            }

            if (type == 70 && length >= 16 && U32(position + 12) == EmfPlusSignature)
            {
                return true;
            }

            position += (int)length;
        }

        return false;
    }

    /// <summary>
    /// Dispatches one classic record. State records update _dc, object records fill or empty the
    /// handle table, and drawing records go through DrawShape or StretchDiBits. The listed no-op
    /// types are skipped silently; any other type is noted.
    /// </summary>
    private void Record(uint type, int offset)
    {
        switch (type)
        {
            case 20: // SETROP2
                // Only raster operation 13 is reproduced; other values are noted and drawing goes
                // on unchanged.
                if (U32(offset + 8) != 13) _unsupported.Add($"SETROP2 {U32(offset + 8)}");
                break;
            case 17: _dc.MapMode = I32(offset + 8); break;
            case 9: _dc.WindowExtent = new SKSize(I32(offset + 8), I32(offset + 12)); break;
            case 10: _dc.WindowOrigin = new SKPoint(I32(offset + 8), I32(offset + 12)); break;
            case 11: _dc.ViewportExtent = new SKSize(I32(offset + 8), I32(offset + 12)); break;
            case 12: _dc.ViewportOrigin = new SKPoint(I32(offset + 8), I32(offset + 12)); break;
            case 19: _dc.FillMode = I32(offset + 8); break;
            // Pushes a copy, so later changes to the live clip do not alter the saved state.
            case 33: _savedStates.Push(_dc.Clone()); break;
            case 34: RestoreDc(I32(offset + 8)); break;
            // The two pen records keep style, width and colour at different offsets; both become
            // the same immutable Pen stored by handle.
            case 38: _objects[U32(offset + 8)] = new Pen(I32(offset + 12), I32(offset + 16), ReadColor(offset + 24)); break;
            case 95: _objects[U32(offset + 8)] = new Pen(I32(offset + 28), I32(offset + 32), ReadColor(offset + 40)); break;
            case 39: _objects[U32(offset + 8)] = new Brush(I32(offset + 12), ReadColor(offset + 16)); break;
            // A handle that is missing or holds neither a pen nor a brush leaves the current
            // selection unchanged.
            case 37: Select(U32(offset + 8)); break;
            case 40: _objects.Remove(U32(offset + 8)); break;
            // The flags choose closed and filled versus open shapes, and 32-bit versus 16-bit
            // points.
            case 3: Polygon(offset, true, true); break;
            case 4: Polygon(offset, false, true); break;
            case 86: Polygon(offset, true, false); break;
            case 87: Polygon(offset, false, false); break;
            case 91: PolyPolygon(offset); break;
            case 42: DrawShape(path => path.AddOval(ReadRect(offset + 8)), fill: true); break;
            case 43: DrawShape(path => path.AddRect(ReadRect(offset + 8)), fill: true); break;
            case 44: RoundRect(offset); break;
            case 45: Arc(offset); break;
            case 30: IntersectClip(ReadRect(offset + 8)); break;
            case 75: SelectClipRegion(offset); break;
            case 81: StretchDiBits(offset); break;
            case 76: // BITBLT
                // A no-operation raster code draws nothing; any other code is noted and not drawn.
                if (U32(offset + 40) != RopNoOperation) _unsupported.Add($"BITBLT rop 0x{U32(offset + 40):X8}");
                break;
            case 1: case 16: case 18: case 21: case 22: case 24: case 25: case 48: case 82: case 98:
                break;
            default:
                _unsupported.Add($"EMR {type}");
                break;
        }
    }

    /// <summary>
    /// A negative argument counts back from the top, a positive one names an absolute save level.
    /// With three saved states, -1 gives index 2 and pops once, while 1 gives index 0 and pops all
    /// three. Each replaced state's clip is released. Zero does nothing, and an index below zero
    /// just empties the stack.
    /// </summary>
    private void RestoreDc(int relative)
    {
        if (relative == 0) return;

        int index = relative < 0 ? _savedStates.Count + relative : relative - 1;
        while (_savedStates.Count > Math.Max(0, index))
        {
            _dc.Release();
            _dc = _savedStates.Pop();
        }
    }

    private void Select(uint handle)
    {
        // With the high bit set, the low bits pick a stock object (0 to 5 brushes, 6 to 8 pens,
        // anything else none); otherwise the handle table is used. Stock objects are built anew
        // each time.
        object? value = (handle & 0x80000000) != 0
            ? ((handle & 0x7FFFFFFF) is >= 0 and <= 5 ? StockBrush(handle & 0x7FFFFFFF)
                : (handle & 0x7FFFFFFF) is >= 6 and <= 8 ? StockPen(handle & 0x7FFFFFFF) : null)
            : _objects.GetValueOrDefault(handle);

        if (value is Pen) _dc.Pen = value;
        else if (value is Brush) _dc.Brush = value;
    }

    /// <summary>
    /// Index 5 falls to the hollow brush, whose style 1 DrawShape skips.
    /// </summary>
    private static object StockBrush(uint stock) => stock switch
    {
        0 => new Brush(0, SKColors.White),
        1 => new Brush(0, new SKColor(192, 192, 192)),
        2 => new Brush(0, new SKColor(128, 128, 128)),
        3 => new Brush(0, new SKColor(64, 64, 64)),
        4 => new Brush(0, SKColors.Black),
        _ => new Brush(1, SKColors.Transparent) // HOLLOW/NULL_BRUSH
    };

    /// <summary>
    /// Index 8 gives style 5, which DrawShape treats as no outline.
    /// </summary>
    private static object StockPen(uint stock) => stock switch
    {
        6 => new Pen(0, 0, SKColors.White),
        7 => new Pen(0, 0, SKColors.Black),
        _ => new Pen(5, 0, SKColors.Transparent) // NULL_PEN
    };

    /// <summary>
    /// Builds device = viewport origin + scale × (logical − window origin). With window origin 100,
    /// window extent 200, viewport extent 400 and viewport origin 0, the scale is 2 and logical x
    /// 150 maps to 100.
    /// </summary>
    private SKMatrix LogicalToDevice()
    {
        float xScale, yScale;
        switch (_dc.MapMode)
        {
            case 1: xScale = 1; yScale = 1; break;
            // Modes 7 and 8 take the viewport-to-window extent ratio; mode 7 also forces both axes
            // to the smaller absolute scale and keeps each sign, so x 2 and y -3 become 2 and -2.
            case 7: case 8:
                xScale = Ratio(_dc.ViewportExtent.Width, _dc.WindowExtent.Width);
                yScale = Ratio(_dc.ViewportExtent.Height, _dc.WindowExtent.Height);
                if (_dc.MapMode == 7)
                {
                    float uniform = Math.Min(Math.Abs(xScale), Math.Abs(yScale));
                    xScale = Math.Sign(xScale) * uniform;
                    yScale = Math.Sign(yScale) * uniform;
                }

                break;
            // Other modes use a fixed millimetre size per logical unit, with y negated so logical
            // y grows upward; unknown modes use one millimetre.
            default:
                double unitsPerMillimeter = _dc.MapMode switch
                {
                    2 => 0.1, 3 => 0.01, 4 => 0.254, 5 => 0.0254, 6 => 0.017638888888888888, _ => 1
                };
                xScale = (float)(unitsPerMillimeter * _pixelsPerMillimeterX);
                yScale = (float)(-unitsPerMillimeter * _pixelsPerMillimeterY);
                break;
        }

        return new SKMatrix(
            xScale, 0, _dc.ViewportOrigin.X - _dc.WindowOrigin.X * xScale,
            0, yScale, _dc.ViewportOrigin.Y - _dc.WindowOrigin.Y * yScale,
            0, 0, 1);
    }
    /// <summary>
    /// A zero window extent gives 1 instead of an infinite scale.
    /// </summary>
    private static float Ratio(float numerator, float denominator) => denominator != 0 ? numerator / denominator : 1;

    private SKMatrix LogicalToDestination() => _deviceToDestination!.Value.PreConcat(LogicalToDevice());

    /// <summary>
    /// Fills the built path with the selected brush and strokes it with the selected pen inside a
    /// saved canvas state. The clip is applied before the matrix is set because clip paths are
    /// already in output pixels. Fill mode 2 gives winding fill; any other value gives even-odd.
    /// </summary>
    private void DrawShape(Action<SKPathBuilder> build, bool fill = true)
    {
        using var builder = new SKPathBuilder { FillType = _dc.FillMode == 2 ? SKPathFillType.Winding : SKPathFillType.EvenOdd };
        build(builder);
        using SKPath path = builder.Detach();

        _canvas!.Save();
        if (_dc.Clip is not null) _canvas.ClipPath(_dc.Clip, SKClipOperation.Intersect, antialias: true);
        _canvas.SetMatrix(LogicalToDestination());

        if (fill && _dc.Brush is Brush brush && brush.Style != 1)
        {
            // Styles other than solid (0) and hollow (1) are noted and still filled with the solid
            // colour.
            if (brush.Style != 0) _unsupported.Add($"brush style {brush.Style}");
            using var paint = new SKPaint { Color = brush.Color, IsAntialias = true, Style = SKPaintStyle.Fill };
            _canvas.DrawPath(path, paint);
        }

        // The low four style bits give the dash type and 5 means no outline; types other than 0
        // and 6 are noted and drawn solid.
        if (_dc.Pen is Pen pen && (pen.Style & 0xF) != 5)
        {
            int type = pen.Style & 0xF;
            if (type is not 0 and not 6) _unsupported.Add($"pen style {pen.Style & 0xF}");
            // Widths up to 1 become a Skia hairline (width 0). End cap and line join come from
            // style bits 8–11 and 12–15, with round as the default.
            using var paint = new SKPaint
            {
                Color = pen.Color,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = pen.Width <= 1 ? 0 : pen.Width,
                StrokeCap = (pen.Style & 0xF00) switch
                {
                    0x100 => SKStrokeCap.Square,
                    0x200 => SKStrokeCap.Butt,
                    _ => SKStrokeCap.Round
                },
                StrokeJoin = (pen.Style & 0xF000) switch
                {
                    0x1000 => SKStrokeJoin.Bevel,
                    0x2000 => SKStrokeJoin.Miter,
                    _ => SKStrokeJoin.Round
                }
            };
            _canvas.DrawPath(path, paint);
        }

        _canvas.Restore();
    }

    private void Polygon(int offset, bool closed, bool wide)
    {
        // The point count sits at +24 and the points start at +28; open polylines are only
        // stroked.
        SKPoint[] points = ReadPoints(offset + 28, I32(offset + 24), wide);
        DrawShape(path => path.AddPoly(points, closed), fill: closed);
    }

    /// <summary>
    /// The record holds a polygon count at +24, one point count per polygon, then all 16-bit points
    /// back to back. For two polygons the counts are at +32 and +36 and the points start at +40.
    /// The check keeps the count table inside the record; each polygon is closed and the set is
    /// filled as one path.
    /// </summary>
    private void PolyPolygon(int offset)
    {
        int polygons = I32(offset + 24);
        if (polygons < 0 || polygons > (_recordEnd - offset - 32) / 4)
        {
            throw new ArgumentException("Polygon count exceeds the record.");
        }

        int pointsOffset = offset + 32 + 4 * polygons;
        DrawShape(path =>
        {
            for (int polygon = 0; polygon < polygons; polygon++)
            {
                int count = I32(offset + 32 + 4 * polygon);
                path.AddPoly(ReadPoints(pointsOffset, count, wide: false), close: true);
                // Steps past this polygon's points, 4 bytes each, to the next polygon's first
                // point.
                pointsOffset += count * 4;
            }
        }, fill: true);
    }

    /// <summary>
    /// Corner sizes are full ellipse sizes, so they are clamped to the box and halved: a 40-unit
    /// corner on a 100-unit box gives radius 20, and 300 gives 50.
    /// </summary>
    private void RoundRect(int offset)
    {
        SKRect box = ReadRect(offset + 8).Standardized;
        float rx = Math.Min(Math.Abs(I32(offset + 24)), box.Width) / 2;
        float ry = Math.Min(Math.Abs(I32(offset + 28)), box.Height) / 2;
        DrawShape(path => path.AddRoundRect(box, rx, ry), fill: true);
    }

    private void Arc(int offset)
    {
        SKRect box = ReadRect(offset + 8).Standardized;
        float start = OvalAngle(box, I32(offset + 24), I32(offset + 28));
        float end = OvalAngle(box, I32(offset + 32), I32(offset + 36));
        // The sweep is zero or negative, running from start back to end: start 90 and end 0 give
        // -90. Equal angles give 0, which is drawn as a full -360 turn.
        float sweep = -((start - end + 360) % 360);
        DrawShape(path => path.AddArc(box, start, sweep == 0 ? -360 : sweep), fill: false);
    }

    /// <summary>
    /// Dividing by the radii places the angle where the ray from the centre crosses the ellipse; a
    /// zero radius uses the raw offset.
    /// </summary>
    private static float OvalAngle(SKRect box, float x, float y)
    {
        float rx = Math.Abs(box.Width) / 2, ry = Math.Abs(box.Height) / 2;
        float dx = x - box.MidX, dy = y - box.MidY;
        return rx == 0 || ry == 0 ? Angle(dx, dy) : Angle(dx / rx, dy / ry);
    }

    private static float Angle(float x, float y) => (float)(Math.Atan2(y, x) * 180 / Math.PI);

    /// <summary>
    /// The rectangle is put into output pixels with the mapping in force now and intersected with
    /// the current clip; later mapping changes do not move it.
    /// </summary>
    private void IntersectClip(SKRect logical)
    {
        using var builder = new SKPathBuilder();
        builder.AddRect(logical, SKPathDirection.Clockwise);
        SKPath deviceClip = builder.Detach();
        deviceClip.Transform(LogicalToDestination());
        _dc.Clip = Combine(_dc.Clip, deviceClip, 1);
    }

    private void SelectClipRegion(int offset)
    {
        // An empty region with mode 5 removes the clip; other modes without a region are only
        // noted.
        int regionSize = I32(offset + 8), mode = I32(offset + 12);
        if (regionSize == 0)
        {
            if (mode == 5)
            {
                _dc.Clip?.Dispose();
                _dc.Clip = null;
            }
            else
            {
                _unsupported.Add($"clip mode {mode} without region");
            }

            return;
        }

        int rectCount = I32(offset + 24);
        // The rectangle count at +24 and the rectangles from +48 must fit both the stated region
        // size and the record.
        if (regionSize < 32 || rectCount < 0 || rectCount > (regionSize - 32) / 16 || offset + 48 + 16L * rectCount > _recordEnd)
        {
            _unsupported.Add("malformed clip region");
            return;
        }

        using var builder = new SKPathBuilder();
        for (int rect = 0; rect < rectCount; rect++)
        {
            // Region rectangles are in device pixels, so only the device-to-output matrix applies.
            builder.AddRect(_deviceToDestination!.Value.MapRect(ReadRect(offset + 48 + 16 * rect)), SKPathDirection.Clockwise);
        }

        // Modes 1 to 4 combine with the current clip; any other mode, 5 included, replaces it.
        _dc.Clip = Combine(_dc.Clip, builder.Detach(), mode is >= 1 and <= 4 ? mode : 0);
    }

    /// <summary>
    /// A source-AND blit is held as a mask, not drawn; a following source-paint blit to the same
    /// destination draws its image with that mask as alpha. Other raster codes are drawn as a plain
    /// copy and noted unless they are source-copy.
    /// </summary>
    private void StretchDiBits(int offset)
    {
        // A bottom-up DIB's source rectangle is bottom-left-origin; it is
        // converted to the decoded bitmap's orientation before drawing.
        uint rop = U32(offset + 68);
        var destination = SKRect.Create(I32(offset + 24), I32(offset + 28), I32(offset + 72), I32(offset + 76));
        SKBitmap? image = DecodeDib(offset, I32(offset + 48), I32(offset + 52), I32(offset + 56), I32(offset + 60), out bool bottomUp);
        if (image is null)
        {
            _unsupported.Add("undecodable DIB");
            return;
        }

        int sourceY = I32(offset + 36), sourceHeight = I32(offset + 44);
        // A 100-row bottom-up image with source y 10 and height 20 starts at row 70 of the
        // top-down decoded bitmap.
        if (bottomUp) sourceY = image.Height - sourceY - sourceHeight;

        var source = SKRectI.Create(I32(offset + 32), sourceY, I32(offset + 40), sourceHeight);
        if (rop == RopSourceAnd)
        {
            // The pending mask takes ownership of the image and replaces any earlier unpaired
            // mask.
            _pendingMask?.Image.Dispose();
            _pendingMask = (image, destination, source);
            return;
        }

        using (image)
        {
            // The mask is used only on an exact destination match; otherwise it stays pending and
            // this image is drawn normally.
            if (rop == RopSourcePaint && _pendingMask is (SKBitmap mask, SKRect maskDestination, SKRectI maskSource) && maskDestination == destination)
            {
                _pendingMask = null;
                using (mask)
                {
                    using SKBitmap? covered = ApplyMask(image, source, mask, maskSource, out SKRectI imageSource);
                    if (covered is null) { _unsupported.Add("mask source outside the image"); return; }
                    // The masked bitmap covers only imageSource, so the source is shifted into its
                    // coordinates.
                    DrawBitmap(covered, SKRect.Create(source.Left - imageSource.Left, source.Top - imageSource.Top, source.Width, source.Height), destination);
                }

                return;
            }

            if (rop != RopSourceCopy) _unsupported.Add($"DIB rop 0x{rop:X8}");

            DrawBitmap(image, source, destination);
        }
    }

    /// <summary>
    /// Combines an image with the mask drawn before it: the darker the mask pixel,
    /// the more opaque the image pixel. Only the part of the source inside the
    /// image is kept, and <paramref name="covered"/> reports that part.
    /// </summary>
    private SKBitmap? ApplyMask(SKBitmap image, SKRectI imageSource, SKBitmap mask, SKRectI maskSource, out SKRectI covered)
    {
        // Trims the source to the image; an empty result or an exhausted pixel budget gives null.
        covered = SKRectI.Intersect(imageSource, new SKRectI(0, 0, image.Width, image.Height));
        if (covered.Width <= 0 || covered.Height <= 0 || !ReserveImagePixels((long)covered.Width * covered.Height))
            return null;

        var output = new SKBitmap(covered.Width, covered.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
        ReadOnlySpan<byte> src = image.GetPixelSpan(), and = mask.GetPixelSpan();
        Span<byte> dst = output.GetPixelSpan();
        for (int dy = 0; dy < covered.Height; dy++)
        {
            // Output pixels map proportionally into the mask source and are clamped to the mask:
            // with a 100-wide image source and a 50-wide mask source, column 10 reads mask column
            // 5.
            int my = (int)Math.Clamp(maskSource.Top + (long)(covered.Top - imageSource.Top + dy) * maskSource.Height / imageSource.Height, 0, mask.Height - 1);
            int sourceRow = (covered.Top + dy) * image.RowBytes, span = dy * output.RowBytes;
            for (int dx = 0; dx < covered.Width; dx++)
            {
                long mx = maskSource.Left + (long)(covered.Left - imageSource.Left + dx) * maskSource.Width / imageSource.Width;
                int maskPixel = my * mask.RowBytes + (int)Math.Clamp(mx, 0, mask.Width - 1) * 4;
                int sourcePixel = sourceRow + (covered.Left + dx) * 4, offset = span + dx * 4;
                dst[offset] = src[sourcePixel];
                dst[offset + 1] = src[sourcePixel + 1];
                dst[offset + 2] = src[sourcePixel + 2];
                // Alpha is 255 minus the mask's channel average, so black gives 255 and white
                // gives 0.
                dst[offset + 3] = (byte)(255 - (and[maskPixel] + and[maskPixel + 1] + and[maskPixel + 2]) / 3);
            }
        }

        output.NotifyPixelsChanged();
        return output;
    }

    /// <summary>
    /// Maps the source rectangle onto the destination in logical units, then applies the logical
    /// mapping: source at 0,0 of size 10 to destination at 20,20 of size 40 gives scale 4 and
    /// offset 20. A zero-sized source draws nothing.
    /// </summary>
    private void DrawBitmap(SKBitmap bitmap, SKRect source, SKRect destination)
    {
        if (source.Width == 0 || source.Height == 0) return;

        float scaleX = destination.Width / source.Width, scaleY = destination.Height / source.Height;
        var map = new SKMatrix(scaleX, 0, destination.Left - scaleX * source.Left, 0, scaleY, destination.Top - scaleY * source.Top, 0, 0, 1);
        _canvas!.Save();
        if (_dc.Clip is not null) _canvas.ClipPath(_dc.Clip, SKClipOperation.Intersect, antialias: true);
        _canvas.SetMatrix(LogicalToDestination().PreConcat(map));
        DrawBitmapHighQuality(bitmap, source);
        _canvas.Restore();
    }

    private void DrawBitmapHighQuality(SKBitmap bitmap, SKRect source)
    {
        // Trims the source to the bitmap and rounds it outward to whole pixels; unless that is the
        // whole bitmap, a subset image is drawn with the source shifted into it. Sampling is
        // picked from the total matrix, so the caller must set the matrix first.
        SKRect intersection = SKRect.Intersect(source, SKRect.Create(bitmap.Width, bitmap.Height));
        if (intersection.IsEmpty) return;

        bitmap.SetImmutable();
        using SKImage image = SKImage.FromBitmap(bitmap);
        var pixelSource = SKRectI.Ceiling(intersection, true);
        using SKImage? subset = pixelSource == SKRectI.Create(bitmap.Width, bitmap.Height) ? null : image.Subset(pixelSource);
        SKImage drawn = subset ?? image;
        SKRect sourceInSubset = subset is null ? intersection : SKRect.Create(intersection.Left - pixelSource.Left, intersection.Top - pixelSource.Top, intersection.Width, intersection.Height);
        using var paint = new SKPaint { IsAntialias = true };
        _canvas!.DrawImage(drawn, sourceInSubset, intersection, SkiaSampling.ForImageToDevice(_canvas.TotalMatrix), paint);
    }

    /// <summary>
    /// Decodes a DIB stored inside an EMR record as a header followed by its bits,
    /// by wrapping the two in a BITMAPFILEHEADER, and reports whether the DIB is
    /// bottom-up.
    /// </summary>
    private SKBitmap? DecodeDib(int recordOffset, int infoOffset, int infoSize, int bitsOffset, int bitsSize, out bool bottomUp)
    {
        bottomUp = false;
        long recordSize = U32(recordOffset + 4);
        // The header and the bits must each lie within the record size, counted from the record
        // start; a header under 12 bytes is rejected.
        if (infoSize < 12 || !FitsInRecord(infoOffset, infoSize, recordSize) || !FitsInRecord(bitsOffset, bitsSize, recordSize))
        {
            return null;
        }

        // A positive header height means rows are stored bottom-up.
        bottomUp = I32(recordOffset + infoOffset + 8) > 0;
        // The 14-byte file header holds the total size at byte 2 and, at byte 10, the pixel-data
        // offset just past the copied header.
        var bmp = new byte[14 + infoSize + bitsSize];
        bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
        BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
        BitConverter.GetBytes(14 + infoSize).CopyTo(bmp, 10);
        Array.Copy(_data!, recordOffset + infoOffset, bmp, 14, infoSize);
        Array.Copy(_data!, recordOffset + bitsOffset, bmp, 14 + infoSize, bitsSize);
        return DecodeImage(bmp);
    }

    private static bool FitsInRecord(int offset, int size, long recordSize) =>
        offset >= 0 && size >= 0 && offset + (long)size <= recordSize;

    private SKBitmap? DecodeImage(ReadOnlySpan<byte> encoded)
    {
        using var data = SKData.CreateCopy(encoded);
        using SKCodec? codec = SKCodec.Create(data);
        // The budget is reserved from the codec's reported size before decoding, so an oversized
        // image is never allocated.
        if (codec is null || !ReserveImagePixels((long)codec.Info.Width * codec.Info.Height)) return null;
        return SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
    }

    private bool ReserveImagePixels(long pixels)
    {
        // Caps one image at 8192 × 4096 pixels and all images of a render at MaxTotalImagePixels.
        // A reservation stays counted even if the decode then fails.
        if (pixels > 8192L * 4096 || _imagePixels + pixels > MaxTotalImagePixels)
        {
            _unsupported.Add("oversized image");
            return false;
        }

        _imagePixels += pixels;
        return true;
    }

    /// <summary>
    /// The presence of a well-formed EMF+ block decides the player (see <see cref="_usePlus"/>).
    /// </summary>
    private void Comment(int offset)
    {
        if (!_usePlus || U32(offset + 4) < 16 || U32(offset + 12) != EmfPlusSignature) return;

        // The data size at +8 counts from +12, and the end is clamped to the record.
        int position = offset + 16, end = (int)Math.Min(offset + 12L + I32(offset + 8), _recordEnd);
        while (position + 12 <= end)
        {
            // Each EMF+ record has a 16-bit type and flags, a total size and a payload size, with
            // the payload after 12 header bytes. A record that overruns the block, or whose
            // payload does not fit, stops the block with a note.
            int type = U16(position), flags = U16(position + 2), recordSize = I32(position + 4), dataSize = I32(position + 8);
            if (recordSize < 12 || recordSize > end - position || dataSize > recordSize - 12)
            {
                _unsupported.Add("malformed EMF+ record");
                return;
            }

            PlusRecord(type, flags, position + 12, dataSize);
            position += recordSize;
        }
    }

    /// <summary>
    /// Position points at the payload and size is its length. Settings with no visible effect here
    /// are skipped; unhandled types are noted.
    /// </summary>
    private void PlusRecord(int type, int flags, int position, int size)
    {
        switch (type)
        {
            case 0x4001: // RecordTypeHeader
                // The header DPI feeds the page-unit conversion and is kept at least 1.
                _plusDpi = Math.Max(1, U32(position + 8));
                return;
            case 0x4002: // RecordTypeEndOfFile
            case 0x4003: // RecordTypeComment
            case 0x401D: // RecordTypeSetRenderingOrigin
            case 0x401E: // RecordTypeSetAntiAliasMode
            case 0x401F: // RecordTypeSetTextRenderingHint
            case 0x4021: // RecordTypeSetInterpolationMode
            case 0x4022: // RecordTypeSetPixelOffsetMode
            case 0x4024: // RecordTypeSetCompositingQuality
                return;
            case 0x4008: // RecordTypeObject
                PlusObject(flags, position, size); return;
            case 0x401B: // RecordTypeDrawImagePoints
                PlusDrawImagePoints(flags, position); return;
            case 0x4025: // RecordTypeSave
                SavePlusState(U32(position)); return;
            case 0x4026: // RecordTypeRestore
            case 0x4029: // RecordTypeEndContainer
                // An unknown id is ignored; other saved states remain, even later ones.
                if (_plusSavedStates.Remove(U32(position), out PlusState? savedState))
                {
                    _plus.Release();
                    _plus = savedState;
                }

                return;
            case 0x4027: // RecordTypeBeginContainer
                BeginPlusContainer(flags, position); return;
            case 0x4028: // RecordTypeBeginContainerNoParams
                // Starts a container with no extra map; the current world transform is still
                // folded in.
                SavePlusState(U32(position));
                EnterPlusContainer(SKMatrix.Identity);
                return;
            case 0x402A: // RecordTypeSetWorldTransform
                _plus.World = ReadPlusMatrix(position); return;
            case 0x402B: // RecordTypeResetWorldTransform
                _plus.World = SKMatrix.Identity; return;
            case 0x402C: // RecordTypeMultiplyWorldTransform
                MultiplyPlusWorld(ReadPlusMatrix(position), flags); return;
            case 0x402D: // RecordTypeTranslateWorldTransform
                MultiplyPlusWorld(SKMatrix.CreateTranslation(F32(position), F32(position + 4)), flags); return;
            case 0x402E: // RecordTypeScaleWorldTransform
                MultiplyPlusWorld(SKMatrix.CreateScale(F32(position), F32(position + 4)), flags); return;
            case 0x402F: // RecordTypeRotateWorldTransform
                MultiplyPlusWorld(SKMatrix.CreateRotationDegrees(F32(position)), flags); return;
            case 0x4030: // RecordTypeSetPageTransform
                // Page units 3 to 6 scale by the header DPI over 72, 1, 300 or 25.4; other units
                // use 1. The result is multiplied by the record's scale float.
                float dpiScale = (flags & 0xFF) switch { 3 => _plusDpi / 72, 4 => _plusDpi, 5 => _plusDpi / 300, 6 => _plusDpi / 25.4f, _ => 1 };
                _plus.PageScale = dpiScale * F32(position); return;
            case 0x4031: // RecordTypeResetClip
                ResetPlusClip(); return;
            case 0x4032: // RecordTypeSetClipRect
                using (var builder = new SKPathBuilder())
                {
                    builder.AddRect(SKRect.Create(F32(position), F32(position + 4), F32(position + 8), F32(position + 12)), SKPathDirection.Clockwise);
                    SKPath path = builder.Detach();
                    path.Transform(PlusToDestination());
                    // The combine mode sits in flag bits 8–11; the rectangle is put into output
                    // pixels now.
                    SetPlusClip(Combine(_plus.Clip, path, (flags >> 8) & 0x0F));
                }

                return;
            case 0x4034: // RecordTypeSetClipRegion
                PlusClipRegion(flags); return;
            default:
                _unsupported.Add($"EMF+ 0x{type:X4}");
                return;
        }
    }

    /// <summary>
    /// Applied to a point: world transform first, then container transform, then page scale, then
    /// device to output.
    /// </summary>
    private SKMatrix PlusToDestination() => (_deviceToDestination!.Value.PreConcat(SKMatrix.CreateScale(_plus.PageScale, _plus.PageScale)))
        .PreConcat(_plus.ContainerWorld)
        .PreConcat(_plus.World);

    private void MultiplyPlusWorld(SKMatrix transform, int flags)
    {
        // Flag 0x2000 applies the new transform after the current world transform; without it the
        // new one applies first.
        _plus.World = (flags & 0x2000) != 0 ? transform.PreConcat(_plus.World) : _plus.World.PreConcat(transform);
    }

    /// <summary>
    /// Maps the source rectangle onto the destination: source at 0,0 of size 100 to destination at
    /// 10,10 of size 50 gives scale 0.5 and offset 10. A zero-sized source keeps the identity.
    /// Units other than 1 and 2 are noted, but the map still applies.
    /// </summary>
    private void BeginPlusContainer(int flags, int position)
    {
        var destination = SKRect.Create(F32(position), F32(position + 4), F32(position + 8), F32(position + 12));
        var source = SKRect.Create(F32(position + 16), F32(position + 20), F32(position + 24), F32(position + 28));
        SavePlusState(U32(position + 32));
        SKMatrix map = SKMatrix.Identity;
        if (source.Width != 0 && source.Height != 0)
        {
            map = SKMatrix.CreateTranslation(destination.Left, destination.Top)
                .PreConcat(SKMatrix.CreateScale(destination.Width / source.Width, destination.Height / source.Height))
                .PreConcat(SKMatrix.CreateTranslation(-source.Left, -source.Top));
        }

        int unit = (flags >> 8) & 0xFF;
        if (unit is not (1 or 2)) _unsupported.Add($"EMF+ container unit {(flags >> 8) & 0xFF}");
        EnterPlusContainer(map);
    }

    private void EnterPlusContainer(SKMatrix map)
    {
        // Folding World and the map into ContainerWorld makes transforms inside the container
        // relative to it.
        _plus.ContainerWorld = _plus.ContainerWorld.PreConcat(_plus.World).PreConcat(map);
        _plus.World = SKMatrix.Identity;
        _plus.ContainerClip?.Dispose();
        // A copy of the current clip bounds every clip set inside the container.
        _plus.ContainerClip = _plus.Clip is null ? null : new SKPath(_plus.Clip);
    }

    private void SavePlusState(uint id)
    {
        // Reusing an id releases and replaces the earlier snapshot.
        if (_plusSavedStates.Remove(id, out PlusState? replaced)) replaced.Release();
        _plusSavedStates[id] = _plus.Clone();
    }

    private void ResetPlusClip()
    {
        _plus.Clip?.Dispose();
        SetPlusClip(null);
    }

    /// <summary>
    /// Takes ownership of clip. Inside a container the result is intersected with the container
    /// clip, or is a copy of it when clip is null, so a reset never reaches past the container.
    /// </summary>
    private void SetPlusClip(SKPath? clip)
    {
        if (_plus.ContainerClip is null)
        {
            _plus.Clip = clip;
            return;
        }

        _plus.Clip = clip is null ? new SKPath(_plus.ContainerClip) : _plus.ContainerClip.Op(clip, SKPathOp.Intersect);
        clip?.Dispose();
    }

    /// <summary>
    /// Floats 0–1 fill the first matrix column, 2–3 the second and 4–5 the translation.
    /// </summary>
    private SKMatrix ReadPlusMatrix(int position) => new(
        F32(position), F32(position + 8), F32(position + 16),
        F32(position + 4), F32(position + 12), F32(position + 20),
        0, 0, 1);

    private void PlusObject(int flags, int position, int size)
    {
        // The object id is the low flag byte; object type 8 is ignored.
        uint id = (uint)(flags & 0xFF);
        if (((flags >> 8) & 0x7F) == 8) return; // image attributes
        // Continued objects start with their total size and append each chunk's remaining bytes
        // until that size is reached; 60 then 40 bytes toward a total of 100 complete on the
        // second chunk.
        if ((flags & 0x8000) != 0)
        {
            if (!_plusPending.TryGetValue(id, out var pending))
            {
                pending = (I32(position), new MemoryStream());
                _plusPending[id] = pending;
            }

            pending.Bytes.Write(_data!, position + 4, size - 4);
            if (pending.Bytes.Length >= pending.TotalSize) CompletePlusObject(id);
            return;
        }

        // A plain record for an id with pending chunks is taken as its last chunk.
        if (_plusPending.TryGetValue(id, out var activePending))
        {
            activePending.Bytes.Write(_data!, position, size);
            CompletePlusObject(id);
            return;
        }

        StorePlusObject(id, _data.AsSpan(position, size).ToArray());
    }

    private void CompletePlusObject(uint id)
    {
        // Stores the assembled bytes, then disposes the stream and drops the pending entry.
        using (MemoryStream bytes = _plusPending[id].Bytes)
        {
            StorePlusObject(id, bytes.ToArray());
            _plusPending.Remove(id);
        }
    }

    /// <summary>
    /// EMF+ object slots are reusable handles. Drop any cached decode for the
    /// slot before replacing its bytes, or a later draw reads the earlier image.
    /// </summary>
    private void StorePlusObject(uint id, byte[] value)
    {
        _plusObjects[id] = value;
        if (_plusImages.Remove(id, out SKBitmap? decoded)) decoded?.Dispose();
    }

    private SKBitmap? PlusImage(uint id)
    {
        // Decodes on first draw and caches the result, a failed null one included, so a bad object
        // is not decoded again.
        if (_plusImages.TryGetValue(id, out SKBitmap? image)) return image;
        if (!_plusObjects.TryGetValue(id, out byte[]? object_))
        {
            _unsupported.Add("missing EMF+ image");
            return null;
        }

        SKBitmap? decoded = DecodePlusImage(object_);
        _plusImages[id] = decoded;
        return decoded;
    }

    private void PlusClipRegion(int flags)
    {
        // The region id is the low flag byte and the combine mode is bits 8–11.
        int mode = (flags >> 8) & 0x0F;
        if (!_plusObjects.TryGetValue((uint)(flags & 0xFF), out byte[]? data) || data.Length < 12)
        {
            _unsupported.Add("missing EMF+ region");
            return;
        }

        uint node = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(8, 4));
        // This node resets the clip for modes 0 and 2 and is otherwise ignored.
        if (node == 0x10000003)
        {
            if (mode is 0 or 2) ResetPlusClip();

            return;
        }

        // Only a single rectangle node with four floats at bytes 12 to 27 is built; other nodes
        // are noted.
        if (node != 0x10000000 || data.Length < 28)
        {
            _unsupported.Add($"EMF+ region node 0x{node:X8}");
            return;
        }

        using var builder = new SKPathBuilder();
        var rectangle = SKRect.Create(
            BitConverter.ToSingle(data, 12), BitConverter.ToSingle(data, 16),
            BitConverter.ToSingle(data, 20), BitConverter.ToSingle(data, 24));
        builder.AddRect(rectangle, SKPathDirection.Clockwise);
        SKPath path = builder.Detach();
        path.Transform(PlusToDestination());
        SetPlusClip(Combine(_plus.Clip, path, mode));
    }

    private void PlusDrawImagePoints(int flags, int position)
    {
        SKBitmap? image = PlusImage((uint)(flags & 0xFF));
        if (image is null) return;

        // The source rectangle is at +8 and three destination points start at +28, as 16-bit
        // values when flag 0x4000 is set. Relative points are noted but read as absolute.
        var source = SKRect.Create(F32(position + 8), F32(position + 12), F32(position + 16), F32(position + 20));
        if (source.Width == 0 || source.Height == 0) return;
        if ((flags & 0x0800) != 0) _unsupported.Add("EMF+ relative points");

        bool compressed = (flags & 0x4000) != 0;
        int pointsOffset = position + 28;
        SKPoint Point(int index) => compressed
            ? new SKPoint((short)U16(pointsOffset + 4 * index), (short)U16(pointsOffset + 4 * index + 2))
            : new SKPoint(F32(pointsOffset + 8 * index), F32(pointsOffset + 8 * index + 4));

        // The points are where the source's top-left, top-right and bottom-left land; the matrix
        // maps the source onto that parallelogram. Source at 0,0 of size 10 with points (0,0),
        // (20,0), (0,10) gives x scale 2 and y scale 1.
        SKPoint topLeft = Point(0), right = Point(1), bottom = Point(2);
        float scaleX = (right.X - topLeft.X) / source.Width, rotateY = (bottom.X - topLeft.X) / source.Height;
        float rotateX = (right.Y - topLeft.Y) / source.Width, scaleY = (bottom.Y - topLeft.Y) / source.Height;
        var map = new SKMatrix(scaleX, rotateY, topLeft.X - scaleX * source.Left - rotateY * source.Top,
            rotateX, scaleY, topLeft.Y - rotateX * source.Left - scaleY * source.Top, 0, 0, 1);

        _canvas!.Save();
        if (_plus.Clip is not null) _canvas.ClipPath(_plus.Clip, SKClipOperation.Intersect, antialias: true);
        _canvas.SetMatrix(PlusToDestination().PreConcat(map));
        DrawBitmapHighQuality(image, source);
        _canvas.Restore();
    }

    /// <summary>
    /// Decodes an EMF+ bitmap object: compressed data goes through the codec;
    /// 32bpp ARGB and PARGB pixels are copied as they are, 32bpp RGB and 24bpp RGB
    /// pixels are copied with an opaque alpha.
    /// </summary>
    private SKBitmap? DecodePlusImage(byte[] image)
    {
        // The value at +4 must be 1 for a bitmap; anything else is noted as a metafile image.
        if (image.Length < 28 || BitConverter.ToUInt32(image, 4) != 1) // not a bitmap
        {
            _unsupported.Add("EMF+ metafile image");
            return null;
        }

        int width = BitConverter.ToInt32(image, 8), height = BitConverter.ToInt32(image, 12),
            stride = BitConverter.ToInt32(image, 16);
        uint pixelFormat = BitConverter.ToUInt32(image, 20);
        bool embedded = BitConverter.ToUInt32(image, 24) == 1;
        // An embedded flag of 1 at +24 passes the remaining bytes to the codec.
        if (embedded) return DecodeImage(image.AsSpan(28));

        bool commonThirtyTwoBit = pixelFormat is 0x000E200B or 0x0026200A; // 32bppPARGB, 32bppARGB
        bool premultiplied = pixelFormat == 0x000E200B;
        int bytesPerPixel = pixelFormat == 0x00021808 ? 3 : 4;
        bool opaque = pixelFormat is 0x00021808 or 0x00022009; // 24bppRGB, 32bppRGB
        if (!commonThirtyTwoBit && !opaque)
        {
            _unsupported.Add($"EMF+ pixel format 0x{pixelFormat:X8}");
            return null;
        }

        // The stride must hold a full row and all rows must fit: 10 pixels of 24-bit RGB need a
        // stride of at least 30.
        if (width <= 0 || height <= 0 || stride < (long)width * bytesPerPixel || 28L + (long)stride * height > image.Length)
        {
            _unsupported.Add("malformed EMF+ image");
            return null;
        }

        if (!ReserveImagePixels((long)width * height)) return null;

        var output = new SKBitmap(width, height, SKColorType.Bgra8888, premultiplied ? SKAlphaType.Premul : SKAlphaType.Unpremul);
        Span<byte> decoded = output.GetPixelSpan();
        for (int y = 0; y < height; y++)
        {
            ReadOnlySpan<byte> source = image.AsSpan(28 + y * stride, width * bytesPerPixel);
            Span<byte> destination = decoded.Slice(y * output.RowBytes, width * 4);
            // Four-byte alpha formats copy each row unchanged; the RGB formats copy three channels
            // per pixel and set alpha to 255.
            if (commonThirtyTwoBit)
            {
                source.CopyTo(destination);
                continue;
            }

            for (int x = 0; x < width; x++)
            {
                destination[x * 4] = source[x * bytesPerPixel];
                destination[x * 4 + 1] = source[x * bytesPerPixel + 1];
                destination[x * 4 + 2] = source[x * bytesPerPixel + 2];
                destination[x * 4 + 3] = 255;
            }
        }

        output.NotifyPixelsChanged();
        return output;
    }

    /// <summary>
    /// Disposes whichever input is not returned, so callers hand over both paths and keep only the
    /// result.
    /// </summary>
    private static SKPath? Combine(SKPath? current, SKPath next, int mode)
    {
        SKPath? result = CombinePaths(current, next, mode);
        if (current is not null && !ReferenceEquals(current, result))
        {
            current.Dispose();
        }

        if (!ReferenceEquals(next, result))
        {
            next.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Mode 0 replaces. With no current clip, 1 keeps next, 3 and 4 invert next's fill, 5 gives an
    /// empty path, and 2 or others give null, meaning no clip. With a current clip, modes 1 to 5
    /// are intersect, union, xor, difference and reverse difference.
    /// </summary>
    private static SKPath? CombinePaths(SKPath? current, SKPath next, int mode)
    {
        if (mode == 0) return next;
        if (current is null)
        {
            switch (mode)
            {
                case 1:
                    return next;
                case 3:
                case 4:
                    next.FillType = next.FillType == SKPathFillType.EvenOdd ? SKPathFillType.InverseEvenOdd : SKPathFillType.InverseWinding;
                    return next;
                case 5:
                    return new SKPath();
                default:
                    return null;
            }
        }

        return mode switch
        {
            1 => current.Op(next, SKPathOp.Intersect),
            2 => current.Op(next, SKPathOp.Union),
            3 => current.Op(next, SKPathOp.Xor),
            4 => current.Op(next, SKPathOp.Difference),
            5 => current.Op(next, SKPathOp.ReverseDifference),
            _ => next
        };
    }

    private SKPoint[] ReadPoints(int offset, int count, bool wide)
    {
        // Counts are checked against the bytes left in the record: 8 per 32-bit point and 4 per
        // 16-bit point.
        if (count < 0 || count > (_recordEnd - offset) / (wide ? 8 : 4))
        {
            throw new ArgumentException("Point count exceeds the record.");
        }

        var points = new SKPoint[count];
        for (int index = 0; index < count; index++)
        {
            // 16-bit values are read unsigned and cast to short to recover negative coordinates.
            points[index] = wide
                ? new SKPoint(I32(offset + 8 * index), I32(offset + 8 * index + 4))
                : new SKPoint((short)U16(offset + 4 * index), (short)U16(offset + 4 * index + 2));
        }

        return points;
    }

    private SKRect ReadRect(int offset) => new(I32(offset), I32(offset + 4), I32(offset + 8), I32(offset + 12));

    /// <summary>
    /// Reads red, green and blue bytes; the colour is opaque.
    /// </summary>
    private SKColor ReadColor(int offset) => new(_data![offset], _data[offset + 1], _data[offset + 2]);

    private int I32(int offset) => BitConverter.ToInt32(_data!, offset);

    private uint U32(int offset) => BitConverter.ToUInt32(_data!, offset);

    private int U16(int offset) => BitConverter.ToUInt16(_data!, offset);

    private float F32(int offset) => BitConverter.ToSingle(_data!, offset);

    private const uint EmfPlusSignature = 0x2B464D45; // "EMF+"
    private const uint RopSourceCopy = 0x00CC0020;
    private const uint RopSourceAnd = 0x008800C6;
    private const uint RopSourcePaint = 0x00EE0086;
    private const uint RopNoOperation = 0x00AA0029;
    /// <summary>
    /// Pixel budget for all decoded images in one render.
    /// </summary>
    private const long MaxTotalImagePixels = 128L * 1024 * 1024;

    private byte[]? _data;
    /// <summary>
    /// Set by Play before each dispatch and used to bound reads.
    /// </summary>
    private int _recordEnd;
    private long _imagePixels;
    private SKCanvas? _canvas;
    /// <summary>
    /// Set once in Render; transforms must not be requested before then.
    /// </summary>
    private SKMatrix? _deviceToDestination;
    private double _pixelsPerMillimeterX, _pixelsPerMillimeterY;
    private readonly SortedSet<string> _unsupported = new(StringComparer.Ordinal);
    private readonly Stack<DcState> _savedStates = [];
    /// <summary>
    /// Classic handle table of Pen and Brush records; deletion removes the entry.
    /// </summary>
    private readonly Dictionary<uint, object> _objects = [];
    private readonly Dictionary<uint, PlusState> _plusSavedStates = [];
    private readonly Dictionary<uint, byte[]> _plusObjects = [];
    /// <summary>
    /// EMF+ objects still arriving in chunks, with their declared total size.
    /// </summary>
    private readonly Dictionary<uint, (int TotalSize, MemoryStream Bytes)> _plusPending = [];
    /// <summary>
    /// Decoded EMF+ images by object id; null entries record failed decodes.
    /// </summary>
    private readonly Dictionary<uint, SKBitmap?> _plusImages = [];
    private DcState _dc = new();
    private PlusState _plus = new();
    /// <summary>
    /// The last source-AND image waiting for a matching source-paint blit; owned here until used or
    /// replaced.
    /// </summary>
    private (SKBitmap Image, SKRect Destination, SKRectI Source)? _pendingMask;
    private float _plusDpi = 96;
    // When an EMF+ block is present only the EMF+ records are played.
    private bool _usePlus;

    /// <summary>
    /// Classic device-context state; the stock black pen and white brush are the defaults.
    /// </summary>
    private sealed class DcState
    {
        public int MapMode = 1;
        public SKSize WindowExtent = new(1, 1), ViewportExtent = new(1, 1);
        public SKPoint WindowOrigin, ViewportOrigin;
        public object Pen = StockPen(7), Brush = StockBrush(0);
        public int FillMode = 1;
        public SKPath? Clip;

        /// <summary>
        /// MemberwiseClone shares the clip, so it is swapped for a copy; otherwise releasing one
        /// state would dispose the other's clip.
        /// </summary>
        public DcState Clone()
        {
            var clone = (DcState)MemberwiseClone();
            clone.Clip = Clip is null ? null : new SKPath(Clip);
            return clone;
        }

        public void Release() => Clip?.Dispose();
    }

    private sealed record Pen(int Style, float Width, SKColor Color);

    private sealed record Brush(int Style, SKColor Color);

    /// <summary>
    /// Clone copies both clip paths so each saved state owns and releases its own.
    /// </summary>
    private sealed class PlusState
    {
        public SKMatrix ContainerWorld = SKMatrix.Identity, World = SKMatrix.Identity;
        public SKPath? ContainerClip, Clip;
        public float PageScale = 1;

        public PlusState Clone() => new()
        {
            ContainerWorld = ContainerWorld,
            ContainerClip = ContainerClip is null ? null : new SKPath(ContainerClip),
            World = World,
            PageScale = PageScale,
            Clip = Clip is null ? null : new SKPath(Clip)
        };

        public void Release()
        {
            ContainerClip?.Dispose();
            Clip?.Dispose();
        }
    }
}
