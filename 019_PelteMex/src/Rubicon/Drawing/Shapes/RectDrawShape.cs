using System;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// A shape for drawing a simple rectangle or square
	/// </summary>
	public class RectDrawShape : IDrawShape, IDisposable
	{
		/// <inheritdoc/>
		public ShapeDrawType Type { get { return ShapeDrawType.Rect; } }

		/// <summary>
		/// Create a rectangle
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <param name="outline">The pen outline.</param>
		public RectDrawShape(AtomRectF rect, Pen outline)
			: this(rect, outline, null)
		{
		}

		/// <summary>
		/// Create a rectangle
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <param name="fill">The brush.</param>
		public RectDrawShape(AtomRectF rect, Brush fill)
			: this(rect, null, fill)
		{
		}

		/// <summary>
		/// Create a rectangle
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <param name="outline">The pen outline.</param>
		/// <param name="fill">The brush.</param>
		public RectDrawShape(AtomRectF rect, Pen outline, Brush fill)
		{
			Rect = rect;
			Outline = outline;
			Fill = fill;
		}

		/// <inheritdoc/>
		public RectDrawShape(AtomRectF rect, Color? fillColor = null, Color? outlineColor = null, float outlineWidth = 1.0f)
		{
			// Each optional color creates its brush or pen only when supplied. Otherwise Fill or
			// Outline stays null.
			Rect = rect;
			if (fillColor != null)
			{
				Fill = new Brush(fillColor.Value);
			}

			if (outlineColor != null)
			{
				Outline = new Pen(outlineColor.Value, outlineWidth);
			}
		}

		/// <summary>
		/// The rectangle.
		/// </summary>
		public AtomRectF Rect { get; set; }

		/// <summary>
		/// The outline pen.
		/// </summary>
		public Pen Outline { get; set; }

		/// <summary>
		/// The Brush to fill
		/// </summary>
		public Brush Fill { get; set; }

		/// <inheritdoc/>
		public void Dispose()
		{
			// This draw shape doesn't need disposed.
		}
	}
}
