/*
 * Defines the inputs and results of text layout: a split request with a width limit, a measure
 * request with value equality for use as a lookup key, and a measurement of height, width, ascent
 * and descent.
 */
using System;
using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Rubicon
{
	public class TextSplitRequest
	{
		public string Text { get; }
		public AtomFont Font { get; }
		public float MaxWidth { get; }

		public TextSplitRequest(string text, AtomFont font, float maxWidth)
		{
			Text = text;
			Font = new AtomFont(font);
			MaxWidth = maxWidth;
		}
	}

	public class TextMeasureRequest : IEquatable<TextMeasureRequest>
	{
		public string Text { get; }

		public AtomFont Font { get; }

		public TextMeasureRequest(string text, AtomFont font)
		{
			Text = text;
			// The request keeps a new AtomFont made from the caller's font, not the caller's own
			// instance.
			Font = new AtomFont(font);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TextMeasureRequest);
		}

		public bool Equals(TextMeasureRequest other)
		{
			// Equal only when the text matches by ordinal comparison and the fonts are equal under
			// AtomFont's default comparer; a null argument, or an object of another type passed
			// through Equals(object), gives false.
			return other != null &&
			       Text == other.Text &&
			       EqualityComparer<AtomFont>.Default.Equals(Font, other.Font);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Mixes the text and font hashes by multiply-and-add; unchecked lets the products
				// wrap on overflow instead of throwing.
				return ((-235153218 * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Text)) * -1521134295 + EqualityComparer<AtomFont>.Default.GetHashCode(Font);
			}
		}

		public override string ToString()
		{
			return $"{Font}, {Text}";
		}
	}

	public class TextMeasurement
	{
		public TextMeasurement()
		{
		}

		public TextMeasurement(float height, float width, float ascent, float descent)
		{
			Height = height;
			Width = width;
			Ascent = ascent;
			Descent = descent;
		}

		public float Height { get; set; }

		public float Width { get; set; }
		public float Ascent { get; set; }

		public float Descent { get; set; }
	}
}
