/*
 * Describes a Bezier curve by four points in order, with an optional pen and brush.
 */
using System;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	public class BezierDrawShape : IDrawShape
	{
		public AtomPointF P1 { get; set; }
		public AtomPointF P2 { get; set; }
		public AtomPointF P3 { get; set; }
		public AtomPointF P4 { get; set; }
		public Brush Brush { get; }
		public Pen Pen { get; }
		public ShapeDrawType Type => ShapeDrawType.Bezier;

		/// <summary>
		/// Each single-paint constructor leaves the other paint null; the four points can be
		/// changed after construction, while Pen and Brush cannot.
		/// </summary>
		public BezierDrawShape(AtomPointF p1, AtomPointF p2, AtomPointF p3, AtomPointF p4, Pen pen)
			: this(p1, p2, p3, p4, pen, null)
		{
		}
		public BezierDrawShape(AtomPointF p1, AtomPointF p2, AtomPointF p3, AtomPointF p4, Brush brush)
			: this(p1, p2, p3, p4, null, brush)
		{
		}
		public BezierDrawShape(AtomPointF p1, AtomPointF p2, AtomPointF p3, AtomPointF p4, Pen pen, Brush brush)
		{
			P1 = p1;
			P2 = p2;
			P3 = p3;
			P4 = p4;
			Pen = pen;
			Brush = brush;
		}

		public void Dispose()
		{
		}
	}
}
