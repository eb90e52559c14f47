using System;
using System.Drawing;
using Common.Base.DataTypes;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Shapes;
using Brush = PelteMex.Rubicon.Drawing.Shapes.Brush;
using Pen = PelteMex.Rubicon.Drawing.Shapes.Pen;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Themes;

/// <summary>
/// A helper class for working with an IAtomTheme interface.
/// </summary>
public class ThemeHelper
{
	/// <summary>
	/// Returns null for an empty or inverted rect, so callers must allow a null brush.
	/// </summary>
	public static Brush CreateBrush(Rectangle rect, ThemeGradient grad,
		Color color1, Color color2)
	{
		if (rect.Width <= 0 || rect.Height <= 0)
			return null;

		return new()
		{
			Gradient = grad,
			Color = color1,
			GradientColor = color2,
			Rect = (AtomRectF)rect,
		};

	}



	/// <summary>
	/// Return brush and pen objects through the out parameters; the brush may be null.
	/// Handles all themed scenarios. (Gradient, lines)
	/// </summary>
	public static void GetBrushAndPen(Rectangle rect, ThemeProp props,
		ThemeProp overrideProps, ControlState state, out Brush brush, out Pen pen)
	{
		// Both outs are cleared first, so every path assigns them before returning.
		brush = null;
		pen = null;

		// If there's no themeProps
		if (props == null)
		{
			// With no props there is a 1px black solid pen and a default-constructed brush.
			pen = new Pen(Color.Black, 1, ThemeLineStyle.Solid);
			brush = new();
			return;
		}

		Color bgColor = props.GetBgColor(overrideProps);
		bgColor = bgColor.StateColor(state);

		int borderWidth = props.GetBorderWidth(overrideProps);
		Color borderColor = props.GetBorderColor(overrideProps);
		borderColor = borderColor.StateColor(state);

		// A zero width or transparent border still yields a pen, a transparent 1px one, so pen is
		// never null after the null-props check.
		if ((borderWidth > 0) && (borderColor != Color.Transparent))
			pen = new Pen(borderColor, borderWidth, props.GetBorderStyle(overrideProps));
		else
			pen = new Pen(Color.Transparent, 1, ThemeLineStyle.Solid);

		ThemeGradient bgGradient = props.GetBgGradient(overrideProps);

		// Create a brush.  Only care about transparency
		if (bgGradient != ThemeGradient.None)
		{
			// The gradient brush ignores transparency, and is null when rect is empty.
			brush = CreateBrush(rect, bgGradient, bgColor, props.GetBgGradientColor(overrideProps));
		}
		else if (bgColor != Color.Transparent)
			brush = new Brush(bgColor);
	}

	/// <summary>
	/// Return a Brush object or null for the shape to use
	/// </summary>
	public static void GetBrush(Rectangle rect, ThemeProp props, ThemeProp overrideProps, ControlState state, out Brush brush)
	{
		brush = null;

		// If there's no themeProps
		if (props == null)
		{
			// Without props the fill is white, unlike GetBrushAndPen's default brush.
			brush = new Brush(Color.White);
			return;
		}

		Color bgColor = props.GetBgColor(overrideProps);
		bgColor = bgColor.StateColor(state);
		ThemeGradient bgGradient = props.GetBgGradient(overrideProps);

		// Create a brush.  Only care about transparency
		if (bgGradient != ThemeGradient.None)
		{
			brush = CreateBrush(rect, bgGradient, bgColor, props.GetBgGradientColor(overrideProps));
		}
		else if (bgColor != Color.Transparent)
			brush = new Brush(bgColor);
	}

	/// <summary>
	/// Helper for drawing solid lines
	/// </summary>
	/// <param name="drawer">Shape drawer to use</param>
	/// <param name="rect">Rectangle to draw in</param>
	/// <param name="pen">Pen to use</param>
	public static void DrawBorder(ShapeDrawer drawer, Rectangle rect, Pen pen)
	{
		if (pen == null)
			return;

		// The float pen width is truncated, so 2.5 acts as 2.
		int width = (int)pen.Width;

		// Pulls the rect in by half the stroke so the centered stroke stays inside rect.
		int inset = width / 2;

		int addOn = width;

		// If the width is even, we need to modify the rect
		if ((width % 2) == 0)
			++addOn;

		AtomRectF rectNow = new(
			rect.X + inset,
			rect.Y + inset,
			rect.Width - addOn,
			rect.Height - addOn);

		drawer.DrawRect(rectNow, pen);
	}

