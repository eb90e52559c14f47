using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using System.Drawing;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// A Line to be part of a drawing path
	/// This one go from a start point to an end point.
	/// Subsequent lines will use the End as their start.
	/// </summary>
	public class LinePathPart : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.Line; } }

		/// <summary>
		/// Start of the line
		/// </summary>
		public AtomPointF Start { get; set; }
		/// <summary>
		/// End of the line
		/// </summary>
		public AtomPointF End { get; set; }

		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			// Width and height are absolute differences measured from the smaller coordinates,
			// so a line going left or up still yields a non-negative size.
			return new RectangleF(
					Math.Min(Start.X, End.X),
					Math.Min(Start.Y, End.Y),
					Math.Abs(End.X - Start.X),
					Math.Abs(End.Y - Start.Y));
		}

		/// <inheritdoc/>
		public void Transform(AtomMatrix transform)
		{
			// Both end points are mapped, then stored back through the PointF conversions.
			PointF[] points = new PointF[] { Start, End };
			transform.TransformPoints(points);
			Start = points[0];
			End = points[1];
		}
	}
}
