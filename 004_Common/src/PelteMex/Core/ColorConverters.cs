using System;
using System.Drawing;

namespace PelteMex.Core
{
	/// <summary>
	/// A class for storing HSV colors.
	/// </summary>
	public class ColorHSB
	{
		/// <summary>The hue in the range 0->360.</summary>
		public float H;
		/// <summary>The saturation in the range 0->1.</summary>
		public float S;
		/// <summary>The brightness in the range 0->1.</summary>
		public float B;
		/// <summary>The alpha in the range 0->255.</summary>
		public int A;

		/// <summary>Create a new HSB color from the specified values.</summary>
		public ColorHSB(float h, float s, float b, int a)
		{
			this.H = h;
			this.S = s;
			this.B = b;
			this.A = a;
		}

		/// <summary>Convert from RGB to HSB.</summary>
		public ColorHSB(Color color)
		{
			float r = color.R;
			float g = color.G;
			float b = color.B;

			// Maximum and minumum rbg channels.
			float max = Math.Max(r, g);
			max = Math.Max(max, b);
			float min = Math.Min(r, g);
			min = Math.Min(min, b);

			// Chroma is the difference between the max and min rgb channels.
			float chroma = max - min;

			// H in HSB
			H = 0.0f;
			// Equal channels are grey: chroma is zero, so hue is left at 0 to avoid dividing by
			// zero.
			if (max != min)
			{
				float degreesPerUnit = 60.0f / chroma;

				if (r == max)
					H = (degreesPerUnit * (g - b)) % 360.0f;
				else if (g == max)
					H = degreesPerUnit * (b - r) + 120.0f;
				else
					H = degreesPerUnit * (r - g) + 240.0f;
			}

			// Adjust H value to be between 0:360.
			if (H < 0)
				H += 360.0f;
			else if (H == 360.0f)
				H = 0;

			// S in HSB
			S = (max == 0.0f)? 0.0f : chroma / max;

			// B in HSB
			B = max / 255.0f;

			A = color.A;
		}

		/// <summary>Convert from HSB to RGB.</summary>
		public Color ToColor()
		{
			if (S <= 0.0f)
				return Color.FromArgb(A, (int)(255.0f * B), (int)(255.0f * B), (int)(255.0f * B));

			float phase = H / 60.0f;
			int phaseInt = (int)phase;
			// The modulo wraps a hue of exactly 360 to sector 0, so it is treated like 0.
			int phaseDiv = phaseInt % 6;
			float phaseFrac = phase - phaseInt;

			float p = B * (1.0f - S);
			float q = B * (1.0f - phaseFrac * S);
			float t = B * (1.0f - (1.0f - phaseFrac) * S);

		    switch (phaseDiv)
		    {
		        case 0:
		            return Color.FromArgb(A, (int)(255.0f * B), (int)(255.0f * t), (int)(255.0f * p));
		        case 1:
		            return Color.FromArgb(A, (int)(255.0f * q), (int)(255.0f * B), (int)(255.0f * p));
		        case 2:
		            return Color.FromArgb(A, (int)(255.0f * p), (int)(255.0f * B), (int)(255.0f * t));
		        case 3:
		            return Color.FromArgb(A, (int)(255.0f * p), (int)(255.0f * q), (int)(255.0f * B));
		        case 4:
		            return Color.FromArgb(A, (int)(255.0f * t), (int)(255.0f * p), (int)(255.0f * B));
		        default:
		            return Color.FromArgb(A, (int)(255.0f * B), (int)(255.0f * p), (int)(255.0f * q));
		    }
		}
	}

	/// <summary>
	/// A class for storing HSL colors.
	/// </summary>
	public class ColorHSL
	{
		/// <summary>The hue in the range 0->360.</summary>
		public float H;
		/// <summary>The saturation in the range 0->1.</summary>
		public float S;
		/// <summary>The luminance in the range 0->1.</summary>
		public float L;
		/// <summary>Alpha in the range 0->255.</summary>
		public int A;

		/// <summary>Create a copy of the specified HSL color.</summary>
		public ColorHSL(ColorHSL color)
		{
			H = color.H;
			S = color.S;
			L = color.L;
			A = color.A;
		}

