using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// Shape to draw an ellipse.
	/// </summary>
	public class EllipseDrawShape : IDrawShape, IDisposable
	{
		/// <inheritdoc/>
		public ShapeDrawType Type { get { return ShapeDrawType.Ellipse; } }

		/// <summary>
		/// The rectangle that the ellipse resides in.
		/// </summary>
		public AtomRectF Rect { get; set; }
		/// <summary>
		/// The brush used to fill the ellipse.
		/// </summary>
		public Brush Fill { get; }
		/// <summary>
		/// The pen used to outline the ellipse.
		/// </summary>
		public Pen Outline { get; }

		/// <summary>
		/// Create an ellipse shape
		/// </summary>
		/// <param name="rect">The rectangle</param>
		/// <param name="outline">The pen</param>
		public EllipseDrawShape(RectangleF rect, Pen outline)
			: this(rect, outline, null)
		{
		}

		/// <summary>
		/// Create an ellipse shape
		/// </summary>
		/// <param name="rect">The rectangle</param>
		/// <param name="brush">The brush.</param>
		public EllipseDrawShape(RectangleF rect, Brush brush)
			: this(rect, null, brush)
		{
		}

		/// <summary>
		/// Create an ellipse shape
		/// </summary>
		/// <param name="rect">The rectangle</param>
		/// <param name="outline">The pen</param>
		/// <param name="fill">the brush.</param>
		public EllipseDrawShape(RectangleF rect, Pen outline, Brush fill)
		{
			// Either the pen or the brush may be null. The single-argument overloads pass null for
			// the other one.
			Rect = rect;
			Outline = outline;
			Fill = fill;
		}

		/// <summary>
		/// Create an ellipse shape
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="outline">The pen</param>
		public EllipseDrawShape(float x, float y, float width, float height, Pen outline)
			: this(x, y, width, height, outline, null)
		{
		}

		/// <summary>
		/// Create an ellipse shape
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="brush">The brush.</param>
		public EllipseDrawShape(float x, float y, float width, float height, Brush brush)
			: this(x, y, width, height, null, brush)
		{
		}

		/// <summary>
		/// Create an ellipse shape
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="outline">The pen</param>
		/// <param name="fill">The brush.</param>
		public EllipseDrawShape(float x, float y, float width, float height, Pen outline, Brush fill)
		{
			// The rectangle is built from x, y, width and height without checking them, so a
			// negative size is kept as given.
			Rect = new RectangleF(x, y, width, height);
			Outline = outline;
			Fill = fill;
		}

		/// <inheritdoc/>
		public void Dispose()
		{
		}
	}
}
