/*
 * Decodes image bytes from a reader, an array, a file or a stream into one unpremultiplied
 * RGBA8888 SKBitmap, and rejects images above a pixel cap. Hands the image to the renderer as a
 * PNG data URI, cached until a reload or MakeTransparent clears it. Saving encodes PNG or JPEG to
 * a writer. Resizing returns a new instance, or a proxy of this one when the size is unchanged.
 * Colour-keyed transparency edits pixel bytes in place. Most members dereference the bitmap, so a
 * successful load must come first.
 */
using System.Runtime.InteropServices;
using DataManager;
using PelteMex.Atom.Render;
using PelteMex.AtlasCore.NetStandard.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;
using SkiaSharp;

namespace PelteMex.Rubicon.ActivityConverter.Internal;

/// <summary>
/// Skia-backed raster implementation of <see cref="IImage"/>, supplied to the shared render
/// pipeline. Pixel operations work on the bitmap's data directly.
/// </summary>
internal sealed class SkiaAtomImage : IImage, IDisposable
{
    private const int JpegQuality = 75;
    /// <summary>
    /// 33,554,432 is 8192 × 4096, which is 128 MiB at 4 bytes per pixel.
    /// </summary>
    private const long MaxImagePixels = 33_554_432L;

    private SkiaSharp.SKBitmap? _bitmap;
    private string? _imageData;
    /// <summary>
    /// Set from the codec's frame count with a floor of 1, although only the first frame is ever
    /// decoded.
    /// </summary>
    private int _frameCount = 1;
    /// <summary>
    /// The stream adopted by InitFromResourceStream, kept until it is replaced or Dispose runs.
    /// </summary>
    private Stream? _resourceStream;

    public SkiaAtomImage()
    {
    }

    /// <summary>
    /// Used by ResizeImage to wrap the freshly resized bitmap in a new instance.
    /// </summary>
    private SkiaAtomImage(SkiaSharp.SKBitmap bitmap)
    {
        _bitmap = bitmap;
    }

    public bool LoadFromReader(BinaryReader reader)
    {
        // Reads the reader's base stream from its current position to the end; the reader itself
        // is not disposed.
        if (!TryLoad(() => ReadAll(reader.BaseStream)))
        {
            return false;
        }

        // The result is discarded; the call eagerly builds and caches the data URI.
        GetNativeImage();
        return true;
    }

    public bool LoadFromByteArray(byte[] data)
    {
        return TryLoad(() => data);
    }

    public bool SaveToDataManager(DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType)
    {
        // Unknown is reported as the symbol type regardless of the encoding written.
        symbolType = SymbolImageType.Unknown;
        // The image is written through SaveImage as PNG, with no record compression.
        return dataRecord.SaveSpecificAltStream(
            streamIndex,
            (writer, _) => SaveImage(writer, false),
            null,
            RecordCompressionEnum.None);
    }

    public bool SaveImage(BinaryWriter writer, bool forceJpegCompression)
    {
        // JPEG has no alpha channel, so forced JPEG loses transparency that PNG keeps.
        using var encoded = forceJpegCompression
            ? _bitmap!.Encode(SKEncodedImageFormat.Jpeg, JpegQuality)
            : _bitmap!.Encode(SKEncodedImageFormat.Png, 100);
        // An encode failure returns false before anything is written to the stream.
        if (encoded == null)
        {
            return false;
        }

        encoded.SaveTo(writer.BaseStream);
        return true;
    }

    public object GetNativeImage()
    {
        // The cached URI is reused until Load or MakeTransparent resets it to null.
        if (_imageData == null)
        {
            if (_bitmap == null)
            {
                throw new InvalidOperationException("Image not loaded or disposed.");
            }

            using var encoded = _bitmap.Encode(SKEncodedImageFormat.Png, 100);
            _imageData = "data:image/png;base64," + Convert.ToBase64String(encoded.AsSpan());
        }

        return _imageData;
    }

    public void InitFromGifFile(string imagePath, int frameIndex)
    {
        // Frames are not selectable; the GIF's first frame is used.
        Load(File.ReadAllBytes(imagePath));
    }

    public bool InitFromFile(string fileName)
    {
        return TryLoad(() => File.ReadAllBytes(fileName));
    }

    public bool InitFromResourceStream(Stream resourceStream)
    {
        // The previous stream is disposed first, and the new one is owned even if decoding fails.
        _resourceStream?.Dispose();
        _resourceStream = resourceStream;
        return TryLoad(() => ReadAll(resourceStream));
    }

    public void SetImageFrame(int imgFrame)
    {
        // Animation frames are not selectable; the first frame is used.
    }

