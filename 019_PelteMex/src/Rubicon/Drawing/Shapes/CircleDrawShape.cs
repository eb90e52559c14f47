/*
 * Describes a circle by its center and radius, with an optional outline pen and fill brush, built
 * either from Pen and Brush objects or from plain colours.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	public class CircleDrawShape : IDrawShape
	{
		public ShapeDrawType Type => ShapeDrawType.Circle;

		public CircleDrawShape(AtomPointF center, float radius, Pen outline)
			: this(center, radius, outline, null)
		{
		}

		public CircleDrawShape(AtomPointF center, float radius, Brush fill)
			: this(center, radius, null, fill)
		{
		}

		public CircleDrawShape(AtomPointF center, float radius, Pen outline, Brush fill)
		{
			Center = center;
			Radius = radius;
			Outline = outline;
			Fill = fill;
		}

		/// <summary>
		/// A null colour leaves that paint null, so calling this with only center and radius gives
		/// a circle with neither fill nor outline; any outline gets outlineWidth, 1 by default, and
		/// a solid line style.
		/// </summary>
		public CircleDrawShape(AtomPointF center, float radius, Color? fillColor = null, Color? outlineColor = null, float outlineWidth = 1f)
		{
			Center = center;
			Radius = radius;
			if (fillColor != null)
			{
				Fill = new Brush(fillColor.Value);
			}
			if (outlineColor != null)
			{
				Outline = new Pen(outlineColor.Value, outlineWidth, ThemeLineStyle.Solid);
			}
		}

		public AtomPointF Center { get; set; }
		public float Radius { get; set; }
		public Pen Outline { get; set; }
		public Brush Fill { get; set; }

		public void Dispose()
		{
		}
	}
}
