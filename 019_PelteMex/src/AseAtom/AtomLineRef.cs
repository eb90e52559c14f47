/*
 * Wraps a Line atom as a scriptable reference whose attribute-tagged members create lines on the
 * current page, move them, and read or set their color. The position-based overloads round each
 * coordinate and hand off to the integer overloads. The integer overloads route through SetLine,
 * which stores a bounding rectangle and a slope flag instead of the two endpoints.
 */
using System;
using PelteMex.AseCore.Engine;
using PelteMex.AseActionCommon;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Themes;

namespace PelteMex.AseAtom
{
	[ActionAttr(null, "this_DescriptionKey", ActionCategory.Line)]
	public class AtomLineRef : AtomRef
	{
		public Line _line;

		//################################################################################
		public AtomLineRef(Line line)
			: base(line)
		{
			_line = line;
		}

		public static AtomLineRef CreateFromAtom(Atom.Atom atom)
		{
			// Any atom that is not a Line yields null, so callers must check the result.
			if (atom is Line line)
				return new AtomLineRef(line);

			return null;
		}

		//################################################################################
		[ActionAttr(ActionFlags.LH, "NewLine1_DescriptionKey")]
		public static AtomLineRef NewLine(AtomContext context, 
			[ActionParam("NewLine1_name_desc")] string name)
		{
			// Unlike the coordinate overloads, this one never calls SetLine, so the new line keeps
			// whatever bounds the Line constructor gives it.
			Atom.Line line = new Line(context.MainWindow);
			line.Name = name;
			AddAtomToCurrentPage(context, line);
			return new AtomLineRef(line);
		}

		[ActionAttr(ActionFlags.LH | ActionFlags.Default, "NewLine3_DescriptionKey")]
		public static AtomLineRef NewLine(AtomContext context, 
			[ActionParam("NewLine3_name_desc")] string name,
			[ActionParam("NewLine3_start_desc")] AsePosition start,
			[ActionParam("NewLine3_end_desc")] AsePosition end)
		{
			// Adding 0.5 before the int cast rounds non-negative values to the nearest integer
			// (3.6 gives 4, 3.4 gives 3), while negative values are truncated toward zero (-0.7
			// gives 0).
			int x1 = (int)(start.Xpos + 0.5);
			int y1 = (int)(start.Ypos + 0.5);
			int x2 = (int)(end.Xpos + 0.5);
			int y2 = (int)(end.Ypos + 0.5);
			return NewLine(context, name, x1, y1, x2, y2);
		}

		[ActionAttr(ActionFlags.LH, "NewLine5_DescriptionKey")]
		public static AtomLineRef NewLine(AtomContext context, 
			[ActionParam("NewLine5_name_desc")] string name,
			[ActionParam("NewLine5_x1_desc")] int x1,
			[ActionParam("NewLine5_y1_desc")] int y1,
			[ActionParam("NewLine5_x2_desc")] int x2,
			[ActionParam("NewLine5_y2_desc")] int y2)
		{
			Atom.Line line = new Line(context.MainWindow);
			line.Name = name;
			SetLine(line, x1, y1, x2, y2);
			AddAtomToCurrentPage(context, line);
			return new AtomLineRef(line);
		}

		//################################################################################
		[ActionAttr(true)]
		public override AseColor Color
		{
			// The line's color is its border color, and each get builds a new AseColor around it.
			get { return new AseColor(_line.BorderColor); }
			set { _line.BorderColor = value._color; }
		}

		//################################################################################
		[ActionAttr(ActionFlags.Default, "MoveLine3_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "MoveLine3_object_desc")]
		public void MoveLine(
			[ActionParam("MoveLine3_start_desc")] AsePosition start,
			[ActionParam("MoveLine3_end_desc")] AsePosition end)
		{
			int x1 = (int)(start.Xpos + 0.5);
			int y1 = (int)(start.Ypos + 0.5);
			int x2 = (int)(end.Xpos + 0.5);
			int y2 = (int)(end.Ypos + 0.5);
			MoveLine(x1, y1, x2, y2);
		}

		[ActionAttr(null, "MoveLine5_DescriptionKey")]
		[ActionParam(ActionParamType.ScreenObject, "MoveLine5_object_desc")]
		public void MoveLine(
			[ActionParam("MoveLine5_x1_desc")] int x1,
			[ActionParam("MoveLine5_y1_desc")] int y1,
			[ActionParam("MoveLine5_x2_desc")] int x2,
			[ActionParam("MoveLine5_y2_desc")] int y2)
		{
			// The old area is invalidated before the bounds change, and SetLine invalidates the
			// new area, so both regions are invalidated.
			if (_line != null)
				_line.Invalidate();
			SetLine(_line, x1, y1, x2, y2);
		}

		//################################################################################
		private static void SetLine(Line line, int x1, int y1, int x2, int y2)
		{
			if (line == null)
				return;

			bool slopeDown;
			// Only the box and the slope flag are stored, so swapping the two endpoints gives the
			// same line.
			line.BoundingBox = ComputeBounds(x1, y1, x2, y2, out slopeDown);
			line.SlopeDown = slopeDown;
			line.Invalidate();
		}

		private static Rectangle ComputeBounds(int x1, int y1, int x2, int y2, out bool slopedown)
		{
			// A vertical line counts as sloping down, which also avoids dividing by zero.
			if (x2 == x1)
				slopedown = true;
			else
			{
				// Multiplying by 1.0 forces floating-point division: (1,1) to (4,7) gives m = 2
				// and true, while (0,5) to (4,1) gives m = -1 and false, and a horizontal line (m
				// = 0) counts as down.
				double m = (y2-y1)/((x2-x1)*1.0);
				slopedown = m >= 0;
			}

			// Taking the minimum corner and absolute differences makes the box independent of
			// endpoint order, e.g. (4,7),(1,1) gives Rectangle(1,1,3,6), and a horizontal line
			// gets height 0.
			return new Rectangle(Math.Min(x1, x2), Math.Min(y2, y1), Math.Abs(x2-x1), Math.Abs(y2-y1));
		}
		//################################################################################
	}
}
