using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

using PelteMex.Atom.Render;
using PelteMex.Core;
using Microsoft.Extensions.Logging;

namespace PelteMex.Rubicon.InteropServices.Images;

/// <summary>
/// A helper class to provide assistance with image allocation, release, and manipulation.
/// There is no reason to make this class nonstatic - it carries no state.
/// </summary>
[SupportedOSPlatform("windows6.1")]
public static class ImageHelper {
  /// <summary>
  /// Set up a graphics element for fast resizing
  /// </summary>
  /// <param name="g"></param>
  public static void SetupResizeImage(Graphics g) {
    if (g == null) {
      return;
    }

    g.SmoothingMode = SmoothingMode.HighQuality;
    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
    g.CompositingQuality = CompositingQuality.HighQuality;
    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
  }

  /// <summary>
  /// Unset Graphics element resize style
  /// </summary>
  /// <param name="g"></param>
  public static void UnsetupResizeImage(Graphics g) {
    if (g == null) {
      return;
    }

    g.SmoothingMode = SmoothingMode.Default;
    g.PixelOffsetMode = PixelOffsetMode.Default;
    g.CompositingQuality = CompositingQuality.Default;
    g.InterpolationMode = InterpolationMode.Default;
  }

  /// <summary>
  /// Return a resized version of the image.
  /// </summary>
  /// <param name="fromImage"></param>
  /// <param name="width"></param>
  /// <param name="height"></param>
  /// <returns></returns>
  public static Bitmap? ResizeImage(Image fromImage, int width, int height) {
    return ResizeImage(
      fromImage,
      width,
      height,
      ImgSizeFlags.KeepAspect | ImgSizeFlags.Smooth,
      null);
  }

  public static Bitmap? ResizeImage(Image fromImage, int width, int height, ImgSizeFlags flags) {
    return ResizeImage(fromImage, width, height, flags, null);
  }

