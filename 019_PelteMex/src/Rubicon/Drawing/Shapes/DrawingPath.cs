using PelteMex.Atom;
using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Drawing;
using PelteMex.Core;
using System.Linq;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// Represent a path to draw something, in Atom this is part of custom shape buttons
	/// with a possible hotspot, and perhaps used in the future for any custom shape.
	/// 
	/// A drawing path is made up of several parts.  Each part will draw something.
	/// This creates a set of directions that can apply transformations to the path in place
	/// and scaling from the 1000x1000 grid that Atom uses to the final render size for the button.
	/// </summary>
	public class DrawingPath
	{
		/// <summary>
		/// Get the parts
		/// </summary>
		public List<IPathPart> Parts { get; } = new List<IPathPart>();

		/// <summary>
		/// Create a drawing path
		/// </summary>
		public DrawingPath()
		{
		}

		/// <summary>
		/// Create a drawing path and give it a mode for winding rules.
		/// </summary>
		/// <param name="mode"></param>
		public DrawingPath(FillMode mode)
		{
		}
		/// <summary>
		/// Start a new figure.
		/// </summary>
		public void StartFigure()
		{
			Parts.Add(new StartPathPart());
		}
		/// <summary>
		/// Close the current figure
		/// </summary>
		public void CloseFigure()
		{
			Parts.Add(new ClosePathPart());
		}

		/// <summary>
		/// Add a path to define a clip region for the graphics context.
		/// </summary>
		/// <param name="path"></param>
		/// <param name="IsPathClockwise"></param>
		public void AddClippingPath(DrawingPath path, bool IsPathClockwise = false)
		{
			// A trailing close part is removed before the clip is appended, so the clip follows
			// the open figure directly.
			if (Parts.Count > 0 && Parts.Last().Type == PathPathType.End)
			{
				Parts.Remove(Parts.Last());
			}
			Parts.Add(new ClippingPathPart() { Path = path, IsSourcePathClockwise = IsPathClockwise });
		}

		/// <summary>
		/// Add a path to the current path.
		/// </summary>
		/// <param name="path"></param>
		public void AddPath(DrawingPath path)
		{
			Parts.Add(new PathPart() { Path = path });
		}

		/// <summary>
		/// Add a Bezier curve
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="p3"></param>
		/// <param name="p4"></param>
		public void AddBezier(PointF p1, PointF p2, PointF p3, PointF p4)
		{
			Parts.Add(new BezierPath() { p1 = p1, p2 = p2, p3 = p3, p4 = p4 });
		}

		/// <summary>
		///  Adds an elliptical arc to the current figure. 
		///  A sweep of 360 degrees or more adds a whole ellipse.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="startAngle"></param>
		/// <param name="sweepAngle"></param>
		public void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			// A sweep of 360 or more becomes a full ellipse and the start angle is discarded.
			// Negative sweeps always stay arcs.
			if (sweepAngle >= 360)
			{
				Parts.Add(new EllipsePathPart() { X = x, Y = y, Width = width, Height = height });
			}
			else
			{
				Parts.Add(new ArcPathPart() { X = x, Y = y, Width = width, Height = height, StartAngle = startAngle, SweepAngle = sweepAngle });
			}
		}

		/// <summary>
		/// Adds a line to the current figure. 
		/// </summary>
		/// <param name="startX"></param>
		/// <param name="startY"></param>
		/// <param name="endX"></param>
		/// <param name="endY"></param>
		public void AddLine(float startX, float startY, float endX, float endY)
		{
			Parts.Add(new LinePathPart() { Start = new AtomPointF(startX, startY), End = new AtomPointF(endX, endY) });
		}


		/// <summary>
		/// Add a whole ellipse to the current figure as a closed set.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void AddEllipse(float x, float y, float width, float height)
		{
			Parts.Add(new EllipsePathPart() { X = x, Y = y, Height = height, Width = width });
		}

		/// <summary>
		/// Add an arbitrary rectangle to the current figure.
		/// </summary>
		/// <param name="rect"></param>
		public void AddRectangle(System.Drawing.Rectangle rect)
		{
			// The integer Rectangle is stored in an AtomRectF through an implicit conversion.
			Parts.Add(new RectanglePathPart() { Rect = rect });
		}

		/// <summary>
		/// Transforms the current path by applying the specified geometry transformation.
		/// 
		/// For now this just transforms each of its parts
		/// </summary>
		/// <param name="matrix"></param>
		public void Transform(AtomMatrix matrix)
		{
			// Parts are changed in place. There is no copy, so the caller's path itself is
			// altered.
			foreach (var part in Parts)
			{
				part.Transform(matrix);
			}

		}

		/// <summary>
		/// For now, just combine the bounds which is not correct for odd and even buttons.
		/// </summary>
		/// <returns></returns>
		public RectangleF GetBounds()
		{
			// The union starts from the first sized part, so bounds at 10,10,5,5 come back as they
			// are. With no sized parts the result is Empty.
			var allBounds = Parts.Select(p => p.GetBounds()).Where(b => b.HasValue).Select(b => b.Value).ToList();
			return allBounds.Count == 0 ? RectangleF.Empty : allBounds.Aggregate(RectangleF.Union);
		}

		/// <summary>
		/// create a DrawingPath from a rectangle
		/// </summary>
		/// <param name="rect"></param>
		public static explicit operator DrawingPath(Rectangle rect)
		{
			var path = new DrawingPath();

			path.AddRectangle(rect);

			return path;
		}

	}
}