	/// <summary>
	/// Draw the borders of the shape
	/// </summary>
	/// <param name="drawer">An drawer object</param>
	/// <param name="path">The DrawingPath to draw</param>
	/// <param name="pen">The Pen holding the border</param>
	public static void DrawBorder(ShapeDrawer drawer, DrawingPath path, Pen pen)
	{
		drawer.DrawPath(path, pen);
	}


	/// <summary>
	/// Draws a solid primary border, then dashes of secondary over it, both 1px whatever
	/// borderWidth is; borderWidth only sets the inset.
	/// </summary>
	public static void DrawInterleaveBorder(ShapeDrawer drawer, Rectangle rect, int borderWidth, Color primary, Color secondary)
	{
		IThemeHelper.AdjustBorderRect(rect, borderWidth, out int x, out int y,
			out int width, out int height);

		Rectangle rectHelper = new(x, y, width, height);
		DrawInterleaveBorder(drawer, (DrawingPath)rectHelper, borderWidth, primary, secondary);
	}

	/// <summary>
	/// DrawInterleaveBorder
	/// </summary>
	public static void DrawInterleaveBorder(ShapeDrawer drawer, DrawingPath path, int borderWidth, Color primary, Color secondary)
	{
		// Order matters: the dashed pass has to go on top so both colors show.
		DrawBorder(drawer, path, new Pen(primary, 1, ThemeLineStyle.Solid));

		DrawBorder(drawer, path, new Pen(secondary, 1, ThemeLineStyle.SquareDash));
	}

	/// <summary>
	/// Draw a solid shape
	/// </summary>
	/// <param name="drawer">The drawer</param>
	/// <param name="rect">Rectangle to draw in</param>
	/// <param name="bgColor">Background color</param>
	/// <param name="borderColor">Border color</param>
	/// <param name="borderWidth">Border width</param>
	/// <param name="borderStyle">Border style</param>
	public static void DrawShape(ShapeDrawer drawer, Rectangle rect, Color bgColor,
		Color borderColor, int borderWidth, ThemeLineStyle borderStyle = ThemeLineStyle.Solid)
	{
		Pen pen = new(borderColor, borderWidth, borderStyle);
		DrawShape(drawer, rect, new Brush(bgColor), pen);
	}


	public static void DrawShape(ShapeDrawer drawer, Rectangle rect, int borderRadius,
		Brush bgBrush, Pen borderPen)
	{
		DrawShape(drawer, rect, RoundRectLocation.All, borderRadius, bgBrush, borderPen);
	}

	/// <summary>
	/// This function picks between drawing a round rect and a regular rect.
	/// </summary>
	public static void DrawShape(ShapeDrawer drawer, Rectangle rect, RoundRectLocation whichRadius,
		int borderRadius, Brush bgBrush, Pen borderPen)
	{
		// Caps the radius at half the smaller side, so it never asks for more curve than fits.
		if (borderRadius > (rect.Width / 2))
			borderRadius = (rect.Width / 2);
		if (borderRadius > (rect.Height / 2))
			borderRadius = (rect.Height / 2);

		if (borderRadius > 0)
		{
			// RoundRect caps the radius again at a third of the smaller side, which is stricter
			// than the cap above. borderPen must not be null here.
			DrawingPath path = RoundRect(rect, whichRadius, borderRadius, (int)(borderPen.Width));
			DrawShape(drawer, path, bgBrush, borderPen);
		}
		else
			DrawShape(drawer, (DrawingPath)rect, bgBrush, borderPen);
	}