  /// <summary>
  /// Return a resized version of the image.
  /// </summary>
  /// <param name="fromImage"></param>
  /// <param name="width"></param>
  /// <param name="height"></param>
  /// <returns></returns>
  /// <remarks>
  /// Maintains aspect ratio, if desired.
  /// If the crop text flag is set, the result is cropped to the aspect rectangle,
  /// aligned to the top left. It only takes effect when keepAspect is set.
  /// </remarks>
  public static Bitmap? ResizeImage(Image fromImage, int width, int height, ImgSizeFlags flags, Brush? backgroundBrush) {
    if (fromImage == null) {
      return null;
    }

    // If both sizes are zero or negative, the source size is kept. If only one is, it is derived
    // from the other to keep the source proportions: a 400x300 source asked for width 200 and
    // height 0 gets height 200*300/400 = 150.
    if ((width <= 0) && (height <= 0)) {
      width = fromImage.Width;
      height = fromImage.Height;
    } else if (width <= 0) {
      width = (int) ((float) (height * fromImage.Width) / fromImage.Height);
    } else if (height <= 0) {
      height = (int) ((float) (width * fromImage.Height) / fromImage.Width);
    }

    // These hold the size asked for, before supersampling or cropping changes width and height, so
    // the fallback in the catch block retries at that same size.
    int nOldWidth = width;
    int nOldHeight = height;

    bool keepAspect = (flags & ImgSizeFlags.KeepAspect) != 0;
    bool cropText = ((flags & ImgSizeFlags.SizeToAspectRect) != 0) && keepAspect;
    bool useSmallerRender = (flags & ImgSizeFlags.Smooth) != 0 || (flags & ImgSizeFlags.ExtraSmooth) != 0;
    bool isBitmap = fromImage is Bitmap;
    int fidelityMultiplier = 2;

    if ((flags & ImgSizeFlags.ExtraSmooth) != 0) {
      fidelityMultiplier = 3;
    }

    bool bCleanUpFromImage = false;

    if (!isBitmap && fidelityMultiplier == 1) {
      useSmallerRender = false;
    }

    // See if the clipping alignment is left-top or center-middle.
    HorizontalJust horizJust = cropText ? HorizontalJust.Left : HorizontalJust.Center;
    VerticalJust vertJust = cropText ? VerticalJust.Top : VerticalJust.Center;

    int borderSize = 0;

    // Non-bitmap sources are drawn enlarged inside a border and then scaled down. With
    // ExtraSmooth, 100x50 becomes 300x150 in a 3-pixel border, a 306x156 intermediate bitmap.
    if (!isBitmap && useSmallerRender && fidelityMultiplier > 1) {
      borderSize = fidelityMultiplier;
      width *= fidelityMultiplier;
      height *= fidelityMultiplier;
    }

    Rectangle fromRect = new(0, 0, fromImage.Width, fromImage.Height);

    // Destination aspects can go in only if the flags allow us.
    Rectangle toRect = keepAspect ? PelteMex.Core.Common.AspectRect(fromImage.Width, fromImage.Height, width, height, horizJust, vertJust, true) :
        new Rectangle(0, 0, width, height);

    // Cropping shrinks the output to the aspect rectangle. cropText forces Left/Top justification,
    // so that rectangle starts at the origin and no empty margin is left.
    if (cropText) {
      width = toRect.Width;
      height = toRect.Height;
    }

    try {
      // Create a destination bitmap.
      // Always create new and never doctor the original, regardless of resize flags...
      Bitmap toImage = new(
        width + (2 * borderSize),
        height + (2 * borderSize),
        PixelFormat.Format32bppArgb);

      Graphics graphics = Graphics.FromImage(toImage);

      if (backgroundBrush != null) {
        graphics.FillRectangle(backgroundBrush, 0, 0, width + (2 * borderSize), height + (2 * borderSize));
      }

      if (useSmallerRender) {
        if (!isBitmap) {
          // Can't do a fractional draw on a non-bitmap image because it draws the 
          // image as a 1 pixel wide frame around the image if two commands are issued.
          toRect.X += borderSize;
          toRect.Y += borderSize;

          graphics.DrawImage(fromImage, toRect);

          graphics.Dispose();

          // The second pass reads only the enlarged drawing, skipping the border pixels around it.
          fromRect = new(borderSize, borderSize, width, height);

          // Integer division undoes the enlargement, so 300x150 / 3 gives 100x50. If a cropped
          // size doesn't divide evenly, the remainder is dropped.
          width /= fidelityMultiplier;
          height /= fidelityMultiplier;
          toRect = new(0, 0, width, height);

          // The intermediate bitmap becomes the source, so the final draw takes the bitmap path
          // with an explicit source rectangle. Only this intermediate is disposed here, never the
          // caller's image.
          fromImage = toImage;

          isBitmap = true;
          bCleanUpFromImage = true;

          toImage = new(width, height, PixelFormat.Format32bppArgb);

          graphics = Graphics.FromImage(toImage);
        }

        // High-quality settings apply only to the final draw. The enlarged first draw above uses
        // the defaults.
        SetupResizeImage(graphics);
      }

      if (isBitmap) {
        graphics.DrawImage(fromImage, toRect, fromRect, GraphicsUnit.Pixel);
      } else {
        graphics.DrawImage(fromImage, toRect);
      }

      if (bCleanUpFromImage) {
        fromImage.Dispose();
      }

      graphics.Dispose();

      return toImage;
    }
    catch {
      // Retry once without Smooth and ExtraSmooth. In that retry useSmallerRender is false, so a
      // second failure returns null instead of recursing again.
      if (useSmallerRender) {
        return ResizeImage(fromImage, nOldWidth, nOldHeight,
          flags & ~ImgSizeFlags.Smooth & ~ImgSizeFlags.ExtraSmooth, backgroundBrush);
      }

      return null;
    }
  }

