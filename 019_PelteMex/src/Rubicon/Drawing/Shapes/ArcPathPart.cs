using PelteMex.Core;
using System;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// A Drawable path Part to represent an ellipse or arc as part of a path.
	/// </summary>
	public class ArcPathPart : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.Arc; } }

		/// <summary>
		/// Upper left corner of the bounds rect for the arc/ellipse
		/// </summary>
		public float X { get; set; }
		/// <summary>
		/// Upper left corner of the bounds rect for the arc/ellipse
		/// </summary>
		public float Y { get; set; }
		/// <summary>
		/// Width of the bounds rect for the arc/ellipse
		/// </summary>
		public float Width { get; set; }
		/// <summary>
		/// Height of the bounds rect for the arc/ellipse
		/// </summary>
		public float Height { get; set; }

		/// <summary>
		/// Start of the arc
		/// </summary>
		public float StartAngle { get; set; }
		/// <summary>
		/// Sweep of the arc
		/// </summary>
		public float SweepAngle { get; set; }

		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			return new RectangleF(X, Y, Width, Height);
		}

		/// <inheritdoc/>
		public void Transform(AtomMatrix matrix)
		{
			// The bounding box is transformed and kept with a positive size. A quarter turn swaps
			// the box's axes and a mirror reflects them, so the start angle follows the arc onto the
			// same part of the ellipse, and a mirror reverses the sweep. A turn by another angle
			// cannot be held, as the ellipse's axes stay level.
			RectangleF initialBounds = new RectangleF(X, Y, Width, Height);

			RectangleF tBounds = matrix.TransformRect(initialBounds);

			X = Math.Min(tBounds.Left, tBounds.Right);
			Y = Math.Min(tBounds.Top, tBounds.Bottom);
			Width = Math.Abs(tBounds.Width);
			Height = Math.Abs(tBounds.Height);

			float[] m = matrix.Elements;
			bool turned = Math.Abs(m[0]) < Math.Abs(m[2]);
			if (turned)
				StartAngle = 90 - StartAngle;
			if ((turned ? m[2] : m[0]) < 0)
				StartAngle = 180 - StartAngle;
			if ((turned ? m[1] : m[3]) < 0)
				StartAngle = -StartAngle;
			if (m[0] * m[3] - m[1] * m[2] < 0)
				SweepAngle = -SweepAngle;
		}
	}
}