	/// <summary>
	/// Draw a shape - background/border - with the given params
	/// </summary>
	/// <param name="drawer">The drawer</param>
	/// <param name="rect">Rectangle to draw in</param>
	/// <param name="bgBrush">Background brush</param>
	/// <param name="borderPen">Border Pen</param>
	public static void DrawShape(ShapeDrawer drawer, Rectangle rect, Brush bgBrush,
		Pen borderPen)
	{
		// Create shape brush
		if (bgBrush != null)
			drawer.DrawRect(rect, bgBrush);

		// And shape border
		if ((borderPen != null) && (borderPen.Width > 0) && (borderPen.Color != Color.Transparent))
			DrawBorder(drawer, rect, borderPen);
	}

	/// <summary>
	/// Draw a shape - background/border - with the given params
	/// </summary>
	public static void DrawShape(ShapeDrawer drawer, DrawingPath path, Brush bgBrush,
		Pen borderPen = null)
	{
		// Create shape brush
		drawer.DrawPath(path, borderPen, bgBrush);
	}

	/// <summary>
	/// Draws the themed shape
	/// </summary>
	/// <param name="drawer">The drawer</param>
	/// <param name="rect">The rectangle to draw in</param>
	/// <param name="props">Theming properties</param>
	/// <param name="overrideProps">optional override properties</param>
	/// <param name="state">State to draw</param>
	public static void DrawThemeShape(ShapeDrawer drawer, Rectangle rect, ThemeProp props,
		ThemeProp overrideProps, ControlState state)
	{
		DrawThemeShape(drawer, rect, props, overrideProps, state, false);
	}

	/// <summary>
	/// Draws the themed shape in preview mode
	/// </summary>
	/// <param name="drawer">The drawer</param>
	/// <param name="rect">The rectangle to draw in</param>
	/// <param name="props">Theming properties</param>
	/// <param name="overrideProps">optional override properties</param>
	/// <param name="state">State to draw</param>
	public static void DrawThemeShapePreview(ShapeDrawer drawer, Rectangle rect, ThemeProp props,
		ThemeProp overrideProps, ControlState state)
	{
		DrawThemeShape(drawer, rect, props, overrideProps, state, true);
	}


	/// <summary>
	/// Uses the theme's registered shape if there is one; otherwise it falls back to a plain
	/// rectangle fill and border.
	/// </summary>
	private static void DrawThemeShape(ShapeDrawer drawer, Rectangle rect, ThemeProp props,
		ThemeProp overrideProps, ControlState state, bool preview)
	{
		if (props == null)
			return;

		ShapeType shapeType = props.GetShape(overrideProps);
		ThemeShape shape = null;
		// A theme that is not null must be a Theme, or the cast throws.
		if (props.Theme is not null)
			shape = ((Theme)props.Theme).Shapes[shapeType];

		if (shape != null)
		{
			if (preview)
				shape.DrawPreview(drawer, rect, props, overrideProps, state);
			else
				shape.Draw(drawer, rect, props, overrideProps, state);
		}
		else
		{
			// Try manual method as a fall back (editor mainly)
			Color bgColor = props.GetBgColor(overrideProps);
			bgColor = bgColor.StateColor(state);
			int borderWidth = props.GetBorderWidth(overrideProps);
			Pen pen = new(props.GetBorderColor(overrideProps).StateColor(state),
				borderWidth, props.GetBorderStyle(overrideProps));

			Brush brush = null;
			ThemeGradient gradient = props.GetBgGradient(overrideProps);

			if (gradient != ThemeGradient.None)
			{
				brush = CreateBrush(rect, gradient, bgColor,
					props.GetBgGradientColor(overrideProps));
			}
			else
				brush = new Brush(bgColor);

			DrawShape(drawer, rect, brush, pen);
		}
	}

