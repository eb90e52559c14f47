namespace PelteMex.Rubicon.ActivityConverter;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Images;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.ActivityConverter.Internal.Skia;

/// <summary>
/// Assembles the converter's own rendering services over its staged bundled fonts — the
/// HarfBuzz measurement service, the render-data generator built on it, the native SkiaSharp
/// rasterizer that encodes thumbnail images, and the <see cref="ThumbnailGenerator"/> over both.
/// </summary>
public static class ConverterRenderingFactory
{
	/// <summary>Creates the measurement service and render-data generator over the staged bundled fonts.</summary>
	/// <param name="fontDirectories">Font directories in precedence order (earlier wins).</param>
	/// <param name="loggerFactory">
	/// Factory for the generator and services; defaults to <see cref="NullLoggerFactory.Instance"/>.
	/// </param>
	public static ConverterRenderingBundle Create(IEnumerable<string> fontDirectories, ILoggerFactory loggerFactory = null)
	{
		if (fontDirectories is null)
		{
			throw new ArgumentNullException(nameof(fontDirectories));
		}

		ILoggerFactory factory = loggerFactory ?? NullLoggerFactory.Instance;
		// Materialized once so the measurement service and the rasterizer see the same directory
		// list in the same order.
		string[] fontDirs = fontDirectories.ToArray();

		// Measurement and rasterization each resolve fonts from fontDirs themselves, so reordering
		// the list changes both.
		HarfBuzzTextMeasurementService textMeasurement = new(new BundledFontResolver(fontDirs));

		RenderDataGenerator renderDataGenerator = new(textMeasurement, factory.CreateLogger<RenderDataGenerator>());

		IThumbnailGeneratorService rasterizer = CreateRasterizer(fontDirs, factory.CreateLogger("SkiaThumbnailGeneratorService"));

		// Built last because it needs both the rasterizer and the render-data generator.
		ThumbnailGenerator thumbnailGenerator = new(rasterizer, renderDataGenerator);

		return new ConverterRenderingBundle(textMeasurement, renderDataGenerator, rasterizer, thumbnailGenerator);
	}

	/// <summary>
	/// The native SkiaSharp rasterizer over the given font directories, for flows that render
	/// a page without going through <see cref="Create"/>'s full bundle.
	/// </summary>
	/// <param name="fontDirectories">Font directories in precedence order.</param>
	/// <param name="logger">Optional logger forwarded to the rasterizer.</param>
	public static IThumbnailGeneratorService CreateRasterizer(IEnumerable<string> fontDirectories, ILogger logger = null)
	{
		if (fontDirectories is null)
		{
			throw new ArgumentNullException(nameof(fontDirectories));
		}

		// A null logger is swapped for NullLogger, so the service always has one.
		return new SkiaThumbnailGeneratorService(new SkiaTypefaceProvider(fontDirectories), logger ?? NullLogger.Instance);
	}
}
