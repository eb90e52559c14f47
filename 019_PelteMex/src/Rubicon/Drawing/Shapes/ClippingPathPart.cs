using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PelteMex.Rubicon.Drawing.Shapes
{
	/// <summary>
	/// A Clipping path part, it has a path to define the clipping area
	/// Each drawable shape that is drawn after this one is clipped to the bounds of this path.
	/// </summary>
	public class ClippingPathPart : IPathPart
	{
		/// <inheritdoc/>
		public PathPathType Type { get { return PathPathType.ClippingPath; } }

		/// <summary>
		/// Used by markup when drawn to a XAML canvas
		/// Is the generated path already clockwise. An extra bit is added to the front section of the generated path below.
		/// </summary>
		public bool IsSourcePathClockwise { get; set; }
		/// <summary>
		/// The Path that defines the clipping area
		/// </summary>
		public DrawingPath Path { get; set; }
		/// <inheritdoc/>
		public RectangleF? GetBounds()
		{
			// A null Path gives null bounds, so the part is skipped when bounds are combined.
			return Path?.GetBounds();
		}

		/// <inheritdoc/>
		public void Transform(AtomMatrix matrix)
		{
			Path?.Transform(matrix);
		}

		/// <inheritdoc/>
		public ClippingPathPart()
		{
			IsSourcePathClockwise = false;
		}

		/// <summary>
		/// Constructs a string that is a XAML path that can be applied to a canvas, to clip it.
		/// </summary>
		/// <param name="pen">Dummy</param>
		/// <param name="brush">Dummy</param>
		/// <returns></returns>
		public string DrawClippingPath(Pen pen, Brush brush)
		{
			var pathBuilder = new StringBuilder();
			// track if we are doing the first section or subsequent shapes.
			// pass this to ClosePath.
			var bFirst = true;

			// A figure close writes "Z". When the source is clockwise, only the first close before
			// any drawn part is dropped, because bFirst is cleared after every drawn part.
			void ClosePath()
			{
				if (bFirst)
				{
					// the first close path can be ignored if we are told the source is already clockwise
					if (IsSourcePathClockwise)
					{
						bFirst = false;
						return;
					}
				}
				pathBuilder.Append("Z");
			}

			// This dereferences Path without a null check, so a clip part with no path throws
			// here, unlike GetBounds and Transform.
			IEnumerable<IPathPart> parts = Path.Parts;

			// For a clockwise source the parts are walked in reverse, so the clip figure is
			// emitted with the opposite winding.
			if (IsSourcePathClockwise)
			{
				parts = parts.Reverse();
			}

			// The output always opens with a lone "Z", so the first segment check "Length == 1"
			// means nothing but that prefix has been written yet.
			pathBuilder.Append("Z");
			foreach (var part in parts)
			{
				if (part is StartPathPart)
				{
					// nothing is written for the start of a figure
				}
				else if (part is ClosePathPart)
				{
					ClosePath();
				}
				else if (part is ArcPathPart arc)
				{
					// The centre is the middle of the arc's bounding box. For example X=0,
					// Width=100 gives cx=50.
					var cx = arc.X + arc.Width / 2;
					var cy = arc.Y + arc.Height / 2;
					// For a clockwise source the point at StartAngle is written as the arc's end, and
					// the point at StartAngle+SweepAngle as its start, so the arc is drawn backwards,
					// in keeping with the reversed part order. Otherwise it is drawn forwards.
					var ex = cx + arc.Width / 2 * Math.Cos(arc.StartAngle * Math.PI / 180);
					var ey = cy + arc.Height / 2 * Math.Sin(arc.StartAngle * Math.PI / 180);
					var sx = cx + arc.Width / 2 * Math.Cos((arc.StartAngle + arc.SweepAngle) * Math.PI / 180);
					var sy = cy + arc.Height / 2 * Math.Sin((arc.StartAngle + arc.SweepAngle) * Math.PI / 180);
					if (!IsSourcePathClockwise)
					{
						(sx, ex) = (ex, sx);
						(sy, ey) = (ey, sy);
					}

					// The first segment starts the figure with a move. Every later segment draws a
					// line to its start point instead.
					pathBuilder.Append(pathBuilder.Length == 1 ? "M" : "L");
					pathBuilder.Append(" ");
#pragma warning disable RS1035 // API facade should not contain any analyzer suggestions
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", sx);
					pathBuilder.Append(" ");
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", sy);
					// Radii are half the box. Rotation is 0, the large-arc flag is set only for
					// sweeps over 180, and the sweep-direction flag follows the drawing direction.
					pathBuilder.Append(" A");
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", arc.Width / 2);
					pathBuilder.Append(" ");
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", arc.Height / 2);
					pathBuilder.Append(" 0 ");
					pathBuilder.Append(arc.SweepAngle > 180 ? "1" : "0");
					pathBuilder.Append(IsSourcePathClockwise ? " 0 " : " 1 ");
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", ex);
					pathBuilder.Append(" ");
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", ey);
					pathBuilder.Append(" ");
#pragma warning restore RS1035 // API facade should not contain any analyzer suggestions

				}
				else if (part is LinePathPart line)
				{
					// For a clockwise source lines are written End first, then Start, which again
					// traverses each segment backwards. Otherwise Start comes first.
					var p1 = IsSourcePathClockwise ? line.End : line.Start;
					var p2 = IsSourcePathClockwise ? line.Start : line.End;
					pathBuilder.Append(pathBuilder.Length == 1 ? "M" : "L");
					pathBuilder.Append(" ");
#pragma warning disable RS1035 // API facade should not contain any analyzer suggestions
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", p1.X);
					pathBuilder.Append(" ");
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", p1.Y);
					pathBuilder.Append(" ");
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", p2.X);
					pathBuilder.Append(" ");
					pathBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}", p2.Y);
					pathBuilder.Append(" ");
#pragma warning restore RS1035 // API facade should not contain any analyzer suggestions
				}
				else
				{
					// Only Start, Close, Arc and Line parts are accepted. An ellipse, rectangle,
					// bezier or nested path throws here.
					throw new System.NotImplementedException("This Shape is not implemented to be a part of a clipping path, Arc and Line are the only supported parts.");
				}
				bFirst = false;
			}
			pathBuilder.Append("Z");
			return pathBuilder.ToString();
		}

	}
}