	/// <summary>
	/// Draws the themed shape.  The Path contains the shape to be filled
	/// and is also used to be stroked with a stroke pen if one is given.
	/// </summary>
	/// <param name="drawer">The drawer</param>
	/// <param name="path">The shape path to draw</param>
	/// <param name="props">The theming properties</param>
	/// <param name="overrideProps">optional override properties</param>
	/// <param name="state">The current control state</param>
	public static void DrawThemeShape(ShapeDrawer drawer, DrawingPath path,
		ThemeProp props, ThemeProp overrideProps, ControlState state)
	{
		if (props == null)
			return;

		Color bgColor = props.GetBgColor(overrideProps);
		bgColor = bgColor.StateColor(state);
		int borderWidth = props.GetBorderWidth(overrideProps);
		Pen pen = new Pen(props.GetBorderColor(overrideProps).StateColor(state),
			borderWidth, props.GetBorderStyle(overrideProps));

		Brush brush = null;
		ThemeGradient gradient = props.GetBgGradient(overrideProps);

		if (gradient != ThemeGradient.None)
		{
			// The gradient spans the path's rounded bounds, so it lines up with the shape.
			brush = CreateBrush(Rectangle.Round(path.GetBounds()), gradient, bgColor,
				props.GetBgGradientColor(overrideProps));
		}
		else
			brush = new Brush(bgColor);

		DrawShape(drawer, path, brush, pen);
	}

	/// <summary>
	/// Draw the text in the shape clipped to the rect.
	/// </summary>
	public static void DrawThemeText(ShapeDrawer drawer, string text, Rectangle rect, ThemeProp props,
		ThemeProp overrideProps, ControlState state)
	{
		if (props == null)
			return;

		Color fontColor = props.GetFontColor(overrideProps);
		fontColor = fontColor.StateColor(state);
		int fontSize = props.GetFontSize(overrideProps);
		string fontName = props.GetFontFamily(overrideProps);
		AtomFontStyle style = props.GetFontStyle(overrideProps);

		// The size is passed as the props return it; no point-to-pixel conversion happens here.
		drawer.DrawText(text, new AtomFont(fontName, fontSize, style), rect, fontColor);
	}

	/// <summary>
	/// Given a rectangle and the offsets to the non-writable rects, calculate
	/// an inner rect for our area.
	/// </summary>
	/// <param name="rectType">The requested or "target" ThemeRect</param>
	/// <param name="rect">The total space available</param>
	/// <param name="props">The theme properties</param>
	/// <param name="overrideProps">Optional override theme properties</param>
	public static Rectangle GetRect(ThemeRect rectType, Rectangle rect, ThemeProp props, ThemeProp overrideProps)
	{
		if (props == null)
			return rect;

		ShapeType shapeType = props.GetShape(overrideProps);

		ThemeShape shape = null;
		if (props.Theme is not null)
			shape = ((Theme)props.Theme).Shapes[shapeType];

		int borderWidth = props.GetBorderWidth(overrideProps);

		if (shape != null)
		{
			return shape.GetRect(rectType, rect, borderWidth);
		}
		else
		{
			// Without a shape, the border is taken off every side: a 20x10 rect with border 2
			// gives 16x6 at (2,2), and a wide border can make it negative.
			return new Rectangle(rect.X + borderWidth, rect.Y + borderWidth,
				rect.Width - (2 * borderWidth), rect.Height - (2 * borderWidth));
		}
	}

	/// <summary>
	/// This function sets the client clipping for drawing
	/// </summary>
	public static bool SetClientClipping(AtomDC dc, AtomMatrix transform, Size clipSize,
		int clipMargin, ThemeClipContent clipContent, ThemeProp props, ThemeProp overrideProps)
	{
		if (props == null)
			return false;

		ShapeType shapeType = props.GetShape(overrideProps);

		ThemeShape shape = null;
		if (props.Theme is not null)
			shape = ((Theme)props.Theme).Shapes[shapeType];

		if (shape == null)
		{
			// The fallback clip starts at the margin but keeps the full clip size, so it reaches
			// past the right and bottom by the margin.
			return dc.SetClientSpace(transform, new Rectangle(clipMargin, clipMargin,
				clipSize.Width, clipSize.Height));
		}
		else
		{
			return shape.SetClientClipping(dc, transform, clipSize, clipMargin,
				clipContent, props, overrideProps);
		}
	}

