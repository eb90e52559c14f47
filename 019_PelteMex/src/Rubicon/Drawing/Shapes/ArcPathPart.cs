using PelteMex.Core;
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
			// Only the bounding box is transformed. The start and sweep angles stay unchanged, so
			// a rotation or mirror does not carry over to the arc's angles.
			RectangleF initialBounds = new RectangleF(X, Y, Width, Height);

			RectangleF tBounds = matrix.TransformRect(initialBounds);

			X = tBounds.X;
			Y = tBounds.Y;
			Width = tBounds.Width;
			Height = tBounds.Height;
		}
	}
}
