using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using System.Drawing;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// And embeded path, to be drawn directly in the context of the current clipping.
	/// </summary>
	public class PathPart : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.Path; } }
		/// <summary>
		/// The embeded path to draw
		/// </summary>
		public DrawingPath Path { get; set; }
		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			// A null Path gives null bounds, which DrawingPath.GetBounds skips.
			return Path?.GetBounds();
		}

		/// <inheritdoc/>
		public void Transform(AtomMatrix matrix)
		{
			// The nested path is transformed in place, so a DrawingPath shared between parts is
			// moved for every one of them.
			Path?.Transform(matrix);
		}
	}
}