	/// <summary>
	/// Basic method
	/// </summary>
	public static bool DoSetClientClipping(AtomDC dc, AtomMatrix transform, Size clipSize,
		ThemeProp props, ThemeProp overrideProps)
	{
		return dc.SetClientSpace(transform, new Rectangle(0, 0, clipSize.Width, clipSize.Height));
	}

	/// <summary>
	/// Set client clipping using path region
	/// </summary>
	public static bool DoSetClientClipping(AtomDC dc, AtomMatrix transform,
		DrawingPath path, ThemeProp props, ThemeProp overrideProps)
	{
		// Ceiling grows the bounds out to whole pixels, so the clip always covers the path.
		return dc.SetClientSpace(transform, Rectangle.Ceiling(path.GetBounds()));
	}

	/// <summary>
	/// Set client clipping using rect
	/// </summary>
	public static bool DoSetClientClipping(AtomDC dc, AtomMatrix transform,
		Rectangle rect, ThemeProp props, ThemeProp overrideProps)
	{
		return dc.SetClientSpace(transform, rect);
	}

	/// <summary>
	/// Helper function to inset a rect by an offset
	/// </summary>
	public static Rectangle InsetRect(Rectangle rect, int nOfsVal)
	{
		// Bail early if no exterior gap
		if (nOfsVal == 0)
			return rect;

		// A negative offset grows the rect. Nothing clamps the result, so too large an inset gives
		// a negative size.
		return new Rectangle(rect.X + nOfsVal, rect.Y + nOfsVal,
			rect.Width - (2 * nOfsVal), rect.Height - (2 * nOfsVal));
	}

	/// <summary>
	/// Helper function to inset a rect by an offset
	/// </summary>
	public static Rectangle InsetRect(Rectangle rect, Size sz)
	{
		return new Rectangle(rect.X + sz.Width, rect.Y + sz.Height,
			rect.Width - (2 * sz.Width), rect.Height - (2 * sz.Height));
	}

	/// <summary>
	/// Helper function to inset a rect by an offset
	/// </summary>
	public static Rectangle InsetRect(Rectangle rect, int left, int right,
		int top, int bottom)
	{
		// Left and right only cut the width and top and bottom only the height; only left and top
		// move the origin.
		return new Rectangle(rect.X + left, rect.Y + top,
			rect.Width - (left + right), rect.Height - (top + bottom));
	}

	#region Unknown shape

	/// <summary>
	/// Draw the "red x" unknown shape if our shape is not defined.
	/// </summary>
	public static void DrawUnknownShape(ShapeDrawer drawer, Rectangle rect)
	{
		drawer.DrawRect(rect, new Pen(Color.Black, 1, ThemeLineStyle.Solid),
			new Brush(Color.White));

		// The cross keeps 1px inside the frame at each corner.
		drawer.DrawLine(new Point(rect.X + 1, rect.Y + 1), new Point(rect.Right - 2,
			rect.Bottom - 2), Color.Red);
		drawer.DrawLine(new Point(rect.Right - 2, rect.Y + 1), new Point(rect.X + 1,
			rect.Bottom - 2), Color.Red);
	}

	/// <summary>
	/// Draw unknown shape text
	/// </summary>
	public static void DrawDefaultText(ShapeDrawer drawer, Rectangle rect, string text)
	{
		drawer.DrawText(text, rect, Color.Black);
	}

	#endregion

	#region "Round rect" drawing stuff

