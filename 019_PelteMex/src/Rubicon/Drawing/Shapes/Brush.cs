using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	public class Brush
	{
		/// <summary>
		/// Both colours start as White, so a brush built with no arguments paints white unless they
		/// are changed.
		/// </summary>
		public Color? Color { get; set; } = System.Drawing.Color.White;
		public Color? GradientColor { get; set; } = System.Drawing.Color.White;

		public Brush()
		{
		}
		public Brush(Color color)
		{
			Color = color;
		}

		public ThemeGradient Gradient { get; set; }

		public AtomRectF? Rect { get; set; }

		/// <summary>True when the brush paints something: it has a colour that is not fully transparent.</summary>
		public bool HasFill => Color.HasValue && Color.Value.A != 0;
	}
}