		/// <summary>Convert from RGB to HSL.</summary>
		public ColorHSL(Color color)
		{
			float r = color.R;
			float g = color.G;
			float b = color.B;

			// Maximum and minumum rbg channels.
			float max = Math.Max(r, g);
			max = Math.Max(max, b);
			float min = Math.Min(r, g);
			min = Math.Min(min, b);

			// Chroma is the difference between the max and min rgb channels.
			float chroma = max - min;
			float hslChroma = max + min;

			// H
			H = 0.0f;
			if (max != min)
			{
				float degreesPerUnit = 60.0f / chroma;

				if (r == max)
					H = (degreesPerUnit * (g - b)) % 360.0f;
				else if (g == max)
					H = degreesPerUnit * (b - r) + 120.0f;
				else
					H = degreesPerUnit * (r - g) + 240.0f;
			}

			// Adjust H value to be between 0:360.
			if (H < 0)
				H += 360.0f;
			else if (H == 360.0f)
				H = 0;

			// L
			L = hslChroma / 2.0f / 255.0f;

			// S
			if (chroma == 0.0f)
				S = 0.0f;
			else
			{
				// L is in 0..1 while chroma and hslChroma stay in 0..255 units; the 2 * 255 term
				// keeps the second formula in those same units.
				if (L <= 0.5f)
					S = chroma / hslChroma;
				else
					S = chroma / (2 * 255 - hslChroma);
			}

			A = color.A;
		}

		/// <summary>Convert from HSL to RGB.</summary>
		public Color ToColor()
		{
			if (S <= 0.0f)
				return Color.FromArgb(A, (int)(255.0f * L), (int)(255.0f * L), (int)(255.0f * L));

			// fVar and temp2 are the bounds the channel values are interpolated between.
			float fVar = L < 0.5f? L * (1.0f + S) : L + (S - L * S);

			float temp2 = 2.0f * L - fVar;

			// Get the hue as a fraction of a full rotation.
			float tempHue = H / 360.0f;
			float[] temp3 =
			{
				tempHue + 0.33333334f,		// one-third of a rotation
				tempHue,					// no change
				tempHue - 0.33333334f		// minus one-third of a rotation
			};

			for(int i = 0; i < 3; i++)
			{
				// Each channel hue is wrapped into 0..1 once; this is enough only while H stays
				// within 0..360.
				if (temp3[i] < 0.0f)
					temp3[i]++;
				else if (temp3[i] > 1.0f)
					temp3[i]--;

				if (temp3[i] < 0.16666667f)
					temp3[i] = temp2 + (fVar - temp2) * 6.0f * temp3[i];
				else if (temp3[i] < 0.5f)
					temp3[i] = fVar;
				else if (temp3[i] < 0.6666667f)
					temp3[i] = temp2 + (fVar - temp2) * 6.0f * (2.0f / 3.0f - temp3[i]);
				else
					temp3[i] = temp2;
			}

			// temp3 now holds the red, green and blue components.
			return Color.FromArgb(A, (int)(255.0f * temp3[0]), (int)(255.0f * temp3[1]), (int)(255.0f * temp3[2]));
		}
	}

	/// <summary>
	/// A class for storing YCbCr colors.
	/// </summary>
	public class ColorYCbCr
	{
		/// <summary>Luminance component in the range 16..235.  Theoretically 0 and 255 are allowed.</summary>
		public float Y;
		/// <summary>Blue-difference chrominance component in the range 16..240.  Theoretically 0 and 255 are allowed.</summary>
		public float Cb;
		/// <summary>Red-difference chrominance component in the range 16..240.  Theoretically 0 and 255 are allowed.</summary>
		public float Cr;
		/// <summary>Alpha in the range 0->255.</summary>
		public int A;

		/// <summary>Convert from RGB to YCbCr.</summary>
		public ColorYCbCr(Color color)
		{
			float r = color.R;
			float g = color.G;
			float b = color.B;

			// Studio-range coefficients: black maps to Y 16 and white to about Y 235, with Cb and
			// Cr centred on 128.
			Y = 0.257f * r + 0.504f * g + 0.098f * b + 16.0f;
			Cb = -0.148f * r - 0.291f * g + 0.438f * b + 128.0f;
			Cr = 0.439f * r - 0.368f * g - 0.071f * b + 128.0f;

			A = color.A;
		}

		/// <summary>Convert from YCbCr to RGB.</summary>
		public Color ToColor()
		{
			float cr = Cr - 128.0f;
			float cb = Cb - 128.0f;
			float temp = 1.164f * (Y - 16.0f);

			// Adding 0.5 before truncating rounds positive values; results are not clamped, so
			// out-of-gamut input can fall outside 0..255 and make FromArgb throw.
			int r = (int) (temp + 1.596f * cr + 0.5f);
			int g = (int) (temp - 0.813f * cr - 0.391f * cb + 0.5f);
			int b = (int) (temp + 2.018f * cb + 0.5f);

			return Color.FromArgb(A, r, g, b);
		}
	}
}
