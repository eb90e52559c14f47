using System.Drawing;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// A pen structure to use for drawing lines.
	/// </summary>
	public class Pen
	{
		/// <summary>
		/// Create a pen.
		/// </summary>
		/// <param name="color">The color</param>
		/// <param name="width">The width.</param>
		public Pen(Color? color, float width = 1f, ThemeLineStyle lineStyle = ThemeLineStyle.Solid)
		{
			// Color can be null. The defaults give a solid pen one unit wide.
			Color = color;
			Width = width;
			LineStyle = lineStyle;
		}

		/// <summary>
		/// Color of the pen
		/// </summary>
		public Color? Color { get; set; }

		/// <summary>
		/// the width of the pen.
		/// </summary>
		public float Width { get; set; }

		/// <summary>
		/// The line style for the pen
		/// </summary>
		public ThemeLineStyle LineStyle { get; set; }

		/// <summary>
		/// True when the pen draws a visible line: a colour that is not fully transparent and a
		/// width above zero.
		/// </summary>
		public bool HasOutLine => Color.HasValue && Color.Value.A != 0 && Width > 0;
	}
}
