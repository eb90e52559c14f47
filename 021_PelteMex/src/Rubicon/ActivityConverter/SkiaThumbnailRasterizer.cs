namespace PelteMex.Rubicon.ActivityConverter;

using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using PelteMex.Rubicon.Rubicon;

/// <summary>
/// Entry point for the converter's native SkiaSharp rasterizer over the given font directories,
/// for flows that render a page without going through the full headless converter.
/// </summary>
public static class SkiaThumbnailRasterizer
{
	/// <summary>Creates the raster thumbnail service over the given font directories. The service type is <see cref="PelteMex.Rubicon.ActivityConverter.Internal.Skia.SkiaThumbnailGeneratorService"/>.</summary>
	/// <param name="fontDirectories">Font directories in precedence order (earlier wins).</param>
	/// <param name="logger">Optional logger forwarded to the rasterizer.</param>
	public static IThumbnailGeneratorService Create(IEnumerable<string> fontDirectories, ILogger logger = null)
	{
		// Checked here as well, so the parameter name is reported against this entry point.
		if (fontDirectories is null)
		{
			throw new ArgumentNullException(nameof(fontDirectories));
		}

		return ConverterRenderingFactory.CreateRasterizer(fontDirectories, logger);
	}
}
