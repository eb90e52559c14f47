namespace PelteMex.Rubicon.ActivityConverter;

using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Rubicon;

/// <summary>The converter's rendering services, built together over one set of font directories.</summary>
public sealed class ConverterRenderingBundle
{
	/// <summary>
	/// Only the factory builds this, so all four services share the same font directories.
	/// </summary>
	internal ConverterRenderingBundle(ITextMeasurementService textMeasurement, IRenderDataGenerator renderDataGenerator, IThumbnailGeneratorService rasterizer, IThumbnailGenerator thumbnailGenerator)
	{
		this.TextMeasurement = textMeasurement;
		this.RenderDataGenerator = renderDataGenerator;
		this.Rasterizer = rasterizer;
		this.ThumbnailGenerator = thumbnailGenerator;
	}

	/// <summary>Text measurement service over the bundled fonts.</summary>
	public ITextMeasurementService TextMeasurement { get; }

	/// <summary>Render-data generator using <see cref="TextMeasurement"/>.</summary>
	public IRenderDataGenerator RenderDataGenerator { get; }

	/// <summary>Raster service that encodes thumbnail images.</summary>
	public IThumbnailGeneratorService Rasterizer { get; }

	/// <summary>Page thumbnail generator over <see cref="Rasterizer"/> and <see cref="RenderDataGenerator"/>.</summary>
	public IThumbnailGenerator ThumbnailGenerator { get; }
}
