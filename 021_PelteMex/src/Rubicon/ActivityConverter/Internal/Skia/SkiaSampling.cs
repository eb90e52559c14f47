using System;
using SkiaSharp;

namespace PelteMex.Rubicon.ActivityConverter.Internal.Skia;

/// <summary>
/// Resampling quality for image draws: Cubic resampling is used when the image is not scaled down
/// on either axis, and Mipmap is used otherwise (downscaling).
/// </summary>
internal static class SkiaSampling
{
    private static readonly SKSamplingOptions Cubic = new(SKCubicResampler.Mitchell);
    private static readonly SKSamplingOptions Mipmap = new(SKFilterMode.Linear, SKMipmapMode.Linear);

    public static SKSamplingOptions ForImageToDevice(SKMatrix imageToDevice)
    {
        // The column lengths of the linear part give the axis scale even under rotation or skew;
        // for example a 90-degree turn with half size gives 0.5 on both axes.
        float xScale = MathF.Sqrt(imageToDevice.ScaleX * imageToDevice.ScaleX + imageToDevice.SkewY * imageToDevice.SkewY);
        float yScale = MathF.Sqrt(imageToDevice.SkewX * imageToDevice.SkewX + imageToDevice.ScaleY * imageToDevice.ScaleY);
        // Shrinking on either axis picks mipmaps, since cubic sampling alone would alias when
        // minifying.
        return xScale < 1f || yScale < 1f ? Mipmap : Cubic;
    }
}