	/// <summary>
	/// Draw a tabbed shape for TabPage control kind of like:
	///
	///  \\-----------\
	///  |             |
	///  |             |
	///  -------------
	/// </summary>
	public static DrawingPath TabShape(Rectangle rect, int radius, int borderWidth = 0)
	{
		// Cap the radius by the rect size (allot enough for a top and side ~ 1/3)
		int maxRadius = Math.Min((rect.Width / 3), (rect.Height / 3));

		if (maxRadius < 1)
			maxRadius = 1;

		if (radius > maxRadius)
			radius = maxRadius;

		IThemeHelper.AdjustBorderRect(rect, borderWidth, out int x, out int y, out int width, out int height);

		DrawingPath path = new();

		// The arc box is twice the radius: radius 4 gives 8x8 corner arcs.
		int offset = radius * 2;

		// Start at the bottom left corner and go up on a tangent line
		// from the center of the radius curve.
		int bottom = y + height;

		// The path is left open along the bottom, so a stroke gives the tab's top and sides only.
		path.AddLine(x, bottom, x, y + offset);

		// Left corner top
		path.AddArc(x, y, offset, offset, 180, 90);

		// Right corner
		path.AddArc(x + width - offset, y, offset, offset, 270, 90);

		// Take care of the bottom
		path.AddLine(x + width, y + offset, x + width, bottom);

		return path;
	}

	/// <summary>
	/// Round Rect helper
	/// </summary>
	/// <param name="rect">The rect to create the round rect path</param>
	/// <param name="radius">The size of the curves</param>
	/// <param name="borderWidth">The border width of the shape</param>
	public static DrawingPath RoundRect(Rectangle rect, int radius, int borderWidth)
	{
		return RoundRect(rect, RoundRectLocation.All, radius, borderWidth);
	}

	/// <summary>
	/// Round Rect helper
	/// </summary>
	/// <param name="rect">The rect to create the round rect path</param>
	/// <param name="radius">The size of the curves</param>
	/// <param name="borderWidth">The border width of the shape</param>
	public static DrawingPath PathRect(Rectangle rect, RoundRectLocation where, int radius, int borderWidth)
	{
		DrawingPath path = new();

		// All (start at top left)
		path.StartFigure();
	

		path.AddLine(rect.X, rect.Y, rect.X + rect.Width, rect.Y);
		path.AddLine(rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height);
		path.AddLine(rect.X + rect.Width, rect.Y + rect.Height, rect.X, rect.Y + rect.Height);
		path.AddLine(rect.X, rect.Y + rect.Height, rect.X, rect.Y);

		return path;
	}

	/// <summary>
	/// Round Rect helper
	/// </summary>
	/// <param name="rect">The rect to create the round rect path</param>
	/// <param name="radius">The size of the curves</param>
	/// <param name="borderWidth">The border width of the shape</param>
	public static DrawingPath RoundRect(Rectangle rect, RoundRectLocation where, int radius, int borderWidth)
	{
		// Cap the radius by the rect size (allot enough for a top and side ~ 1/3)
		int maxRadius = Math.Min((rect.Width / 3), (rect.Height / 3));

		if (maxRadius < 1)
			maxRadius = 1;

		if (radius > maxRadius)
			radius = maxRadius;

		IThemeHelper.AdjustBorderRect(rect, borderWidth, out int x, out int y, out int width, out int height);

		int right = x + width;
		int bottom = y + height;

		DrawingPath path = new();

		// Get a starting point
		path.StartFigure();

		// Each branch adds its segments in order around the edge, and CloseFigure joins the last
		// one to the first.
		int offset = radius * 2;

		// All (start at top left)
		if (where == RoundRectLocation.All)
		{
			// Left corner top
			path.AddArc(x, y, offset, offset, 180, 90);

			// Right corner top
			path.AddArc(right - offset, y, offset, offset, 270, 90);

			// Right corner bottom
			path.AddArc(right - offset, bottom - offset, offset, offset, 0, 90);

			// Left corner bottom
			path.AddArc(x, bottom - offset, offset, offset, 90, 90);
		}
		else if (where == RoundRectLocation.Top)
		{
			// Left corner top
			path.AddArc(x, y, offset, offset, 180, 90);

			// Right corner top
			path.AddArc(right - offset, y, offset, offset, 270, 90);

			// Right corner bottom
			path.AddLine(right, bottom, x, bottom);

			// Left corner bottom
			path.AddLine(x, bottom, x, y + offset);
		}
		else if (where == RoundRectLocation.Bottom)
		{
			// Left corner top
			path.AddLine(x, bottom - offset, x, y);

			// Right corner top
			path.AddLine(x, y, right, y);

			// Right corner bottom
			path.AddArc(right - offset, bottom - offset, offset, offset, 0, 90);

			// Left corner bottom
			path.AddArc(x, bottom - offset, offset, offset, 90, 90);
		}
		else if (where == RoundRectLocation.Left)
		{
			// Left corner top
			path.AddArc(x, bottom - offset, offset, offset, 90, 90);

			// Right corner top
			path.AddArc(x, y, offset, offset, 180, 90);

			// Right corner bottom
			path.AddLine(right, y, right, bottom);

			// Left corner bottom
			path.AddLine(right, bottom, x + offset, bottom);
		}
		else if (where == RoundRectLocation.Right)
		{
			// Left corner top
			path.AddArc(right - offset, y, offset, offset, 270, 90);

			// Right corner top
			path.AddArc(right - offset, bottom - offset, offset, offset, 0, 90);

			// Right corner bottom
			path.AddLine(x, bottom, x, y);

			// Left corner bottom
			path.AddLine(x, y, right - offset, y);
		}

		path.CloseFigure();

		// Draw all the round rects
		return path;
	}

