using PelteMex.Core;
using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// Type for a path part
	/// </summary>
	public enum PathPathType
	{
		/// <summary>
		/// Start a new figure
		/// </summary>
		Start,
		/// <summary>
		/// End the current figure
		/// </summary>
		End,
		/// <summary>
		/// An embedded path
		/// </summary>
		Path,
		/// <summary>
		/// Line
		/// </summary>
		Line,
		/// <summary>
		/// Arc
		/// </summary>
		Arc,
		/// <summary>
		/// Rectange
		/// </summary>
		Rectange,
		/// <summary>
		/// Bezier Curve
		/// </summary>
		Bezier,
		/// <summary>
		/// Clip the current figure to the embeded path
		/// </summary>
		ClippingPath,
		/// <summary>
		/// Ellipse; EllipsePathPart reports Arc, of which an ellipse is the full sweep
		/// </summary>
		Ellipse
	}

	/// <summary>
	/// A part of a path used to draw shapes, usually custom button shapes in Atom.
	/// </summary>
	public interface IPathPart
	{
		/// <summary>
		/// Type of the part
		/// </summary>
		PathPathType Type { get; }
		/// <summary>
		/// Get the bounds of the path, currently only 
		/// a ClipPath Part will return a null as it has no bounds
		/// </summary>
		/// <returns></returns>
		RectangleF? GetBounds();

		/// <summary>
		/// Transform the path by the given matrix
		/// </summary>
		/// <param name="matrix"></param>
		void Transform(AtomMatrix matrix);
	}

	/// <summary>
	/// Start a new figure
	/// or possibly the first figure in the graphics Path
	/// </summary>
	public class StartPathPart : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.Start; } }

		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			// Start and close parts have no geometry. Null lets DrawingPath.GetBounds filter them
			// out.
			return null;
		}
		/// <inheritdoc/>
		public void Transform(AtomMatrix tranform)
		{
			//nothing to do
		}
	}
	/// <summary>
	/// End the curent figure, which would happend implictly with a Start.
	/// </summary>
	public class ClosePathPart : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.End; } }

		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			return null;
		}

		/// <inheritdoc/>
		public void Transform(AtomMatrix tranform)
		{
			//nothing to do
		}
	}

	/// <summary>
	/// A Drawable path Part to represent an ellipse as part of a path
	/// This is synonimous with an ArcPathPart with a sweep angle of 360 or more
	/// </summary>
	public class EllipsePathPart : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.Arc; } }

		/// <summary>
		/// Upper left corner of the bounds rect for the ellipse
		/// </summary>
		public float X { get; set; }
		/// <summary>
		/// Upper left corner of the bounds rect for the ellipse
		/// </summary>
		public float Y { get; set; }
		/// <summary>
		/// Width of the bounds rect for the ellipse
		/// </summary>
		public float Width { get; set; }
		/// <summary>
		/// Height of the bounds rect for the ellipse
		/// </summary>
		public float Height { get; set; }


		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			return new RectangleF(X, Y, Width, Height);
		}

		/// <inheritdoc/>
		public void Transform(AtomMatrix tranform)
		{
			// The bounds are never null here, so .Value is always valid. Only the box is
			// transformed, so a rotation yields its axis-aligned extent.
			var bounds = GetBounds().Value;
			bounds = tranform.TransformRect(bounds);
			X = bounds.X;
			Y = bounds.Y;
			Width = bounds.Width;
			Height = bounds.Height;
		}

	}

	/// <summary>
	/// A Drawable path Part to represent an rectangle as part of a path
	/// </summary>
	public class RectanglePathPart : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.Rectange; } }

		/// <summary>
		/// The rectangle to draw
		/// </summary>
		public AtomRectF Rect { get; set; }

		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			// The explicit conversion is to System.Drawing's RectangleF, which is the type the
			// matrix works with.
			return (RectangleF)Rect;
		}

		/// <inheritdoc/>
		public void Transform(AtomMatrix tranform)
		{
			Rect = tranform.TransformRect((RectangleF)Rect);
		}
	}
}
