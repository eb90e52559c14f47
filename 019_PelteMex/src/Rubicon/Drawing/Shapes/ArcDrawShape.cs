/*
 * Holds the geometry and paint for one arc: a bounding rectangle built from x, y, width and
 * height, a start angle, a sweep angle, and an optional pen and brush.
 */
using System;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	public class ArcDrawShape : IDrawShape
	{
		public AtomRectF Rect { get; set; }
		public float StartAngle { get; }
		public float SweepAngle { get; }
		public Brush Brush { get; }
		public Pen Pen { get; }
		public ShapeDrawType Type => ShapeDrawType.Arc;

		/// <summary>
		/// The pen-only and brush-only constructors pass null for the other paint, so code drawing
		/// the arc must check both Pen and Brush.
		/// </summary>
		public ArcDrawShape(float x, float y, float width, float height, float startAngle, float sweepAngle, Pen pen)
			: this(x, y, width, height, startAngle, sweepAngle, pen, null)
		{
		}
		public ArcDrawShape(float x, float y, float width, float height, float startAngle, float sweepAngle, Brush brush)
			: this(x, y, width, height, startAngle, sweepAngle, null, brush)
		{
		}
		public ArcDrawShape(float x, float y, float width, float height, float startAngle, float sweepAngle, Pen pen, Brush brush)
		{
			Rect = new AtomRectF(x, y, width, height);
			StartAngle = startAngle;
			SweepAngle = sweepAngle;
			Pen = pen;
			Brush = brush;
		}

		public void Dispose()
		{
		}
	}
}
