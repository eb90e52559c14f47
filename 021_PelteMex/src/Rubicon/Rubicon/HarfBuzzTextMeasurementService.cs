using System.Text;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using AtomFont = PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.AtomFont;

namespace PelteMex.Rubicon.Rubicon;

/// <summary>
/// Text metrics and word-wrap over the bundled fonts, shaped with HarfBuzz, so the
/// measured widths depend only on the bundled font files.
/// </summary>
public sealed class HarfBuzzTextMeasurementService(BundledFontResolver fontResolver) : ITextMeasurementService
{
	private readonly BundledFontResolver _fontResolver = fontResolver ?? throw new ArgumentNullException(nameof(fontResolver));

	/// <summary>
	/// Single-line shaped advance/ascent/descent, widths ceiled to whole pixels.
	/// </summary>
	public TextMeasurement MeasureText(TextMeasureRequest measureRequest)
	{
		SizedFont font = _fontResolver.Resolve(measureRequest.Font);
		string text = measureRequest.Text ?? string.Empty;

		int width = MeasureWidthCeil(font, text);
		float ascent = font.Ascent;
		float descent = font.Descent;

		return new TextMeasurement(ascent + descent, width, ascent, descent);
	}

	private static int MeasureWidthCeil(SizedFont font, string text)
		=> (int)Math.Ceiling(font.MeasureAdvance(text));

	/// <summary>
	/// The resolved font's design line height in font units (ascender - descender + line gap).
	/// </summary>
	internal int GetDesignLineHeight(AtomFont font)
		=> _fontResolver.Resolve(font).DesignLineHeight;

	/// <summary>
	/// Resolve MPS face name <paramref name="mappedFamily"/> to the actually-bundled file stem
	/// (+ why).
	/// </summary>
	internal string ResolveBundledFamily(string mappedFamily, out BundledFontMatch match)
		=> _fontResolver.ResolveFileStem(mappedFamily, out match);

	/// <summary>
	/// Greedy atom-granularity wrap: the index of the last atom of the longest atom-boundary
	/// prefix of <paramref name="splitRequest"/>.Text whose width fits within Text.MaxWidth.
	/// </summary>
	/// <remarks>
	/// Treats whitespace as a potential wrap point. Longer texts start from a size-based
	/// estimate of how many atoms fit, then walk forward or backward from there.
	/// </remarks>
	public int SplitAt(TextSplitRequest splitRequest)
	{
		SizedFont font = _fontResolver.Resolve(splitRequest.Font);
		string[] codeUnits = ToCodePoints(splitRequest.Text ?? string.Empty);
		float maxWidth = splitRequest.MaxWidth;
		float fontSize = splitRequest.Font.Size;

		int startIdx = 0;
		float startIdxWidth = 0;

		// Texts of ten atoms or fewer skip the estimate and search forward from the start.
		if (codeUnits.Length > 10)
		{
			// Initial guess assumes each atom averages half the font size wide; e.g. maxWidth 200
			// at size 20 guesses index 20, clamped to the last atom.
			startIdx = Math.Min((int)(maxWidth / (fontSize / 2.0f)), codeUnits.Length - 1);
			int measuredWidth = MeasureSlice(font, codeUnits, startIdx);

			// The whole text fits, so the last atom index is returned without any whitespace
			// search.
			if (measuredWidth <= maxWidth && startIdx == codeUnits.Length - 1)
			{
				return codeUnits.Length - 1;
			}

			startIdxWidth = measuredWidth;
		}

		// A guess that already fits walks forward to later word ends; one that overflows walks
		// back to an earlier fitting one.
		int result = startIdxWidth < maxWidth ? SplitAtForward(codeUnits, startIdx, font, maxWidth) : SplitAtBackward(codeUnits, startIdx, font, maxWidth);

		// A single atom that shapes wider than the limit reports -1 so callers can tell it apart
		// from a one-atom fit.
		if (result == 0 && codeUnits.Length == 1)
		{
			return -1;
		}

		return result;
	}

