/*
 * Measures text and finds line heights for converted text items. MeasureText builds a font from
 * the item's flags, asks the given measurement service for the size, and for bold text adds a
 * per-glyph extra width from GetSyntheticBoldWidth. GetLineHeight first tries the HarfBuzz
 * service's design line height. Otherwise it reads font extents through Skia and HarfBuzz, trying
 * the requested family and then fallback families, with results cached per family and style. If
 * all of that fails it returns the font size.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using Common.Base.DataTypes;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using HarfBuzzSharp;
using SkiaSharp;

namespace PelteMex.TitanConverter
{
    public class FontUtil
    {
        private const float WebKitSyntheticBoldAdvancePerFontPixel = 0.027777778f;

        /// <summary>
        /// Keyed by family, bold and italic; null results are cached too, so a family that failed
        /// to match is not looked up again.
        /// </summary>
        private static readonly ConcurrentDictionary<(string, bool, bool), int?> LineHeightCache = new ();

        // When no design line height is found for the requested family, try these
        // fallback families before using the font size.
        private static readonly string[] FallbackFamilies =
        {
            "Arial", "Segoe UI", "Roboto", "Ubuntu", "Helvetica Neue", "Oxygen", "Cantarell"
        };

        /// <summary>
        /// Font flags combine into the style, a size of zero or less is set to 10 on the caller's
        /// item itself, and bold text gets extra width.
        /// </summary>
        public TextMeasurement MeasureText(TitanTextItem textItem, String text,
            ITextMeasurementService textMeasurementService)
        {
            AtomFontStyle fontStyle = 0;

            if (textItem.Font.UseUnderline)
            {
                fontStyle = AtomFontStyle.Underline;
            }

            if (textItem.Font.UseItalics)
            {
                fontStyle |= AtomFontStyle.Italic;
            }

            if (textItem.Font.UseBold)
            {
                fontStyle |= AtomFontStyle.Bold;
            }

            if (textItem.Font.Size <= 0)
            {
                textItem.Font.Size = 10;
            }

            AtomFont atomFont = ToAtomFont(textItem.Font.Name, textItem.Font.Size, fontStyle);
            TextMeasurement textMeasurement = textMeasurementService.MeasureText(
                new TextMeasureRequest(text, atomFont));
            // Only bold adds width; height, ascent and descent stay as measured.
            if (!textItem.Font.UseBold)
            {
                return textMeasurement;
            }

            return new TextMeasurement(
                textMeasurement.Height,
                textMeasurement.Width + GetSyntheticBoldWidth(text, atomFont.Size),
                textMeasurement.Ascent,
                textMeasurement.Descent);
        }

        /// <summary>
        /// Counts runes, so a surrogate pair counts as one glyph, and skips CR and LF. For example,
        /// "Hi\n" at 18px gives 2 × 18 × 0.027777778 ≈ 1.0.
        /// </summary>
        internal static float GetSyntheticBoldWidth(string text, float fontPixelSize)
        {
            // The synthetic-bold advance is one em divided by 36 per counted glyph: 72/36 at 72px.
            int countableGlyphs = 0;
            foreach (Rune rune in text.EnumerateRunes())
            {
                if (rune.Value != '\r' && rune.Value != '\n')
                {
                    countableGlyphs++;
                }
            }

            return countableGlyphs * fontPixelSize
                * WebKitSyntheticBoldAdvancePerFontPixel;
        }

        private static AtomFont ToAtomFont(string name, int size, AtomFontStyle fontStyle)
        {
            try
            {
                return new FontDescr(name, size, fontStyle);
            }
            catch
            {
                // Some Boardmaker fonts don't exist on this system; substitute a default.
                return new FontDescr("Arial", size, fontStyle);
            }
        }

        /// <summary>
        /// Returns the font's design line height (ascender - descender + line gap).
        /// </summary>
        public int GetLineHeight(TitanFont titanFont, ITextMeasurementService textMeasurementService)
        {
            // Only a HarfBuzz measurement service is asked for a design line height; other
            // services go straight to the system-font query.
            if (textMeasurementService is HarfBuzzTextMeasurementService hbService)
            {
                try
                {
                    // The style argument is 0 here, so bold and italic do not affect this path.
                    return hbService.GetDesignLineHeight(ToAtomFont(
                        titanFont.Name, titanFont.Size, 0));
                }
                catch
                {
                    // Fall through to system-font query.
                }
            }

            return GetSystemFontLineHeight(titanFont);
        }

        private static int GetSystemFontLineHeight(TitanFont titanFont)
        {
            try
            {
                var style = new SKFontStyle(
                    titanFont.UseBold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
                    SKFontStyleWidth.Normal,
                    titanFont.UseItalics ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

                foreach (string family in CandidateFamilies(titanFont.Name))
                {
                    // Returns the first candidate family with a non-null line height, so the
                    // requested family wins over the fallbacks when it resolves.
                    var cachedLineHeight = LineHeightCache.GetOrAdd((family, titanFont.UseBold, titanFont.UseItalics), _ => DesignLineHeight(family, style));
                    if(cachedLineHeight != null)
                    {
                        return cachedLineHeight.Value;
                    }
                }
            }
            catch
            {
                // Ignore: Skia may fail for exotic font names; fall back to the font size.
            }

            // The font size is the fallback when no candidate family resolves or Skia throws.
            return titanFont.Size;
        }

        // Design line height in font units: ascender - descender + line gap.
        private static int? DesignLineHeight(string family, SKFontStyle style)
        {
            using var typeface = SKFontManager.Default.MatchFamily(family, style);
            // Skia may return a substitute typeface; a family name that differs, ignoring case,
            // counts as no match, so the next candidate is tried.
            if (typeface == null || !string.Equals(typeface.FamilyName, family, StringComparison.OrdinalIgnoreCase))
                return null;

            using var stream = typeface.OpenStream(out int faceIndex);
            if (stream == null)
                return null;

            using var dataWrapper = SKData.Create(stream);
            using var blob = Blob.FromStream(dataWrapper.AsStream());
            using var face = new Face(blob, faceIndex);
            using var font = new HarfBuzzSharp.Font(face);
            font.SetFunctionsOpenType();
            // Missing horizontal extents give null, which also lands in the cache for this family
            // and style.
            if (!font.TryGetHorizontalFontExtents(out var extents))
                return null;

            return extents.Ascender - extents.Descender + extents.LineGap;
        }

        private static System.Collections.Generic.IEnumerable<string> CandidateFamilies(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                yield return name;
            }

            foreach (string fallback in FallbackFamilies)
            {
                yield return fallback;
            }
        }

    }
}
