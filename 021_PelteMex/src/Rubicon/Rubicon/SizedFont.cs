namespace PelteMex.Rubicon.Rubicon;

/// <summary>
/// A bundled face at a pixel size: design-unit metrics scaled to pixels.
/// </summary>
internal readonly struct SizedFont
{
	private readonly BundledFace _face;
	private readonly float _scale;

	/// <summary>
	/// The face's UnitsPerEm must be non-zero, or the scale becomes infinite or NaN.
	/// </summary>
	public SizedFont(BundledFace face, float sizePx)
	{
		_face = face;
		// Scale converts design units to pixels; e.g. a 2048-unit em at 32 px gives 0.015625, so
		// an ascender of 1900 becomes about 29.7 px.
		_scale = sizePx / face.UnitsPerEm;
	}

	/// <summary>Ascent in pixels.</summary>
	public float Ascent => _face.Ascender * _scale;

	/// <summary>Descent in pixels, always positive.</summary>
	public float Descent => Math.Abs(_face.Descender * _scale);

	/// <summary>Design line height in font units (ascender - descender + line gap).</summary>
	public int DesignLineHeight => _face.Ascender - _face.Descender + _face.LineGap;

	/// <summary>Shaped advance of <paramref name="text"/> in pixels.</summary>
	public float MeasureAdvance(string text) => _face.ShapedAdvance(text) * _scale;
}