	/// <summary>
	/// Location for round rect highlight
	/// </summary>
	public enum RoundRectLocation
	{
		All = 0, Top, Bottom, Left, Right
	}

	/// <summary>
	/// Round Rect helper
	/// </summary>
	/// <param name="rect">The rect to create the round rect path</param>
	/// <param name="radius">The size of the curves</param>
	/// <param name="borderWidth">The border width of the shape</param>
	public static DrawingPath RectHighlight(Rectangle rect, RoundRectLocation where, int radius, int borderWidth)
	{
		// Cap the radius by the rect size (allot enough for a top and side ~ 1/3)
		int maxRadius = Math.Min((rect.Width / 3), (rect.Height / 3));

		if (maxRadius < 1)
			maxRadius = 1;

		if (radius > maxRadius)
			radius = maxRadius;

		IThemeHelper.AdjustBorderRect(rect, borderWidth, out int x, out int y, out int width, out int height);

		int right = x + width;

		DrawingPath path = new();

		int offset = radius * 2;

		// All (start at bottom left)
		if ((where == RoundRectLocation.All) || (where == RoundRectLocation.Top))
		{
			// Left corner .. side up
			path.AddLine(x, y + height, x, y + offset);

			// Left corner top
			path.AddArc(x, y, offset, offset, 180, 90);

			// Side across
			path.AddLine(x + offset, y, right, y);
		}
		else
		{
			// Left corner .. side up
			path.AddLine(x, y + height, x, y);

			// Side across
			path.AddLine(x, y, right, y);
		}

		return path;
	}

	#endregion

	/// <summary>
	/// A capsule ("catsup packet") shape .. assumes focus
	/// </summary>
	/// <param name="rect">The rect to fill the shape in.</param>
	/// <param name="borderWidth">The border width of the pen that will be used to
	/// stroke this sapt the path.</param>
	/// <returns>The Drawing path</returns>
	public static DrawingPath Capsule(Rectangle rect, int borderWidth)
	{
		IThemeHelper.AdjustBorderRect(rect, borderWidth, out int x, out int y, out int width, out int height);

		// This should never happen
		if ((width <= 0) || (height <= 0))
			return null;

		// The end caps are circles as wide as the short side, so they meet in the middle on a
		// square.
		int circleSize = (width > height) ? height : width;

		DrawingPath path = new();

		// Get a starting point
		path.StartFigure();

		// The orientation test uses the unadjusted rect, while the arcs use the adjusted size.
		if (rect.Width > rect.Height)
		{
			// Curve - left up
			path.AddArc(x, y, circleSize, circleSize, 90, 180);

			// Curve right
			path.AddArc(x + width - circleSize, y, circleSize, circleSize, 270, 180);
		}
		else
		{
			// Curve - left up
			path.AddArc(x, y, circleSize, circleSize, 180, 180);

			// Curve right
			path.AddArc(x, y + height - circleSize, circleSize, circleSize, 0, 180);
		}

		path.CloseFigure();

		return path;
	}
}
