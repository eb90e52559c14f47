/*
 * Wraps one System.Drawing image, loading it from a reader, bytes, a file, a GIF frame or a
 * caller's stream, and saving it through ImageHelper or into a data record's alternate stream.
 * Stream loads keep their stream in _resourceStream, since GDI+ needs it open while the image
 * lives. A new stream load disposes the old stream, and Dispose frees both the image and the
 * stream. GetNativeImage returns the bytes a load kept, or encodes PNG once when there are none.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Versioning;
using DataManager;
using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.InteropServices.Images;

/// <summary>
/// .NET-only implementation of <see cref="IImage"/>. Wraps <see cref="System.Drawing.Image"/> / <see cref="System.Drawing.Imaging.Metafile"/> (with ImageHelper) and adds the image-engine-specific APIs (native image, file/resource loading, data-manager save, frame access).
/// </summary>
[SupportedOSPlatform("windows6.1")]
public class SystemDrawingAtomImage : IImage, IDisposable
{
    /// <summary>
    /// Keeps the encoded bytes an image was loaded from; GetNativeImage depends on it being set,
    /// and an image made from a Image object or a file leaves it null until GetNativeImage
    /// encodes one.
    /// </summary>
    private byte[] _imageData;
    /// <summary>
    /// Null until a load succeeds; Height, Width and IsMetaFile read it unchecked and throw when it
    /// is null.
    /// </summary>
    private Image _image;
    /// <summary>
    /// Owned by this instance once stored: the next stream load or Dispose disposes it.
    /// </summary>
    private Stream _resourceStream;

    public void Dispose()
    {
        _image?.Dispose();
        _image = null;
        _resourceStream?.Dispose();
        _resourceStream = null;
    }

    /// <inheritdoc />
    public SystemDrawingAtomImage() { }

    /// <summary>
    /// Adopts the image, so Dispose disposes it. No bytes are kept, so GetNativeImage encodes PNG.
    /// </summary>
    public SystemDrawingAtomImage(Image image)
    {
        _image = image;
    }

    #region IImage
    /// <summary>
    /// Copies from the reader's current position to the end. An empty remainder returns false
    /// before the image and stream are replaced, and decode errors are logged and return false.
    /// </summary>
    public bool LoadFromReader(BinaryReader reader)
    {
        try
        {
            var stream = new MemoryStream();
            {
                reader.BaseStream.CopyTo(stream);
                _imageData = stream.ToArray();
                if (_imageData.Length == 0)
                    return false;

                stream.Seek(0, SeekOrigin.Begin);
                _resourceStream?.Dispose();
                _resourceStream = stream;
                _image = System.Drawing.Image.FromStream(stream);
            }
        }
        catch (Exception x)
        {
            ImageFactory.Logger?.LogWarning(x, "Error loading image.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Null or empty data returns false with nothing changed. The array is kept uncopied, so
    /// GetNativeImage returns this same array.
    /// </summary>
    public bool LoadFromByteArray(byte[] data)
    {
        try
        {
            if (data == null || data.Length == 0)
                return false;
            _imageData = data;
            // The stream is kept open for the image's lifetime.
            var stream = new MemoryStream(data);
            _resourceStream?.Dispose();
            _resourceStream = stream;
            _image = System.Drawing.Image.FromStream(stream);
        }
        catch (Exception x)
        {
            ImageFactory.Logger?.LogWarning(x, "Error loading image.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// A non-Bitmap that is not a Metafile reaches SaveMetafile as null through the as cast and
    /// returns false.
    /// </summary>
    public bool SaveToDataManager(DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType)
    {
        symbolType = null;
        return _image switch
        {
            null => false,
            Bitmap b => SaveBitmap(dataRecord, b, streamIndex, out symbolType),
            _ => SaveMetafile(dataRecord, _image as Metafile, streamIndex, out symbolType)
        };
    }

    public bool SaveImage(BinaryWriter writer, bool forceJpegCompression) =>
        ImageHelper.SaveImage(_image, writer, forceJpegCompression);

    /// <summary>
    /// Only stream index 0 gets a symbol type, WMF or EMF according to the header. The bytes are
    /// zip-compressed, and an exception while extracting or writing makes the callback return
    /// false.
    /// </summary>
    private bool SaveMetafile(DataRecord dataRecord, Metafile metafile, int streamIndex, out SymbolImageType? symbolType)
    {
        symbolType = null;
        if (metafile == null)
            return false;
        if (streamIndex == 0)
        {
            var metaHeader = metafile.GetMetafileHeader();
            symbolType = metaHeader.IsWmf() ? SymbolImageType.WMF : SymbolImageType.EMF;
        }

        return
            dataRecord.SaveSpecificAltStream(
                streamIndex,
                (writer, _) =>
                {
                    try
                    {
                        var bytes = MetafileHelper.GetDataFromMetafile(metafile);
                        writer.Write(bytes);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                },
                null,
                RecordCompressionEnum.ZipLib);
    }

    /// <summary>
    /// Alpha formats, 4- or 8-bit indexed bitmaps, and images decoded from PNG or GIF save as PNG;
    /// everything else saves as JPEG. For example, a 24-bit bitmap read from a BMP becomes JPEG,
    /// while one read from a PNG stays PNG.
    /// </summary>
    private static bool SaveBitmap(DataRecord dataRecord, Bitmap bitmap, int streamIndex,
        out SymbolImageType? symbolType)
    {
        symbolType = null;
        if (bitmap == null)
            return false;
        // Out parameters cannot be assigned inside a lambda, so the callback records the type here
        // and it is copied out after the save.
        SymbolImageType? localType = null;

        var saved = dataRecord.SaveSpecificAltStream(streamIndex,
            (writer, _) =>
            {
                try
                {
                    var saveFormat = ImageFormat.Jpeg;
                    if (System.Drawing.Image.IsAlphaPixelFormat(bitmap.PixelFormat))
                        saveFormat = ImageFormat.Png;
                    else if (bitmap.PixelFormat == PixelFormat.Format8bppIndexed ||
                             bitmap.PixelFormat == PixelFormat.Format4bppIndexed)
                        saveFormat = ImageFormat.Png;
                    else if (bitmap.RawFormat.Equals(ImageFormat.Png) || bitmap.RawFormat.Equals(ImageFormat.Gif))
                        saveFormat = ImageFormat.Png;

                    if (streamIndex == 0) //- this is the main stream type in act3 files
                    {
                        localType = saveFormat == ImageFormat.Jpeg ? SymbolImageType.JPG : SymbolImageType.PNG;
                    }

                    bitmap.Save(writer.BaseStream, saveFormat);
                    return true;
                }
                catch
                {
                    return false;
                }
            }, null, RecordCompressionEnum.None);
        // Copied even when the save fails.
        symbolType = localType;
        return saved;
    }

    /// <summary>
    /// The PNG is encoded once and cached, so later frame changes or MakeTransparent calls do not
    /// show in what this returns. With no bytes and no image, Save throws.
    /// </summary>
    public object GetNativeImage()
    {
        if (_imageData == null)
        {
            using var image = new MemoryStream();
            _image.Save(image, ImageFormat.Png);
            _imageData = image.ToArray();
        }

        return _imageData;
    }

    /// <inheritdoc />
    public void InitFromGifFile(string imagePath, int frameIndex)
    {
        // Unlike InitFromFile, errors propagate to the caller, and _imageData is left as it was.
        var bmp = new Bitmap(imagePath);
        var dim = ImageHelper.GetFrameDimension(bmp);
        bmp.GetFrameCount(dim);
        bmp.SelectActiveFrame(dim, frameIndex);
        _image = bmp;
    }

    public bool InitFromFile(string fileName)
    {
        try
        {
            _image = System.Drawing.Image.FromFile(fileName);
        }
        catch (Exception x)
        {
            ImageFactory.Logger?.LogWarning(x, "Error loading image.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The caller's stream is adopted: the next stream load or Dispose disposes it, so the caller
    /// must keep it open and must not dispose it.
    /// </summary>
    public bool InitFromResourceStream(Stream resourceStream)
    {
        try
        {
            _resourceStream?.Dispose();
            _resourceStream = resourceStream;
            _image = System.Drawing.Image.FromStream(resourceStream);
        }
        catch (Exception x)
        {
            ImageFactory.Logger?.LogWarning(x, "Error loading image.");
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    public void SetImageFrame(int imgFrame)
    {
        try
        {
            // A null dimension is treated as single-frame, as in NumFrames, so nothing is
            // selected; errors are swallowed.
            var dim = ImageHelper.GetFrameDimension(_image);
            if (dim != null)
                _image.SelectActiveFrame(dim, imgFrame);
        }
        catch
        {
            // Ignore errors
        }
    }

    /// <inheritdoc />
    public IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill)
    {
        return new SystemDrawingAtomImage(ImageHelper.ResizeImage(_image, width, height, flags));
    }

    /// <inheritdoc />
    public int? GetPixelAlpha(int x, int y)
    {
        // Never returns null: a non-Bitmap image reports 255, the alpha of Color.Black, and
        // coordinates outside a bitmap make GetPixel throw.
        var pixel = (_image as Bitmap)?.GetPixel(x, y) ?? Color.Black;
        return pixel.A;
    }

    /// <inheritdoc />
    public bool IsValid => _image != null;

    /// <inheritdoc />
    public int Height => _image.Height;

    /// <inheritdoc />
    public int Width => _image.Width;

    /// <inheritdoc />
    public int NumFrames
    {
        get
        {
            try
            {
                // No frame dimension, or any error, counts as one frame.
                var dim = ImageHelper.GetFrameDimension(_image);
                return dim != null ? _image.GetFrameCount(dim) : 1;
            }
            catch
            {
                return 1;
            }
        }
    }

    /// <inheritdoc />
    public bool UsesTransparency(uint rawArgb)
    {
        using var tempBmp = new Bitmap(_image);
        // Alpha is forced to 255, so only opaque pixels of that RGB match; for example, 0x00FF00FF
        // compares as 0xFFFF00FF.
        var compareColor = Color.FromArgb((int)rawArgb | unchecked((int)0xFF000000u));
        if (tempBmp.PixelFormat == PixelFormat.Format8bppIndexed ||
            tempBmp.PixelFormat == PixelFormat.Format4bppIndexed)
        {
            // A color absent from an indexed bitmap's palette cannot be in any pixel, so the scan
            // is skipped.
            if (tempBmp.Palette != null && tempBmp.Palette.Entries != null)
            {
                var found = false;
                foreach (var c in tempBmp.Palette.Entries)
                {
                    if (c == compareColor)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    return false;
            }
        } // there's a transparent pixel somewhere in here

        // The step is 3 unless pixels/3 exceeds 25000, in which case it is pixels/25000. A
        // 1000x1000 image gives step 40 and 25x25 = 625 samples, and a match between samples is
        // missed.
        var step = 3;

        // limit how much we'll actually check for pixel transpareny.  if the image is more than 25000 pixels, then
        // we need to sample more coarsely
        if ((_image.Height * _image.Width) / step > 25000)
            step = (_image.Height * _image.Width) / 25000;


        for (var y = 0; y < _image.Height; y += step)
        {
            for (var x = 0; x < _image.Width; x += step)
            {
                var pixel = tempBmp.GetPixel(x, y);
                if (pixel == compareColor)
                    return true;
            }
        }

        return false;
    }

    /// <inheritdoc />
    public void MakeTransparent(uint rawArgb)
    {
        // Only a Bitmap changes; alpha is forced to 255 as in UsesTransparency.
        if (!(_image is Bitmap bitmap))
            return;
        var compareColor = Color.FromArgb((int)rawArgb | unchecked((int)0xFF000000u));
        bitmap.MakeTransparent(compareColor);
    }

    /// <inheritdoc />
    public float ImageScale => 1.0f;

    /// <inheritdoc />
    public bool IsMetaFile => _image.RawFormat.Equals(ImageFormat.Emf) || _image.RawFormat.Equals(ImageFormat.Wmf);

    /// <inheritdoc />
    public bool IsVector => false;
    /// <inheritdoc />
    public bool SupportsMetaFiles => true;
    #endregion
}