    public IImage? ResizeImage(int width, int height, ImgSizeFlags flags, object? backgroundFill)
    {
        if (_bitmap == null)
        {
            return null;
        }

        // CalcNewSize may adjust width and height by ref, and those adjusted values are what get
        // checked.
        ImageSizing.CalcNewSize(this, ref width, ref height);
        // The long cast avoids int overflow: 8192 × 4097 is 33,562,624, which is over the cap, so
        // the result is null.
        if (width <= 0 || height <= 0 || (long)width * height > MaxImagePixels)
        {
            return null;
        }

        // An unchanged size returns a proxy around this instance instead of copying the bitmap.
        if (_bitmap.Width == width && _bitmap.Height == height)
        {
            return new ManualDisposeImageProxy(this);
        }

        // Downscaling uses mipmapped linear filtering; upscaling uses Catmull-Rom.
        var sampling = width < _bitmap.Width || height < _bitmap.Height
            ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)
            : new SKSamplingOptions(SKCubicResampler.CatmullRom);
        var resized = _bitmap.Resize(_bitmap.Info.WithSize(width, height), sampling);
        return resized != null ? new SkiaAtomImage(resized) : null;
    }

    public int? GetPixelAlpha(int x, int y)
    {
        // Out-of-range coordinates return null, but a loaded bitmap is still required.
        if (x < 0 || y < 0 || x >= _bitmap!.Width || y >= _bitmap.Height)
        {
            return null;
        }
        return _bitmap.GetPixel(x, y).Alpha;
    }

    public bool UsesTransparency(uint rawArgb)
    {
        // Probe a coarse grid of pixels.
        var step = Math.Max(1, (int)Math.Sqrt(_bitmap!.Width * (long)_bitmap.Height / 25_000.0));
        var pixels = _bitmap.GetPixelSpan();
        var rowBytes = _bitmap.RowBytes;
        for (var y = 0; y < _bitmap.Height; y += step)
        {
            // Rows are addressed through the RowBytes stride, because rows may be padded beyond
            // Width × 4 bytes.
            var row = pixels.Slice(y * rowBytes, _bitmap.Width * 4);
            for (var x = 0; x < _bitmap.Width; x += step)
            {
                // The first RGB match returns true; the alpha of the existing pixel and of rawArgb
                // are both ignored.
                if (MatchesRgb(row.Slice(x * 4, 4), rawArgb))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void MakeTransparent(uint rawArgb)
    {
        var pixels = _bitmap!.GetPixelSpan();
        var rowBytes = _bitmap.RowBytes;
        for (var y = 0; y < _bitmap.Height; y++)
        {
            var row = pixels.Slice(y * rowBytes, _bitmap.Width * 4);
            for (var x = 0; x < _bitmap.Width; x++)
            {
                var pixel = row.Slice(x * 4, 4);
                if (MatchesRgb(pixel, rawArgb))
                {
                    // Byte 3 is alpha in RGBA8888, and since the format is unpremultiplied the RGB
                    // bytes are kept as they are.
                    pixel[3] = 0;
                }
            }
        }
        // Skia is told about the direct writes, and the cache is cleared so the next
        // GetNativeImage re-encodes.
        _bitmap.NotifyPixelsChanged();
        _imageData = null;
    }

    public bool IsValid => _bitmap != null;

    public int Height => _bitmap!.Height;

    public int Width => _bitmap!.Width;

    public float ImageScale => 1f;

    public int NumFrames => _frameCount;

    public bool IsMetaFile => false;

    public bool IsVector => false;

    public bool SupportsMetaFiles => false;

    /// <summary>
    /// The ARGB uint holds red in bits 16–23, green in 8–15 and blue in 0–7, so 0xFF00FF00 matches
    /// pure green.
    /// </summary>
    private static bool MatchesRgb(ReadOnlySpan<byte> rgba, uint color)
    {
        return rgba[0] == (byte)(color >> 16)
            && rgba[1] == (byte)(color >> 8)
            && rgba[2] == (byte)color;
    }

    /// <summary>
    /// Any exception is logged as a warning, if ImageFactory.Logger is set, and turned into false.
    /// The old bitmap stays, because Load replaces it only on success.
    /// </summary>
    private bool TryLoad(Func<byte[]> readBytes)
    {
        try
        {
            Load(readBytes());
            return true;
        }
        catch (Exception ex)
        {
            ImageFactory.Logger?.LogWarning(ex, "Error loading image.");
            return false;
        }
    }

    private void Load(byte[] bytes)
    {
        using var data = SkiaSharp.SKData.CreateCopy(bytes);
        using var codec = SkiaSharp.SKCodec.Create(data)
            ?? throw new InvalidDataException("Unsupported or corrupt image data.");

        // Bound the decoded allocation; dimensions come from untrusted archive content.
        if ((long)codec.Info.Width * codec.Info.Height > MaxImagePixels)
        {
            throw new InvalidDataException($"Image of {codec.Info.Width}x{codec.Info.Height} pixels exceeds the size limit.");
        }

        // Every source is decoded to RGBA8888 unpremultiplied, which the 4-byte pixel offsets and
        // alpha index 3 elsewhere depend on.
        var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SkiaSharp.SKColorType.Rgba8888, SkiaSharp.SKAlphaType.Unpremul);
        var decoded = new SkiaSharp.SKBitmap(info);
        var result = codec.GetPixels(info, decoded.GetPixels());
        // IncompleteInput is accepted, so truncated data still produces a bitmap.
        if (result != SkiaSharp.SKCodecResult.Success && result != SkiaSharp.SKCodecResult.IncompleteInput)
        {
            decoded.Dispose();
            throw new InvalidDataException($"Image decode failed: {result}.");
        }

        // The old bitmap is disposed only after the new one has decoded successfully.
        _bitmap?.Dispose();
        _bitmap = decoded;
        _frameCount = Math.Max(1, codec.FrameCount);
        _imageData = null;
    }

    private static byte[] ReadAll(Stream stream)
    {
        // Copies from the stream's current position to its end.
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }

    /// <summary>Release the native pixel buffer deterministically.</summary>
    public void Dispose()
    {
        // _imageData is not cleared here, so a previously cached data URI is still returned after
        // Dispose.
        _bitmap?.Dispose();
        _bitmap = null;
        _resourceStream?.Dispose();
        _resourceStream = null;
    }

}
