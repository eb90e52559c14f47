/*
 * Supplies the line theme class for the system-pages theme by registering two line subclasses in
 * the System group: a main divider and a section divider. Each subclass fills in its default
 * properties through an abstract hook that the shared base constructor calls. Each subclass also
 * draws its preview as a horizontal line across the vertical middle of the preview rectangle. The
 * main divider draws two one-pixel lines side by side: a background-colored line offset by one
 * pixel, then the border-colored line.
 */
using System.Drawing;

using PelteMex.Core;
using PelteMex.Rubicon.Drawing.Shapes;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Rubicon.Themes;
using PelteMex.Themes;

namespace PelteMex.Rubicon.RubiconThemes
{
	public class SystemPagesLineClass : ThemeLineClass
	{
		internal enum LineSubClassId
		{
			MainDivider = 0,
			SectionDivider = 1,
		}

		public SystemPagesLineClass(Theme theme) : base(theme)
		{
			AddSubClass(new MainDividerLine(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)LineSubClassId.MainDivider)));
			AddSubClass(new SectionDividerLine(this, new ThemeSubClassId(ThemeSubClassGroup.System, 0, (int)LineSubClassId.SectionDivider)));
		}

		private abstract class BaseLine : ThemedLine
		{
			/// <summary>
			/// Runs from the BaseLine constructor, so a subclass override executes before that
			/// subclass's own constructor body.
			/// </summary>
			protected abstract void SetLineProps();

			public BaseLine(ThemeClass themeClass, string name, ThemeSubClassId id) : base(themeClass, name, id)
			{
				this.SetLineProps();
			}

			// Draw the preview square as a horizontal line, since it is a line class
			public override void DrawPreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props, ControlState state)
			{
				// Both points use the same Y, halfway down the rectangle. For example, Y=10 and
				// Height=20 put the line at Y=20.
				Point p1 = new Point(rect.X, rect.Y + (rect.Height / 2));
				Point p2 = new Point(rect.Right, rect.Y + (rect.Height / 2));
				this.DrawLine(drawer, p1, p2, props, state);
			}
		}

		private class MainDividerLine : BaseLine
		{
			public MainDividerLine(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Main Divider Line", id)
			{
			}

			protected override void SetLineProps()
			{
				_prop.BgColor = new ThemeColorRef(Color.White, 0, 0);
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 102, 102, 102));
				_prop.BorderWidth = 2;
			}

			/// <summary>
			/// Both pens are one pixel wide, and both use the border style from the props.
			/// </summary>
			public override void DrawLine(ShapeDrawer drawer, Point p1, Point p2, ThemeProp props, ControlState state)
			{
				Pen pen = new Pen(_prop.GetBorderColor(props), 1, _prop.GetBorderStyle(props));
				Pen pen2 = new Pen(_prop.GetBgColor(props), 1, _prop.GetBorderStyle(props));
				float slope = float.MaxValue;
				if (p1.X != p2.X)
				{
					// Both operands are ints, so the division truncates before the result becomes
					// a float. For example, (0,0) to (10,2) gives -2/-10 = 0. A vertical line
					// keeps float.MaxValue and takes the else branch.
					slope = (p1.Y - p2.Y) / (p1.X - p2.X);
				}

				// A slope between -3 and 3 counts as mostly horizontal, so the background line
				// shifts one pixel down. Steeper lines shift it one pixel right instead.
				if (-3 <= slope && slope <= 3)
				{
					drawer.DrawLine(p1.X, p1.Y + 1, p2.X, p2.Y + 1, pen2);
					drawer.DrawLine(p1.X, p1.Y, p2.X, p2.Y, pen);
				}
				else
				{
					drawer.DrawLine(p1.X + 1, p1.Y, p2.X + 1, p2.Y, pen2);
					drawer.DrawLine(p1.X, p1.Y, p2.X, p2.Y, pen);
				}
			}
		}

		private class SectionDividerLine : BaseLine
		{
			public SectionDividerLine(ThemeClass themeClass, ThemeSubClassId id) : base(themeClass, "Section Divider Line", id)
			{

			}

			/// <summary>
			/// Only the border color and width are set here; drawing comes from the inherited
			/// DrawLine.
			/// </summary>
			protected override void SetLineProps()
			{
				_prop.BorderColor = new ThemeColorRef(Color.FromArgb(255, 153, 153, 153));
				_prop.BorderWidth = 1;
			}
		}
	}
}