	/// <summary>
	/// A stricter wrap: the largest atom prefix whose width fits the limit, with no near-miss
	/// tolerance and no whitespace boundary (-1 when even the first atom does not fit).
	/// </summary>
	public int SplitAtExact(TextSplitRequest splitRequest)
	{
		SizedFont font = _fontResolver.Resolve(splitRequest.Font);
		string[] codeUnits = ToCodePoints(splitRequest.Text ?? string.Empty);
		float maxWidth = splitRequest.MaxWidth;
		float fontSize = splitRequest.Font.Size;

		// An empty text gives -1 here, and MeasureSlice then measures an empty slice.
		int current = Math.Min((int)(maxWidth / (fontSize / 2.0f)), codeUnits.Length - 1);

		if (MeasureSlice(font, codeUnits, current) < maxWidth)
		{
			// The estimate fits: grow to the largest prefix that still fits.
			for (int idx = current; idx < codeUnits.Length; idx++)
			{
				if (MeasureSlice(font, codeUnits, idx) > maxWidth)
				{
					return idx - 1;
				}
			}

			return codeUnits.Length - 1;
		}

		for (int idx = current; idx >= 0; idx--)
		{
			if (MeasureSlice(font, codeUnits, idx) < maxWidth)
			{
				return idx;
			}
		}

		return -1;
	}

	#region Greedy word-wrap

	private static int SplitAtForward(string[] codeUnits, int startIdx, SizedFont font, float maxWidth)
	{
		int wordEnd = -1;
		int idx = startIdx;

		// Backs up to the nearest whitespace at or before the guess, so the forward scan starts on
		// a word boundary.
		for (int searchIdx = startIdx; searchIdx > 0; searchIdx--)
		{
			if (IsJsWhitespace(codeUnits[searchIdx]))
			{
				idx = searchIdx;
				break;
			}
		}

		for (int searchIdx = idx; searchIdx < codeUnits.Length; searchIdx++)
		{
			if (IsJsWhitespace(codeUnits[searchIdx]))
			{
				int word = MeasureSlice(font, codeUnits, searchIdx);

				// Near-fit tolerance: a slice measuring within 1e-6 of the limit (i.e. a word
				// that exactly fits) counts as that boundary rather than overflowing.
				if (Math.Abs(word - maxWidth) < 0.000001f)
				{
					wordEnd = searchIdx;
					break;
				}

				if (word > maxWidth)
				{
					break;
				}

				// Each fitting whitespace advances the candidate end; the first overflowing one
				// stops the scan.
				wordEnd = searchIdx;
			}
		}

		// Stays -1 when no whitespace slice fits, including text with no whitespace at all.
		return wordEnd;
	}

	private static int SplitAtBackward(string[] codeUnits, int startIdx, SizedFont font, float maxWidth)
	{
		int wordEnd = -1;

		// Index 0 is never examined, so leading whitespace is not a wrap point.
		for (int idx = startIdx; idx > 0; idx--)
		{
			if (IsJsWhitespace(codeUnits[idx]))
			{
				int word = MeasureSlice(font, codeUnits, idx);
				// Recorded before the width check, so when nothing fits the earliest whitespace
				// seen is returned even though it overflows.
				wordEnd = idx;

				if (word <= maxWidth)
				{
					break;
				}
			}
		}

		return wordEnd;
	}

	private static int MeasureSlice(SizedFont font, string[] codeUnits, int endInclusive)
	{
		// Slices are inclusive of the end atom; endInclusive -1 measures the empty string.
		int end = endInclusive + 1;
		string slice = end > 0 ? string.Concat(codeUnits.AsSpan(0, end)) : string.Empty;

		return MeasureWidthCeil(font, slice);
	}

	/// <summary>
	/// Unicode code points as separate strings.
	/// A surrogate pair is one element, so slicing below never splits one.
	/// </summary>
	private static string[] ToCodePoints(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return Array.Empty<string>();
		}

		// Capacity is the UTF-16 length, an upper bound on the rune count.
		List<string> result = new(text.Length);

		foreach (Rune rune in text.EnumerateRunes())
		{
			result.Add(rune.ToString());
		}

		return result.ToArray();
	}

	/// <summary>
	/// JavaScript's notion of whitespace - NOT .NET's char.IsWhiteSpace.
	/// </summary>
	private static bool IsJsWhitespace(string codePoint)
	{
		if (codePoint.Length == 0)
		{
			return false;
		}

		// Only the first UTF-16 unit is checked; every listed whitespace is in the BMP, so a
		// surrogate never matches.
		char ch = codePoint[0];

		return ch
			is '\t'
			or '\n'
			or '\v'
			or '\f'
			or '\r'
			or ' '
			or '\u00a0'
			or '\u1680'
			or '\u2028'
			or '\u2029'
			or '\u202f'
			or '\u205f'
			or '\u3000'
			or '\ufeff'
			|| (ch >= '\u2000' && ch <= '\u200a');
	}
	#endregion
}