  /// <summary>
  /// Determines the best format to save an image. PNG is used for images with transparency,
  /// indexed pixels or a PNG/GIF source, and JPEG is used for all others. Metafiles are saved as
  /// JPG unless allowVectorFiles is true; in such case, a metafile is saved as EMF or WMF
  /// according to its header.
  /// </summary>
  /// <param name="img"></param>
  /// <param name="allowVectorFiles"></param>
  /// <returns></returns>
  public static ImageFormat GetBestImageFormat(Image? img, bool allowVectorFiles) {
    if (img == null) {
      return ImageFormat.Jpeg;
    }

    // Metafiles are only treated as vectors when allowed. Otherwise they fall through to the
    // raster pixel-format checks below.
    if (allowVectorFiles && img is Metafile) {
      Metafile? metafile = img as Metafile;

      if (metafile == null) {
        return ImageFormat.Jpeg;
      }

      MetafileHeader? metaHeader = metafile.GetMetafileHeader();

      if (metaHeader == null) {
        return ImageFormat.Jpeg;
      }

      if (metaHeader.IsEmfOrEmfPlus()) {
        return ImageFormat.Emf;
      }

      if (metaHeader.IsWmf()) {
        return ImageFormat.Wmf;
      }
      return ImageFormat.Jpeg;
    }

    ImageFormat returnValue = ImageFormat.Jpeg;

    if (Image.IsAlphaPixelFormat(img.PixelFormat)) {
      returnValue = ImageFormat.Png;
    }
    else {
      const PixelFormat pf402 = PixelFormat.Format4bppIndexed;
      const PixelFormat pf803 = PixelFormat.Format8bppIndexed;

      // Indexed images, and PNG or GIF sources, are saved as PNG so their exact pixel values
      // survive. JPEG would alter them.
      if ((img.PixelFormat == pf803) || (img.PixelFormat == pf402)) {
        returnValue = ImageFormat.Png;
      }
      else if (img.RawFormat.Equals(ImageFormat.Png) || img.RawFormat.Equals(ImageFormat.Gif)) {
        returnValue = ImageFormat.Png;
      }
    }

    return returnValue;
  }

  /// <summary>
  /// With Pack = 1, the sequential fields take nine ints and two shorts: 36 + 4 = 40 bytes.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct BitmapInfoHeader {
    public int biSize;
    public int biWidth;
    public int biHeight;
    public short biPlanes;
    public short biBitCount;
    public int biCompression;
    public int biSizeImage;
    public int biXPelsPerMeter;
    public int biYPelsPerMeter;
    public int biClrUsed;
    public int biClrImportant;
  }

  /// <summary>
  /// Stores an image into a binary writer.
  /// </summary>
  /// <param name="img"></param>
  /// <param name="writer"></param>
  /// <param name="forceJpegCompression"></param>
  /// <returns></returns>
  public static bool SaveImage(Image? img, BinaryWriter writer, bool forceJpegCompression) {
    if ((img == null) || (writer == null)) {
      return false;
    }

    Metafile? metaFile = img as Metafile;

    // Metafiles are written as their raw metafile bytes rather than through Image.Save. A failure
    // here returns false without logging.
    if (metaFile != null) {
      try {
        byte[]? metaData = MetafileHelper.GetDataFromMetafile(metaFile);

        if (metaData == null) {
          return false;
        }

        writer.Write(metaData);
      }
      catch {
        return false;
      }
    }
    else {
      // Metafiles took the branch above, so here the chosen format is always a raster one.
      ImageFormat imageFormat = forceJpegCompression ? ImageFormat.Jpeg : GetBestImageFormat(img, true);

      try {
        img.Save(writer.BaseStream, imageFormat);
      }
      catch (Exception ex) {
        ImageFactory.Logger?.LogError(ex, "Error saving image as '{Format}'.", imageFormat);
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Returns the FrameDimension for getting or setting the active frame of an image. Derives the
  /// value from the frame list from the image, selecting the Page FrameDimension as a priority
  /// if present, the first one in the list if not.
  /// </summary>
  /// <param name="image"></param>
  /// <returns></returns>
  public static FrameDimension? GetFrameDimension(Image image) {
    if (image == null) {
      return null;
    }

    Guid[]? guids = image.FrameDimensionsList;

    if (guids == null || guids.Length == 0) {
      return null;
    }

    // Page is looked for only when several dimensions are listed. A single entry is returned
    // whatever it is.
    if (guids.Length > 1) {
      foreach (Guid guid in guids) {
        if (guid == FrameDimension.Page.Guid) {
          return new FrameDimension(guid);
        }
      }
    }
    return new FrameDimension(guids[0]);
  }
}
