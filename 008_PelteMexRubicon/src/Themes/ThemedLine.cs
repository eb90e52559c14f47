using System.Drawing;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes;

/// <summary>
/// Base for themed line symbols; Draw strokes the rect's diagonal from top-left to bottom-right,
/// pulled in by the pen width.
/// </summary>
public abstract class ThemedLine : ThemeSubClass
{
	/// <summary>
	/// Create a ThemedLine instance
	/// </summary>
	/// <param name="themeClass">Our owner .. a ThemeClass</param>
	/// <param name="name">Our name</param>
	/// <param name="id">Our id</param>
	protected ThemedLine(ThemeClass themeClass, string name, ThemeSubClassId id)
		: base(themeClass, name, id) { }

	/// <summary>
	/// Draw the symbol
	/// </summary>
	/// <param name="drawer">The shape drawer to use</param>
	/// <param name="rect">The rect to draw in</param>
	/// <param name="props">ThemeProps used for border width, border color and 
	/// border style</param>
	/// <param name="state">The state to use for border color</param>
	public override void Draw(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
	{
		Point p1 = new Point(rect.Left, rect.Top);
		Point p2 = new Point(rect.Right, rect.Bottom);
		DrawLine(drawer, p1, p2, props, state);
	}

	/// <summary>
	/// Draw a line
	/// </summary>
	/// <param name="drawer">The shape drawer to use</param>
	/// <param name="p1">Point1</param>
	/// <param name="p2">Point2</param>
	/// <param name="props">ThemeProps used for border width, border color and 
	/// border style</param>
	/// <param name="state">The state to use for border color</param>
	public override void DrawLine(ShapeDrawer drawer, Point p1, Point p2, ThemeProp props, ControlState state)
	{
		int borderWidth = _prop.GetBorderWidth(props);

		Pen pen = new Pen(_prop.GetBorderColor(props).StateColor(state),
			borderWidth, _prop.GetBorderStyle(props));

		// Splits the width so the stroke stays inside the end points: width 3 gives 1 at the start
		// and 2 at the end; width 1 gives 0 and 1.
		int lessThan = (borderWidth) / 2;
		int greaterThan = (borderWidth) - lessThan;

		// Each axis is shortened only when the two points differ on it, so the start always moves
		// toward the end whichever way the line runs.
		if (p1.X != p2.X)	// Horizontal
		{
			if (p1.X < p2.X)
			{
				p1.X += lessThan;
				p2.X -= greaterThan;
			}
			else
			{
				p1.X -= greaterThan;
				p2.X += lessThan;
			}
		}

		if (p1.Y != p2.Y)	// Vertical
		{
			if (p1.Y < p2.Y)
			{
				p1.Y += lessThan;
				p2.Y -= greaterThan;
			}
			else
			{
				p1.Y -= greaterThan;
				p2.Y += lessThan;
			}
		}

		// A zero-length or very short line can come out reversed after the trim, because nothing
		// clamps it.
		drawer.DrawLine(p1, p2, pen);
	}
}
